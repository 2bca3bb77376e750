using System;
using System.Collections.Generic;
using System.IO;

namespace BusinessRules.Scanning.Logging
{
    // used by: Antiphishing/PreprocessFilters/AntiphishingSwitchBasedFilter.cs, PreprocessFilters/AntispamBasesStatusBasedFilter.cs, PreprocessFilters/AntispamEngineDisabledSwitchBasedFilter.cs, PreprocessFilters/AntispamOutboundFilter.cs, PreprocessFilters/AntispamSwitchBasedFilter.cs, PreprocessFilters/CommonSclAndOutboundFilter.cs, PreprocessFilters/IpWhitelistBasedFilter.cs, PreprocessFilters/LicenseBasedFilter.cs, PreprocessFilters/OutboundFilterBase.cs, PreprocessFilters/PostmasterFilter.cs, PreprocessFilters/RecipientAddressBasedFilter.cs, PreprocessFilters/SenderAddressBasedFilter.cs, PreprocessFilters/SwitchBasedFilter.cs
    public interface IFilterLogger<TMessage> { }
    // used by: PreprocessFilters/IpWhitelistBasedFilter.cs, PreprocessFilters/PostmasterFilter.cs, PreprocessFilters/RecipientAddressBasedFilter.cs, PreprocessFilters/SenderAddressBasedFilter.cs
    public enum MessageFilterEvents { ExplicitWhitelistHit, MessageAddressesAreWhiteListed }
    // used by: AntispamTransportScanningLogger.cs
    public enum ScanningLoggerEvents { }
    // used by: AntispamTransportScanningLogger.cs
    public sealed class ScanningLoggerMessage { }
    // used by: AntispamTransportScanningLogger.cs
    public interface ICsvDataLogger<TData> { }
    // used by: AntispamTransportScanningLogger.cs
    public enum ActionPerformedNames { Quarantined }
    // used by: AntispamTransportScanningLogger.cs
    public abstract class TransportScanningLoggerBase<TMessage, TScanResult, TScanContext>
    {
        protected TransportScanningLoggerBase(IComponentLogger<ScanningLoggerEvents> componentLogger, string handlerName, ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger, string messageProcessedRole, AcceptedDomains.IAcceptedDomainsProvider acceptedDomainsProvider) { }
        public void WriteMessageProcessed(TScanContext scanContext, DateTime? basesIssueDate, string verdict, string detectionMethod, string scanningType, string overriddenVerdict) { throw null; }
        protected virtual string GetActionPerformed(TScanContext scanningContext) { throw null; }
    }
}
namespace BusinessRules.Scanning.AcceptedDomains
{
    // used by: AntispamTransportScanningLogger.cs, PreprocessFilters/AntispamOutboundFilter.cs, PreprocessFilters/CommonSclAndOutboundFilter.cs, PreprocessFilters/OutboundFilterBase.cs
    public interface IAcceptedDomainsProvider
    {
        bool IsAddressInternal(string address);
    }
}
