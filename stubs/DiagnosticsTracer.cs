// Stand-in for the diagnostics tracer (Citrix.Diagnostics) of the host machine: it writes each
// message as one line through System.Diagnostics.Trace, tagged with the module name and the level.
using System;
using System.Globalization;

namespace Citrix.Diagnostics
{
    /// <summary>
    /// Base of a module that traces under the name its TracingModuleAttribute gives.
    /// </summary>
    public abstract class TraceModule
    {
    }

    /// <summary>
    /// Names a tracing module and its GUID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TracingModuleAttribute : Attribute
    {
        /// <summary>
        /// Registers the module name and GUID.
        /// </summary>
        public TracingModuleAttribute(string name, string guid)
        {
            Name = name;
            Guid = guid;
        }

        /// <summary>
        /// The module name that tags each trace line.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The module GUID.
        /// </summary>
        public string Guid { get; private set; }
    }

    /// <summary>
    /// Writes the trace lines of one module.
    /// </summary>
    public class Trace
    {
        private string m_Module;

        /// <summary>
        /// Traces under the name of the module type's TracingModuleAttribute.
        /// </summary>
        public Trace(Type module)
        {
            TracingModuleAttribute attribute = (TracingModuleAttribute)Attribute.GetCustomAttribute(module, typeof(TracingModuleAttribute));
            m_Module = attribute != null ? attribute.Name : module.Name;
        }

        /// <summary>Traces at level 0.</summary>
        public void TraceMsg(string format, params object[] args) { Write("0", format, args); }
        /// <summary>Traces at level 1.</summary>
        public void TraceMsg1(string format, params object[] args) { Write("1", format, args); }
        /// <summary>Traces at level 2.</summary>
        public void TraceMsg2(string format, params object[] args) { Write("2", format, args); }
        /// <summary>Traces at level 3.</summary>
        public void TraceMsg3(string format, params object[] args) { Write("3", format, args); }
        /// <summary>Traces at level 4.</summary>
        public void TraceMsg4(string format, params object[] args) { Write("4", format, args); }
        /// <summary>Traces at level 5.</summary>
        public void TraceMsg5(string format, params object[] args) { Write("5", format, args); }
        /// <summary>Traces at level 6.</summary>
        public void TraceMsg6(string format, params object[] args) { Write("6", format, args); }
        /// <summary>Traces at level 7.</summary>
        public void TraceMsg7(string format, params object[] args) { Write("7", format, args); }
        /// <summary>Traces at level 8.</summary>
        public void TraceMsg8(string format, params object[] args) { Write("8", format, args); }
        /// <summary>Traces at level 9.</summary>
        public void TraceMsg9(string format, params object[] args) { Write("9", format, args); }
        /// <summary>Traces an error.</summary>
        public void TraceErr(string format, params object[] args) { Write("error", format, args); }

        /// <summary>
        /// Traces a method entry or exit line as it is.
        /// </summary>
        public void TraceEntryExit(string message)
        {
            Write("entry/exit", message, null);
        }

        private void Write(string level, string format, object[] args)
        {
            // Finished text may hold braces, so it is formatted only when arguments are given.
            string message = args != null && args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, format, args) : format;
            System.Diagnostics.Trace.WriteLine("[" + m_Module + "] " + level + ": " + message);
        }
    }
}
