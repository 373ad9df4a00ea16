using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALNENIX.Reporting;
using Citrix.GroupPolicy.Accessors;
using System.IO;
using System.Xml;
using Citrix.Policies.Ima;
using System.Xml.Serialization;
using Citrix.Policies;

namespace VALNENIX.Configuration
{
    /// <summary>
    /// AD configuration manager
    /// </summary>
    public class AdConfigurationManager : IValnenixConfigManager
    {
        /// <summary>
        /// Rebuilt from scratch on every policy refresh. ValnenixConfigurations wraps this same list, so
        /// earlier read-only views show later changes.
        /// </summary>
        private List<IValnenixConfig> m_Configs;
        private bool m_bEnableValnenix;
        private IValnenixConfigManagerCallback m_Callback;
        private EventHandler<PropertyChangeCompletedEventArgs> m_PolicyChangedHandler;

        /// <summary>
        /// C-tor
        /// </summary>
        /// <param name="configCallback">Callback for config changed</param>
        public AdConfigurationManager(IValnenixConfigManagerCallback configCallback)
        {
            // A null callback is allowed here. LoadValnenixConfigurations then logs an error instead of
            // notifying anyone.
            m_Callback = configCallback;
            m_Configs = new List<IValnenixConfig>();

            // as a safety measure we initialize the settings library if required at this point (it will be
            // initialized by Policies if for VALNENIX it is enabled)
            try
            {
                // A failure is only logged because Initialize also throws when Settings already
                // exists, which is the expected case when another component initialized it first.
                ImaAccessors.Initialize();
                VALNENIXLogger.Trace("ImaAccessors initialized successfully");
            }
            catch (Exception e)
            {
                VALNENIXLogger.Trace("ImaAccessors initialized failed" + e.ToString());
            }

            // handling policy change callback
            m_PolicyChangedHandler = delegate(object sender, PropertyChangeCompletedEventArgs args)
            {
                // Runs on every policy change, re-reading the tests and notifying the callback
                // with the new set.
                LoadValnenixConfigurations();
            };
            // If Initialize failed and left Settings null, this line throws
            // NullReferenceException.
            ImaAccessors.Settings.PropertyChangeCompleted += m_PolicyChangedHandler;

            // read own VALNENIX xml configuration
            LoadValnenixConfigurations();
        }

        /// <summary>
        /// Read and include the TESTS found in the policy setting for a XenApp server
        /// The method includes any valid test found within the policy setting
        /// </summary>
        public void ReadTests()
        {
            VALNENIXLogger.TraceEntry();
            // Cleared before parsing, so a parse failure below leaves an empty test list rather
            // than the previous one.
            m_Configs.Clear();

            // custom tests
            IValnenixConfig valnenixConfig;
            HmrTests hmrTests;

            //Get current Valnenix Enabled policy 
            bool enabled = ImaAccessors.Settings.ValnenixEnabled;
            VALNENIXLogger.Trace("Enabled flag is: " + (enabled ? "true" : "false"));
            // Stored before the XML is parsed, so the flag is updated even when the tests cannot
            // be read.
            m_bEnableValnenix = enabled;

            //Get current XML string value of health monitoring and reporting policy setting
            string actualXmlString = ImaAccessors.Settings.HealthMonitoringAndReporting;
            VALNENIXLogger.Trace("XML string is: " + actualXmlString);

            XmlSerializer serializer;
            try
            {
                serializer = new XmlSerializer(typeof(HmrTests));
                // Prohibiting DTDs and using no resolver stops policy XML from pulling in external
                // entities or expanding entity definitions.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                // A null string makes the StringReader constructor throw. That exception is caught
                // below like any malformed XML.
                hmrTests = (HmrTests)serializer.Deserialize(XmlReader.Create(new StringReader(actualXmlString), readerSettings));
            }
            catch (Exception)
            {
                VALNENIXLogger.Trace("Exception during deserializing XML string - entry ignored");

                // Returns with zero tests, and the caller still notifies the callback with that
                // empty set.
                return;
            }

            // If the XML has no Tests element this may be null, and the Count access would then
            // throw.
            var tests = hmrTests.Tests;
            VALNENIXLogger.Trace("Found " + tests.Count + " tests");

            foreach (var test in tests)
            {
                // update the configuration
                valnenixConfig = new ValnenixConfig();

                valnenixConfig.Name = test.Name;
                valnenixConfig.Path = test.File; 
                valnenixConfig.Description = test.Description;
                valnenixConfig.Arguments = test.Arguments;
                valnenixConfig.Timeout = test.Timeout;
                valnenixConfig.Interval = test.Interval;
                valnenixConfig.Threshold = test.Threshold;
                // The recovery action is passed on as its enum's integer value.
                valnenixConfig.ActionId = (int)test.RecoveryAction;

                m_Configs.Add( valnenixConfig );
            }

            VALNENIXLogger.TraceExit();
        }

        /// <summary>
        /// Load VALNENIX configurations (test xml) from policy setting
        /// </summary>
        public void LoadValnenixConfigurations()
        {
            VALNENIXLogger.TraceEntry();

            // ReadTests is always followed by a callback, so every policy change pushes a full
            // replacement set even if nothing relevant changed.
            ReadTests();

            // Notify policy changed callback: sync in-memory calibration target value with the Policy
            if (m_Callback != null)
                m_Callback.ValnenixConfigChangedCallback(ValnenixConfigurations, m_bEnableValnenix);
            else
            {
                VALNENIXLogger.Error("AdConfigurationManager::LoadValnenixConfigurations. Callback for ValnenixManager is null.");
                return;
            }

            VALNENIXLogger.TraceExit();
        }

        /// <summary>
        /// Stop monitoring of Group Policy
        /// </summary>
        public void StopConfigurationManager()
        {
            // Only unsubscribes from policy changes. m_Configs and the last notified state are
            // kept.
            ImaAccessors.Settings.PropertyChangeCompleted -= m_PolicyChangedHandler;
        }

        /// <summary>
        /// Return a read only collection of the current VALNENIX configuration tests
        /// </summary>
        /// <returns>ValnenixConfig instances contained in a read-only collection</returns>
        public ReadOnlyCollection<IValnenixConfig> ValnenixConfigurations
        {
            get {
                // return policy changes as readonly
                return new ReadOnlyCollection<IValnenixConfig>(m_Configs);
            }
        }

        /// <summary>
        /// Get AD EnableValnenix value
        /// </summary>
        public bool EnableValnenix
        {
            get { return m_bEnableValnenix; }
        }
    }
}
