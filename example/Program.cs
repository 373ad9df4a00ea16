/*
 * Runs the group-policy manager and the farm manager side by side with one console callback, asks
 * the farm manager for its first load, and stops both once Enter is read.
 */
using System;
using System.Collections.ObjectModel;
using VALNENIX.Configuration;
using VALNENIX.Reporting;

namespace VALNENIX.Example
{
    /// <summary>
    /// Prints the configurations that group policy and the farm push, until Enter is pressed.
    /// </summary>
    class Program : IValnenixConfigManagerCallback
    {
        /// <summary>
        /// Prints each configuration received and the enabled flag.
        /// </summary>
        public void ValnenixConfigChangedCallback(ReadOnlyCollection<IValnenixConfig> valnenixConfigurations, bool bEnableValnenix)
        {
            // An empty collection still prints a line with count 0, so a push that clears every
            // test can be seen.
            Console.WriteLine("Received {0} configuration(s), enabled = {1}", valnenixConfigurations.Count, bEnableValnenix);
            foreach (IValnenixConfig config in valnenixConfigurations)
            {
                // ActionId is the position of the RecoveryAction value, for example StopServices
                // prints 4 and AlertOnly prints 0.
                Console.WriteLine("  {0}: file {1}, arguments '{2}', interval {3}, threshold {4}, timeout {5}, action {6}",
                    config.Name, config.Path, config.Arguments, config.Interval, config.Threshold, config.Timeout, config.ActionId);
            }
        }

        static void Main()
        {
            VALNENIXLogger.ConsoleOutput = true;
            Program callback = new Program();
            AdConfigurationManager adManager = new AdConfigurationManager(callback);
            ImaConfigurationManager imaManager = new ImaConfigurationManager(callback);
            imaManager.LoadValnenixConfigurations();

            Console.WriteLine("Change the policy file to see the new set; press Enter to stop.");
            Console.ReadLine();
            // Stopping is what ends further pushes; the policy tests expect no callback after
            // StopConfigurationManager.
            adManager.StopConfigurationManager();
            imaManager.StopConfigurationManager();
        }
    }
}
