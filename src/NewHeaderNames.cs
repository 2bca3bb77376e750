/*
 * Holds the header names for each antispam header slot. NewHeaderNamesExtension chooses between
 * the two interceptor status names.
 */
namespace BusinessRules.Antispam
{
    public sealed class NewHeaderNames
    {
        public string Version { get; set; }

        public string Status { get; set; }

        public string Method { get; set; }

        public string Rate { get; set; }

        public string Info { get; set; }

        public string InterceptorStatus { get; set; }

        public string OutboundInterceptorStatus { get; set; }
    }
}
