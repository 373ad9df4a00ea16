/*
 * Keeps this server's Valnenix configuration list and enable flag in step with a named,
 * machine-wide manual-reset event. The constructor starts a background thread that opens or
 * creates that event. If another process created it first and it is not signalled within a second,
 * the thread loads at once, provided the IMA service is running. The thread then waits for signals
 * and loads once after a three-second quiet spell, so a burst of signals produces one load. Each
 * load asks the IImaComValnenixServer for XML, parses it with ValnenixXmlParser, replaces the
 * shared list and hands a read-only view to the callback; StopConfigurationManager interrupts the
 * thread to end the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using VALNENIX.Reporting;
using CitrixIMACOM;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections.ObjectModel;
using System.Xml;
using System.IO;
using System.Net.Sockets;

namespace VALNENIX.Configuration
{
    public class ImaConfigurationManager : IValnenixConfigManager
    {
        /// <summary>
        /// One list instance serves for the object's whole life: each successful load clears and
        /// refills it, and every ValnenixConfigurations view wraps it.
        /// </summary>
        List<IValnenixConfig> m_Configs;
        bool m_bEnableValnenix;
        IValnenixConfigManagerCallback m_Callback;
        Thread m_ConfigChangeThread;
        /// <summary>
        /// Created on the first load unless a derived class has already set it through Server.
        /// </summary>
        IImaComValnenixServer m_ImaComServer;

        public ImaConfigurationManager()
        {
            m_Configs = new List<IValnenixConfig>();
            // The watcher thread starts from the constructor, so loads can begin before a chaining
            // constructor finishes.
            m_ConfigChangeThread = new Thread(new ThreadStart(WaitForConfigurationChange));
            m_ConfigChangeThread.Start();
        }

        /// <summary>
        /// The chained constructor has already started the watcher thread by the time the callback
        /// is stored.
        /// </summary>
        public ImaConfigurationManager(IValnenixConfigManagerCallback configCallback) : this()
        {
            m_Callback = configCallback;
        }

        void WaitForConfigurationChange()
        {
            bool bSignalled = true;
            bool bCreatedNew;
            bool bInitialized = true;
            bool bKeepWaiting = true;
            VALNENIXLogger.TraceEntry();

            // bCreatedNew comes back true only when this call created the event rather than
            // opening an existing one.
            EventWaitHandle ConfigEvent = CreateValnenixEvent(out bCreatedNew);
            if (ConfigEvent == null)
            {
                VALNENIXLogger.LogVALNENIXEvent("CTX_CONFIGURATION_FAILURE", EventLogEntryType.Error);
                return;
            }
            try
            {
                if (!bCreatedNew)
                {
                    // An existing event may already carry a pending signal; if no signal arrives
                    // within one second, the code checks the IMA service instead.
                    bInitialized = ConfigEvent.WaitOne(1000, true);
                    if (!bInitialized)
                    {
                        ServiceController sc = new ServiceController("ImaService");
                        if (sc != null)
                        {
                            try
                            {
                                // If ImaService is already running, its configuration may be ready
                                // and no new signal may come, so the code loads now.
                                if (sc.Status == ServiceControllerStatus.Running)
                                {
                                    LoadValnenixConfigurations();
                                }
                                else
                                {
                                    // If the service is not running, the code does not load now
                                    // and relies on the event being signalled later.
                                    VALNENIXLogger.Trace("VALNENIX::WaitForConfigurationChange. ImaService is not running. Waiting for IMA to start");
                                }
                            }
                            catch (Win32Exception ex)
                            {
                                // Only Win32Exception from reading the status is handled here;
                                // other exceptions leave the thread.
                                VALNENIXLogger.Error("VALNENIX::WaitForConfigurationChange. Unable to find IMAService status. Win32 error = {0}", ex.NativeErrorCode);
                            }
                            sc.Close();
                        }
                        else
                        {
                            VALNENIXLogger.Error("VALNENIX::WaitForConfigurationChange. ImaService not found on the system");
                        }
                    }
                }
                // bKeepWaiting is never cleared, so the loop ends only when a caught exception
                // leaves it.
                while (bKeepWaiting)
                {
                    //Wait to be signalled to change
                    bSignalled = ConfigEvent.WaitOne();
                    while (bSignalled)
                    {
                        // A manual-reset event stays set, so it must be reset, or every WaitOne
                        // would return at once. For example, with signals at 0 s and 2 s, the wait
                        // returns at 2 s and times out at 5 s, giving one load.
                        ConfigEvent.Reset();
                        //Wait 3 seconds to see if there will be more signals
                        bSignalled = ConfigEvent.WaitOne(3000, false);
                    }

                    //if we reach this point it means there was a signal and no more for 3 secs.
                    LoadValnenixConfigurations();
                }
            }
            catch (ThreadInterruptedException)
            {
                // StopConfigurationManager causes this interrupt, either during a wait or when a
                // load rethrows it.
                VALNENIXLogger.Trace("Thread has been interrupted because the service is shutting down.");
            }
            catch (ObjectDisposedException ex)
            {
                VALNENIXLogger.LogVALNENIXEvent("CTX_CONFIGURATION_EXCEPTION", EventLogEntryType.Error, ex.ToString(), ex.Message);
            }
            catch (System.Threading.AbandonedMutexException ex)
            {                
                VALNENIXLogger.LogVALNENIXEvent("CTX_CONFIGURATION_EXCEPTION", EventLogEntryType.Error, ex.ToString(), ex.Message);
            }
            // The handle is closed only on normal exit or after one of the caught exceptions; any
            // other exception skips this.
            ConfigEvent.Close();
            VALNENIXLogger.TraceExit();
        }

        /// <summary>
        /// Returns null after logging if the event cannot be created or opened, and the caller then
        /// ends the watcher thread.
        /// </summary>
        static EventWaitHandle CreateValnenixEvent(out bool bCreatedNew)
        {
            VALNENIXLogger.TraceEntry();

            EventWaitHandle EventHandle = null;
            EventWaitHandleSecurity ewSecurity = new EventWaitHandleSecurity();
            bCreatedNew = false;
            try
            {
                // The SDDL aliases LS, NS, BA and SY give full control to LocalService,
                // NetworkService, built-in Administrators and LocalSystem.
                ewSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier("LS"), EventWaitHandleRights.FullControl, AccessControlType.Allow));
                ewSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier("NS"), EventWaitHandleRights.FullControl, AccessControlType.Allow));
                ewSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier("BA"), EventWaitHandleRights.FullControl, AccessControlType.Allow));
                ewSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier("SY"), EventWaitHandleRights.FullControl, AccessControlType.Allow));

                // The event starts unsignalled. ewSecurity takes effect only when this call
                // creates the event; opening an existing one keeps that event's own ACL.
                EventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "GALRETIA_VALNENIX_CONFIG_CHANGE", out bCreatedNew, ewSecurity);
            }
            catch (Exception e)
            {
                VALNENIXLogger.Error("Unable to Create an event Excetion occured. Exception: {0}", e.Message);
                return null;
            }
            VALNENIXLogger.TraceExit();
            return EventHandle;
        }

        public void LoadValnenixConfigurations()
        {
            VALNENIXLogger.TraceEntry();

            // A server object set earlier through Server is kept; the default COM-backed one is
            // made only when none exists.
            if (m_ImaComServer == null)
            {
                m_ImaComServer = new ImaComValnenixServer();
            }
            GetValnenixConfigurationsFromIma();
            VALNENIXLogger.TraceExit();
        }

        /// <summary>
        /// Every failure but an interrupt is logged and swallowed. The previous settings stay in
        /// place, and the callback is not called.
        /// </summary>
        public void GetValnenixConfigurationsFromIma()
        {
            VALNENIXLogger.TraceEntry();

            Byte[] configData = null;
            try
            {
                // A negative result aborts the load; zero or positive goes on. The result comes
                // from the first element of the service's result array.
                int nConfigResult = m_ImaComServer.GetValnenixServerData(out configData);
                if (nConfigResult < 0)
                {
                    VALNENIXLogger.Error("ImaConfigurationManager::GetValnenixConfigurationsFromIma. GetValnenixServerData failed. IMAResult = {0}", nConfigResult);
                    return;
                }
                // If configData is null, GetString throws ArgumentNullException, which the catch
                // below logs.
                string strconfigData = System.Text.Encoding.UTF8.GetString(configData);
                VALNENIXLogger.Trace(3, "ImaConfigurationManager::GetValnenixConfigurationsFromIma. ServerData received = {0}", strconfigData);

                if (strconfigData == null)
                {
                    VALNENIXLogger.Error("ImaConfigurationManager::GetValnenixConfigurationsFromIma. Unable to convert byte[] ServerValnenixData to string");
                    return;
                }

                TextReader treader = new StringReader(strconfigData);
                XmlTextReader xmlreader = new XmlTextReader(treader);
                // A null resolver on both the reader and the document stops external DTD or entity
                // references in the reply from being fetched.
                xmlreader.XmlResolver = null;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xmlreader);

                bool bEnableValnenix;
                bool bParseError;

                //get all servers from the Configuration XML
                List<IValnenixConfig> serverConfigData = ValnenixXmlParser.LoadValnenixData(xmlDoc, "Servers/Server", out bEnableValnenix, out bParseError);

                // A null result keeps the previous list and flag and skips the callback.
                if (serverConfigData == null)
                {
                    VALNENIXLogger.Error("ImaConfigurationManager::GetValnenixConfigurationsFromIma. Unable to format data receieved from IMACOM");
                    return;
                }

                // The list is replaced in place, so any ValnenixConfigurations view handed out earlier
                // shows the new contents.
                m_Configs.Clear();
                m_Configs.AddRange(serverConfigData);
                m_bEnableValnenix = bEnableValnenix;

                if (m_Callback != null)
                {
                    // The callback gets a new read-only wrapper over the refreshed list.
                    m_Callback.ValnenixConfigChangedCallback(ValnenixConfigurations, m_bEnableValnenix);
                }
                else
                {
                    // The list and flag are already updated at this point, but with no callback
                    // set, nothing else is told of them.
                    VALNENIXLogger.Error("ImaConfigurationManager::GetValnenixConfigurationsFromIma. Callback for ValnenixManager is null.");
                    return;
                }
            }
            catch (VALNENIX.Reporting.VALNENIXException hcaex)
            {
                VALNENIXLogger.Error("ImaConfigurationManager::VALNENIXException occured. Message = {0}", hcaex.Message);
                return;
            }
            catch (ArgumentNullException argnullex)
            {
                VALNENIXLogger.Error("Valnenix.Configuration::ArgumentNullException occured. Message = {0}", argnullex.Message);
                return;
            }
            catch (ArgumentOutOfRangeException argoutex)
            {
                VALNENIXLogger.Error("Valnenix.Configuration::ArgumentOutOfRangeException occured. Message = {0}", argoutex.Message);
                return;
            }
            catch (XmlException xmlEx)
            {
                VALNENIXLogger.Error("Valnenix.Configuration::XmlException occured. Message = {0}", xmlEx.Message);
                return;
            }
            catch (ExecutionEngineException eex)
            {
                VALNENIXLogger.Error("Valnenix.Configuration::ExecutionEngineException occured. Message = {0}", eex.Message);
                return;
            }
            catch (ThreadInterruptedException)
            {
                // A stop that arrives during a load must reach the watcher loop, so it is not
                // swallowed here.
                throw;
            }
            catch (Exception ex)
            {
                VALNENIXLogger.Error("Valnenix.Configuration::Exception occured. Message = {0}", ex.Message);
                return;
            }            
            // This is reached only after the callback has run; every other path returns earlier.
            VALNENIXLogger.TraceExit();
        }

        public void StopConfigurationManager()
        {
            try
            {
                // The interrupt raises ThreadInterruptedException in the watcher at its current or
                // next blocking wait, which ends the loop.
                m_ConfigChangeThread.Interrupt();
            }
            catch (Exception e)
            {
                VALNENIXLogger.Error("Caught exception trying to interrupt configuration manager thread. {0}", e.Message);
            }
        }

        public ReadOnlyCollection<IValnenixConfig> ValnenixConfigurations
        {
            get
            {
                // This wraps m_Configs and makes no copy, so a view held by a caller shows the
                // contents of later loads.
                return new ReadOnlyCollection<IValnenixConfig>(m_Configs);
            }
        }

        public bool EnableValnenix
        {
            get
            {
                // This stays false until a load succeeds, and a failed load leaves the last value.
                return m_bEnableValnenix;
            }
        }

        /// <summary>
        /// Lets a derived class supply another IImaComValnenixServer before the first load.
        /// </summary>
        protected IImaComValnenixServer Server
        {
            get
            {
                return m_ImaComServer;
            }
            set
            {
                m_ImaComServer = value;
            }
        }
    }
}
