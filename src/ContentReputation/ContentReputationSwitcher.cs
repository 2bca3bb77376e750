/*
 * Reports content reputation as enabled only when the KSN cloud type is known and the content
 * reputation setting is on. Both settings objects are assigned through properties, and the check
 * reads them each time it is evaluated.
 */
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Ksn;

namespace BusinessRules.Antispam.ContentReputation
{
    public sealed class ContentReputationSwitcher : IContentReputationSwitcher
    {
        /// <summary>
        /// The cloud check comes first, so with an Unknown cloud type the content reputation
        /// setting is never read.
        /// </summary>
        public bool IsContentReputationEnabled =>
            KsnCloudSettingsSubset.KsnCloudType != KsnCloudType.Unknown 
            && ContentReputationSettings.IsContentReputationEnabled;

        public IContentReputationSettings ContentReputationSettings { get; set; }
        
        public IKsnCloudSettingsSubset4 KsnCloudSettingsSubset { get; set; }
    }
}
