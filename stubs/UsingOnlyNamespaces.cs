// Namespaces of the product's other libraries that the component names in a using directive but takes
// no type from. An empty namespace does not reach a referencing assembly, so this file is compiled into
// the component (src/BusinessRules.Antispam.csproj) instead of into the stubs library.
namespace AntispamTransportInterceptorContext { }
namespace Common.Collections { }
namespace Common.Messages { }
namespace Configuration.SecurityForExchange.Antispam.Modes.Contracts { }
namespace Enterprise.Common.SystemInformation { }
namespace Enterprise.Scanning.Common { }
