/*
 * Maps each antispam verdict to its display string from the resource provider. Unknown verdicts
 * are rejected with an exception rather than given a fallback text.
 */
using Enterprise.Common;
using Enterprise.Common.Localizing;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class AntispamVerdictValueLocalizer : IEnumValueLocalizer<AntispamVerdict>
    {
        private readonly IResourceProvider _resourceProvider;

        public AntispamVerdictValueLocalizer(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// Seven verdict values are mapped; any value outside the listed cases throws.
        /// </summary>
        public string GetLocalizedString(AntispamVerdict enumerationValue)
        {
            switch (enumerationValue)
            {
                // Clean, Phishing and MassMail take their text from the statistics resources,
                // while the remaining verdicts use the antispam resources.
                case AntispamVerdict.Clean:
                    return _resourceProvider.GetString_Statistics_Clean();

                case AntispamVerdict.Spam:
                    return _resourceProvider.GetString_Antispam_Spam();

                case AntispamVerdict.ProbableSpam:
                    return _resourceProvider.GetString_Antispam_ProbableSpam();

                case AntispamVerdict.Blacklisted:
                    return _resourceProvider.GetString_Antispam_Blacklisted();

                case AntispamVerdict.Formal:
                    return _resourceProvider.GetString_Antispam_Formal();

                case AntispamVerdict.Phishing:
                    return _resourceProvider.GetString_Statistics_Phishing();

                case AntispamVerdict.MassMail:
                    return _resourceProvider.GetString_Statistics_MassMail();

                // Values added to the enum later reach this branch and throw
                // InvalidEnumValueException until a case is added for them.
                default:
                    throw new InvalidEnumValueException(enumerationValue);
            }
        }
    }
}
