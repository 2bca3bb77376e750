/*
 * Turns a FilterAction into display text by asking the resource provider for that action's own
 * string, one resource per case. The six handled actions each map to a separate string; any other
 * value throws InvalidEnumValueException instead of falling back to some text.
 */
using Enterprise.Common;
using Enterprise.Common.Localizing;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    /// <summary>
    /// Maps each filter action to its display text.
    /// </summary>
    public sealed class AntispamFilterActionValueLocalizer : IEnumValueLocalizer<FilterAction>
    {
        private readonly IResourceProvider _resourceProvider;

        public AntispamFilterActionValueLocalizer(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        public string GetLocalizedString(FilterAction enumerationValue)
        {
            switch (enumerationValue)
            {
                case FilterAction.Pass:
                    return _resourceProvider.GetString_FilterAction_Pass();

                case FilterAction.Continue:
                    return _resourceProvider.GetString_FilterAction_Continue();

                case FilterAction.RejectMessage:
                    return _resourceProvider.GetString_FilterAction_RejectMessage();

                case FilterAction.DoNothing:
                    return _resourceProvider.GetString_FilterAction_DoNothing();

                case FilterAction.Quarantine:
                    return _resourceProvider.GetString_FilterAction_Quarantine();

                case FilterAction.Delete:
                    return _resourceProvider.GetString_FilterAction_Delete();

                // Reached by a FilterAction member that has no case here, or by an integer cast to
                // the enum; AntispamMessageEntityProvider.Action reads through this method, so
                // such a value makes that template value throw as well.
                default:
                    throw new InvalidEnumValueException(enumerationValue);
            }
        }
    }
}
