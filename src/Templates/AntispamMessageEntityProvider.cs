/*
 * Supplies the values that a notification template names for one scanned message. Every property
 * except BasesIssueDate is computed each time it is read, from the MessageScanContext passed in,
 * so it reflects the context's state at that moment, for example a filter action set after this
 * object was built. BasesIssueDate is fixed when the object is constructed. The submit time is
 * formatted with the regional culture, the verdict and action go through their localizers, and the
 * product name comes from the resource provider.
 */
using System;
using System.Linq;
using BusinessRules.Antispam.OnScanActions;
using Enterprise.Common.Localizing;
using InterceptorContext;

namespace BusinessRules.Antispam.Templates
{
    /// <summary>
    /// The values of a scanned message that a notification template can name (%Subject%,
    /// %Sender%, %Recipients%, %SubmitTime%, %Verdict%, %Action%, %BasesIssueDate%,
    /// %ProductName%), formatted in the regional culture.
    /// </summary>
    public sealed class AntispamMessageEntityProvider<TMessage, TResult> where TMessage : class, IMessage
    {
        private readonly IFormatProvider _regionalSettingsCulture;
        private readonly IResourceProvider _resourceProvider;
        private readonly MessageScanContext<TMessage, TResult> _messageScanContext;
        private readonly AntispamFilterActionValueLocalizer _filterActionValueLocalizer;
        private readonly AntispamVerdictValueLocalizer _verdictValueLocalizer;

        public AntispamMessageEntityProvider(IFormatProvider regionalSettingsCulture, IResourceProvider resourceProvider, MessageScanContext<TMessage, TResult> messageScanContext,
            AntispamFilterActionValueLocalizer filterActionValueLocalizer, AntispamVerdictValueLocalizer verdictValueLocalizer, string basesIssueDate)
        {
            _regionalSettingsCulture = regionalSettingsCulture;
            _resourceProvider = resourceProvider;
            _messageScanContext = messageScanContext;
            _filterActionValueLocalizer = filterActionValueLocalizer;
            _verdictValueLocalizer = verdictValueLocalizer;
            BasesIssueDate = basesIssueDate;
        }

        /// <summary>
        /// The subject as it was before any prefix was added.
        /// </summary>
        public string Subject => _messageScanContext.OriginalSubject;

        public string Sender => _messageScanContext.Message.From;

        /// <summary>
        /// Joins the recipient addresses with a comma and a space, e.g. a@x and b@y give "a@x,
        /// b@y"; an empty list gives an empty string.
        /// </summary>
        public string Recipients => string.Join(", ", _messageScanContext.Message.GetAllRecipientEmailAddresses());

        /// <summary>
        /// Formatted with the given regional culture rather than the thread's culture, so the same
        /// time reads differently under different regional settings.
        /// </summary>
        public string SubmitTime => _messageScanContext.Message.SubmitTime.ToString(_regionalSettingsCulture);

        public string Verdict => _verdictValueLocalizer.GetLocalizedString(_messageScanContext.GetAntispamVerdict());

        /// <summary>
        /// Throws InvalidEnumValueException when the context's FilterAction is not one of the six
        /// values the localizer handles.
        /// </summary>
        public string Action => _filterActionValueLocalizer.GetLocalizedString(_messageScanContext.FilterAction);

        public string BasesIssueDate { get; }

        public string ProductName => _resourceProvider.GetString_Common_ProductName();
    }
}
