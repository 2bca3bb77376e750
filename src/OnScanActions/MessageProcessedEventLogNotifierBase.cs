/*
 * Base for notifiers that write a processed-message event to the event log. A derived class passes
 * in a body template and an event id. The template is filled from an entity provider built around
 * the scan context, the localizers, the regional culture and the antispam database issue date.
 * Each event is written with Information severity under the category given at construction.
 */
using System;
using System.Globalization;
using AntispamTransportInterceptorContext;
using Common.Collections;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Notifications.Transformation;
using BusinessRules.Antispam.Logging;
using BusinessRules.Antispam.Templates;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.Common.Utilities;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    public abstract class MessageProcessedEventLogNotifierBase<TMessage, TResult> where TMessage : class, IMessage
    {
        private readonly IEventLogLogger _eventLogLogger;
        private readonly ITemplateTransformer _templateTransformer;
        private readonly string _eventLogCategory;
        private readonly IFormatProvider _regionalSettingsCulture;
        private readonly IResourceProvider _resourceProvider;
        private readonly AntispamFilterActionValueLocalizer _antispamFilterActionValueLocalizer;
        private readonly AntispamVerdictValueLocalizer _antispamVerdictValueLocalizer;

        protected MessageProcessedEventLogNotifierBase(IEventLogLogger eventLogLogger,
            ITemplateTransformer templateTransformer,
            string eventLogCategory, IFormatProvider regionalSettingsCulture, IResourceProvider resourceProvider)
        {
            _eventLogLogger = eventLogLogger;
            _templateTransformer = templateTransformer;
            _eventLogCategory = eventLogCategory;
            _regionalSettingsCulture = regionalSettingsCulture;
            _resourceProvider = resourceProvider;
            // Both localizers are created once here from the same resource provider and then
            // reused for every logged message.
            _antispamFilterActionValueLocalizer = new AntispamFilterActionValueLocalizer(_resourceProvider);
            _antispamVerdictValueLocalizer = new AntispamVerdictValueLocalizer(resourceProvider);
        }

        /// <summary>
        /// Assigned after construction, and Log reads it on every call, so it must be set before
        /// the first event is written.
        /// </summary>
        public Configuration.SecurityForExchange.Updates.IAntispamUpdateStatusSubset AntispamUpdateStatusSubset { get; set; }

        protected void Log(string bodyTemplate, int eventId, MessageScanContext<TMessage, TResult> messageScanContext)
        {
            _eventLogLogger.Write(
                _templateTransformer.Transform(bodyTemplate,
                    new AntispamMessageEntityProvider<TMessage, TResult>(_regionalSettingsCulture, _resourceProvider,
                        messageScanContext, _antispamFilterActionValueLocalizer, _antispamVerdictValueLocalizer,
                        AntispamUpdateStatusSubset.IssueDate == null
                            ? string.Empty
                            : AntispamUpdateStatusSubset.IssueDate.Value.ToString(CultureInfo.InvariantCulture))),
                EventSeverity.Information, _eventLogCategory,
                eventId);
        }
    }
}
