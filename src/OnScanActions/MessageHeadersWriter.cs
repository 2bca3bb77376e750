/*
 * Adds antispam result headers to a scanned message. A timed-out scan gets only the basic pair: an
 * interceptor-failed status header and a version header. A completed scan gets a Removed status
 * header and the version header, then the engine's status, method and rate headers, and one Info
 * header for each extra line the engine returned. The interceptor status header name depends on
 * the message's interceptor type.
 */
using System.Linq;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.Common.Utilities;
using Enterprise.Scanning.Antispam;
using InterceptorContext;
using System.Globalization;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class MessageHeadersWriter
    {
        private readonly NewHeaderNames _newHeaderNames;
        public MessageHeadersWriter(NewHeaderNames newHeaderNames)
        {
            _newHeaderNames = newHeaderNames;
        }

        public void OnMessageScanned(IMessageScanContext<IAntispamTransportMessage, AntispamScanResult> messageScanContext)
        {
            // The timeout flag selects both the header set and the status value: InterceptorFailed
            // goes with the basic pair only, and Removed goes with the full set.
            messageScanContext.Message.AddHeaders( messageScanContext.ScanResult.IsScanTimedOut
                ? CreateBasicMessageHeaders(messageScanContext.ScanResult, InterceptorStatus.InterceptorFailed, messageScanContext.Message.InterceptorType)
                : CreateMessageHeaders(messageScanContext.ScanResult, InterceptorStatus.Removed, messageScanContext.Message.InterceptorType) );
        }

        private MessageHeader[] CreateBasicMessageHeaders(AntispamScanResult scanResult, InterceptorStatus interceptorStatus, InterceptorContext.MessageProperties.InterceptorType messageInterceptorType)
        {

            // The value reads as the binaries version, then ", Database issued on: ", then the
            // database GMT time in invariant culture, so the text is the same on any server
            // locale.
            var versionValue = string.Format("{0}, Database issued on: ", scanResult.BinariesVersion)
                               + scanResult.DataBaseInfo.GmtDateTime.ToString(CultureInfo.InvariantCulture);
            return new[]
                                    {
                                        new MessageHeader
                                            {
                                                // The header name comes from the interceptor type,
                                                // so messages from different interceptors record
                                                // their status under different header names.
                                                Name = _newHeaderNames.GetInterceptorStatus(messageInterceptorType),
                                                Value = EnumDescription.TryGet(interceptorStatus)
                                            },
                                        new MessageHeader
                                            {
                                                Name = _newHeaderNames.Version,
                                                Value = versionValue
                                            },
                                    };
        }

        /// <summary>
        /// The basic headers come first, then status, method and rate, then the Info headers in the
        /// engine's order.
        /// </summary>
        private MessageHeader[] CreateMessageHeaders(AntispamScanResult scanResult, InterceptorStatus interceptorStatus, InterceptorContext.MessageProperties.InterceptorType messageInterceptorType)
        {
            var messageHeaders = CreateBasicMessageHeaders(scanResult, interceptorStatus, messageInterceptorType)
                                    .Concat(new[]
                                                {
                                                    new MessageHeader
                                                        {
                                                            Name = _newHeaderNames.Status,
                                                            Value = scanResult.EngineResult.Status.ToString()
                                                        },
                                                    new MessageHeader
                                                        {
                                                            Name = _newHeaderNames.Method,
                                                            Value = scanResult.EngineResult.Method
                                                        },
                                                    new MessageHeader
                                                        {
                                                            Name = _newHeaderNames.Rate,
                                                            Value = scanResult.EngineResult.Rate.ToString(CultureInfo.InvariantCulture)
                                                        }
                                                })
                                    .Concat((scanResult.EngineResult.NewHeaders ?? new string[0]).Select(infoHeader => new MessageHeader
                                        {
                                            Name = _newHeaderNames.Info,
                                            Value = infoHeader
                                        }));

            return messageHeaders.ToArray();
        }
    }
}
