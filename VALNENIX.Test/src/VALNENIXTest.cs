/*
 * Defines the contract for a pluggable test that a host can run with or without a timeout, reset,
 * poll, configure with a string and hand objects keyed by type, with results reported through a
 * callback. ValnenixTestLoader loads an assembly from a path and creates the first concrete type
 * exposing an interface named IHCATest. Being a MarshalByRefObject, it can be called through a
 * proxy from another application domain. Logon session events travel as LogonMonitorEventArgs to
 * an ILogonSubscriber held by an ILogonMonitor.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Remoting;

namespace VALNENIX.Test
{
    public interface IHCATestCallback
    {
        void ResultCallback(int result, object Arg2);
    }

    public interface IHCATest
    {
        /// <summary>
        /// LinkDemand checks only the immediate caller for unmanaged code permission, at link time
        /// rather than on every call.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
        void Run();

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
        int Run(uint timeout);

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
        void Reset();

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
        bool IsRunning();

        bool IsMonitor { get; }

        IHCATestCallback Callback { get; set; }

        string Config { get; set; }


        ReadOnlyCollection<Type> GetInterfaces();
        void SetInterface(Type objType, object obj);
    }

    public interface ILogonSubscriber
    {
        void Subscribe();
        void HandleEvent(LogonMonitorEventArgs e);
    }

    public interface ILogonMonitor
    {
        ILogonSubscriber Callback { get; set; }
    }

    /// <summary>
    /// Serializable lets the event data be copied by value across a remoting boundary.
    /// </summary>
    [Serializable]
    public class LogonMonitorEventArgs : EventArgs
    {
        public readonly Int32 SessionId;
        public readonly SessionAction Reason;
        public readonly DateTime EventTime;

        public LogonMonitorEventArgs(Int32 sessionId, SessionAction reason, DateTime curTime)
        {
			SessionId = sessionId;
            Reason = reason;
            EventTime = curTime;
		}

        public override string ToString()
		{
			return string.Format("SessionId={0}, Reason={1}, Time={2}", SessionId, Reason, EventTime.ToString());
		}
    }

    public enum SessionAction
    {
        /// <summary>
        /// Numbering starts at 1, so SessionLogoff is 2, Unknown is 3 and the default value 0 has
        /// no name.
        /// </summary>
        SessionLogon = 1,
        SessionLogoff,
		Unknown
    }   

    public class ValnenixTestLoader : MarshalByRefObject
    {
        public ValnenixTestLoader()
        {

        }
        public IHCATest GetTest(string assemblyName)
        {
            Assembly a = Assembly.LoadFrom(assemblyName);

            Type[] types = a.GetTypes();
            foreach (Type objType in types)
            {
                // GetInterface matches by simple name, case-sensitively, so an interface called
                // IHCATest in any namespace qualifies.
                if (!objType.IsAbstract && objType.GetInterface(@"IHCATest") != null)
                {
                    // Only the first matching type in GetTypes order that is not abstract is
                    // created, and it needs a public parameterless constructor.
                    return (IHCATest) Activator.CreateInstance(objType);
                }
            }

            // Reached when no type in the assembly qualifies.
            return null;
        }
    }

}
