using System.Collections.Generic;
using System.Xml.Serialization;

namespace Citrix.Policies.Ima
{
    /// <summary>
    /// Recovery action run when a test reaches its threshold; VALNENIX passes on its integer value
    /// as the action id.
    /// </summary>
    public enum RecoveryAction
    {
        AlertOnly,
        RebootServer,
        RemoveServerFromLoadBalancing,
        RestartServices,
        StopServices
    }

    /// <summary>
    /// XML schema of the HealthMonitoringAndReporting policy value: HMRTests, holding a Tests list.
    /// </summary>
    [XmlRoot("HMRTests")]
    public class HmrTests
    {
        /// <summary>
        /// The tests of the policy.
        /// </summary>
        [XmlArray("Tests")]
        [XmlArrayItem("Test")]
        public List<HmrTest> Tests { get; set; }
    }

    /// <summary>
    /// One Test element of the policy value.
    /// </summary>
    public class HmrTest
    {
        /// <summary>Test name.</summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>Test file.</summary>
        [XmlAttribute("file")]
        public string File { get; set; }

        /// <summary>Test description.</summary>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>Arguments to the test file.</summary>
        [XmlAttribute("arguments")]
        public string Arguments { get; set; }

        /// <summary>Polling interval in minutes.</summary>
        [XmlAttribute("interval")]
        public int Interval { get; set; }

        /// <summary>Failures allowed before the recovery action runs.</summary>
        [XmlAttribute("threshold")]
        public int Threshold { get; set; }

        /// <summary>Timeout in minutes.</summary>
        [XmlAttribute("timeout")]
        public int Timeout { get; set; }

        /// <summary>Recovery action run at the threshold.</summary>
        [XmlAttribute("recoveryAction")]
        public RecoveryAction RecoveryAction { get; set; }
    }
}
