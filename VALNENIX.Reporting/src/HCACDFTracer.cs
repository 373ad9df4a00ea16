using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Reflection.Emit;

// The following using statements are for Citrix Diagnostic Facilities support
using Citrix.Diagnostics;

namespace VALNENIX.Reporting
{
    /// <summary>
    /// Registers this module with Citrix Diagnostics under the given module name and GUID.
    /// VALNENIXLogger builds its tracer from this type, so renaming it or changing the attribute changes
    /// where traces are routed.
    /// </summary>
    [RunInstaller(true)]
    [TracingModuleAttribute("MF_Service_VALNENIX", "BCD92A3B-340B-4294-9BB0-C93378ABB280")]
    internal class HCACDFTracer : Citrix.Diagnostics.TraceModule
    {
        public HCACDFTracer()
        {
        }
    }

}
