/*
 * Keeps the antiphishing checker's KSN timeout matched to configuration. The constructor pushes
 * the current CloudTimeout once, then subscribes so that every update of the
 * IAntispamAdvancedSettings2 subset pushes it again.
 */
using Configuration.SecurityForExchange.Antispam.BusinessRules;

using Enterprise.Antiphishing.Interfaces;
using Enterprise.Configuration;
using Enterprise.Configuration.UpdateNotifications;

using System;

namespace BusinessRules.Antispam.Antiphishing
{
    public sealed class AntiphishingKsnTimeoutApplier
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IAntiphishingMailCheckerFacade _antiphishingMailCheckerFacade;

        public AntiphishingKsnTimeoutApplier(IConfigurationManager configurationManager,
            IAfterSubsetUpdatedEventSource subsetUpdatedEventSource,
            IAntiphishingMailCheckerFacade antiphishingMailCheckerFacade)
        {
            _configurationManager = configurationManager;
            _antiphishingMailCheckerFacade = antiphishingMailCheckerFacade;
            // This runs before subscribing, so the facade has a timeout even if no update ever
            // arrives. Both fields must already be assigned at this point.
            UpdateKsnTimeout();
            subsetUpdatedEventSource.SubscribeToSubsetUpdatedEvent(typeof(IAntispamAdvancedSettings2), UpdateKsnTimeout);
        }

        private void UpdateKsnTimeout()
        {
            var advancedSettings = _configurationManager.Load<IAntispamAdvancedSettings2>();
            // CloudTimeout is read as seconds; for example, 30 becomes a 30-second TimeSpan.
            _antiphishingMailCheckerFacade.SetKsnTimeout(TimeSpan.FromSeconds(advancedSettings.CloudTimeout));
        }
    }
}
