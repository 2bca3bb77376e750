/*
 * Picks the interceptor status header name for an interceptor type. The outbound transport
 * interceptor gets OutboundInterceptorStatus, and every other type falls back to
 * InterceptorStatus.
 */
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antispam
{
    public static class NewHeaderNamesExtension
    {
        public static string GetInterceptorStatus(this NewHeaderNames headerNames, InterceptorType interceptorType)
        {
            switch (interceptorType)
            {
                case InterceptorType.OutboundTransport:
                    return headerNames.OutboundInterceptorStatus;
                default:

                    return headerNames.InterceptorStatus;
            }
        }
    }
}
