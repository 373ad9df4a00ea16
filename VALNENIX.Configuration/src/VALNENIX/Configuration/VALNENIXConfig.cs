using Citrix.GroupPolicy.Accessors;
using System;
using System.Collections.ObjectModel;

namespace VALNENIX.Configuration
{
    /// <summary>
    /// VALNENIX test configuration interface. Used by the VALNENIX manager to read tests from file
    /// or from AD
    /// </summary>
    public interface IValnenixConfig
    {
        /// <summary>
        /// Test name
        /// </summary>
        string Name { get; set; }
       
        /// <summary>
        /// Test description
        /// </summary>
        string Description
        {
            get;
            set;
        }

        /// <summary>
        /// *.exe path of the test
        /// </summary>
        string Path
        {
            get;
            set;
        }

        /// <summary>
        /// Optinal arguments to the *.exe
        /// </summary>
        string Arguments
        {
            get;
            set;
        }

        /// <summary>
        /// Timeout in minutes - thershold or the test run time - after which the taks
        /// is terminated and considered a failure
        /// </summary>
        int Timeout
        {
            // In minutes. A test still running after this long is ended and counted as a failure.
            get;
            set;
        }

        /// <summary>
        /// Polling interval in minutes - run this test every "n" minutes
        /// </summary>
        int Interval
        {
            get;
            set;
        }

        /// <summary>
        /// How many times the test may fail - after this number was reached actionId is called
        /// </summary>
        int Threshold
        {
            // The number of failures allowed before the recovery action in ActionId runs.
            get;
            set;
        }

        /// <summary>
        /// Action id to call if "threshold" error was reached
        /// </summary>
        int ActionId
        {
            // Holds the integer value of the recovery action, as cast in ReadTests.
            get;
            set;
        }
    }

    /// <summary>
    /// Interface class for the VALNENIX AD Manager
    /// </summary>
    public interface IValnenixConfigManager
    {
        /// <summary>
        /// Public method that reads and adds the TESTS policy setting for a XenApp server
        /// </summary>
        void LoadValnenixConfigurations();

        /// <summary>
        /// Public property that returns a readonly collection of ValnenixTest objects
        /// </summary>
        ReadOnlyCollection<IValnenixConfig> ValnenixConfigurations
        {
            get;
        }

        /// <summary>
        /// Public property that returns EnableValnenix
        /// </summary>
        bool EnableValnenix 
        { 
            get;
        }

        /// <summary>
        /// Stop Configuration manager
        /// </summary>
        void StopConfigurationManager();
    }

     /// <summary>
    /// Interface class for the callback mechanism for the VALNENIX AD Configurtion manager
    /// </summary>
    public interface IValnenixConfigManagerCallback
    {
        /// <summary>
        /// Public method for receiving ConfigChanged callbacks from the IValnenixADConfigManager object 
        /// associated with this ValnenixManager object
        /// </summary>
        /// <param name="valnenixConfigurations">Valnenix Test configurations</param>
        /// <param name="bEnableValnenix">Valnenix Enabled flag</param>
        void ValnenixConfigChangedCallback(ReadOnlyCollection<IValnenixConfig> valnenixConfigurations, bool bEnableValnenix);
    }

    /// <summary>
    /// One VALNENIX test configuration, as read from the policy or from the farm
    /// </summary>
    public class ValnenixConfig : IValnenixConfig
    {
        /// <inheritdoc/>
        public string Name { get; set; }

        /// <inheritdoc/>
        public string Description { get; set; }

        /// <inheritdoc/>
        public string Path { get; set; }

        /// <inheritdoc/>
        public string Arguments { get; set; }

        /// <inheritdoc/>
        public int Timeout { get; set; }

        /// <inheritdoc/>
        public int Interval { get; set; }

        /// <inheritdoc/>
        public int Threshold { get; set; }

        /// <inheritdoc/>
        public int ActionId { get; set; }
    }
}
