using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Citrix.Policies.Ima;
using VALNENIX.Reporting;

namespace VALNENIX.Configuration
{
    /// <summary>
    /// Reads the VALNENIX tests of the Server nodes that the farm returns. A Test element has the
    /// attributes of the policy's Test element.
    /// </summary>
    public static class ValnenixXmlParser
    {
        private static XmlSerializer s_TestSerializer = new XmlSerializer(typeof(HmrTest), new XmlRootAttribute("Test"));

        /// <summary>
        /// Returns one ValnenixConfig for each Test of the nodes found at xpath, or null when there
        /// is none; bEnableValnenix comes from their enabled attribute. A Test that does not parse is
        /// left out and sets bParseError.
        /// </summary>
        public static List<IValnenixConfig> LoadValnenixData(XmlDocument doc, string xpath, out bool bEnableValnenix, out bool bParseError)
        {
            bEnableValnenix = false;
            bParseError = false;
            XmlNodeList servers = doc.SelectNodes(xpath);
            if (servers.Count == 0)
            {
                return null;
            }

            List<IValnenixConfig> configs = new List<IValnenixConfig>();
            foreach (XmlElement server in servers)
            {
                bEnableValnenix = XmlConvert.ToBoolean(server.GetAttribute("enabled"));
                foreach (XmlElement element in server.SelectNodes("Test"))
                {
                    HmrTest test;
                    try
                    {
                        test = (HmrTest)s_TestSerializer.Deserialize(new XmlNodeReader(element));
                    }
                    catch (InvalidOperationException e)
                    {
                        VALNENIXLogger.Error("ValnenixXmlParser::LoadValnenixData. Test {0} left out: {1}", element.GetAttribute("name"), e.InnerException != null ? e.InnerException.Message : e.Message);
                        bParseError = true;
                        continue;
                    }

                    IValnenixConfig config = new ValnenixConfig();
                    config.Name = test.Name;
                    config.Path = test.File;
                    config.Description = test.Description;
                    config.Arguments = test.Arguments;
                    config.Timeout = test.Timeout;
                    config.Interval = test.Interval;
                    config.Threshold = test.Threshold;
                    config.ActionId = (int)test.RecoveryAction;
                    configs.Add(config);
                }
            }
            return configs;
        }
    }
}
