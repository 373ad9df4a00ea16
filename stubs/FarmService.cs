// Stand-in for the farm management service reached over COM (CitrixIMACOM). The farm's data is
// the XML file that the environment variable IMA_DATA_FILE names:
// <Servers><Server name="HOST" enabled="true"><Test ... /></Server></Servers>
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace CitrixIMACOM
{
    /// <summary>
    /// The service's interface for server data.
    /// </summary>
    public interface IIMAServer
    {
        /// <summary>
        /// Answers a ServerKeys request with the Servers that it names, as UTF-8 XML; results gets
        /// 0 for each key found and a negative code for each key not found.
        /// </summary>
        byte[] GetValnenixServerData(byte[] request, int keyCount, ref int[] results);
    }

    /// <summary>
    /// Reads the server data from the farm's data file.
    /// </summary>
    public class CIMAServerClass : IIMAServer
    {
        /// <summary>
        /// The code of a key whose server the farm does not hold.
        /// </summary>
        public const int ServerNotFound = -1;

        /// <inheritdoc/>
        public byte[] GetValnenixServerData(byte[] request, int keyCount, ref int[] results)
        {
            XmlDocument farm = new XmlDocument();
            try
            {
                farm.Load(Environment.GetEnvironmentVariable("IMA_DATA_FILE"));
            }
            catch (Exception e)
            {
                throw new COMException("The farm's data could not be read: " + e.Message);
            }

            // The request's bytes are parsed as they come, in the encoding that they declare.
            XmlDocument keys = new XmlDocument();
            keys.Load(new MemoryStream(request));
            XmlNodeList names = keys.SelectNodes("ServerKeys/ServerKey/ServerName");

            XmlDocument reply = new XmlDocument();
            XmlElement servers = reply.CreateElement("Servers");
            reply.AppendChild(servers);
            results = new int[keyCount];
            for (int i = 0; i < keyCount && i < names.Count; i++)
            {
                XmlElement found = null;
                foreach (XmlElement server in farm.SelectNodes("Servers/Server"))
                {
                    if (server.GetAttribute("name") == names[i].InnerText)
                    {
                        found = server;
                        break;
                    }
                }
                if (found == null)
                {
                    results[i] = ServerNotFound;
                    continue;
                }
                servers.AppendChild(reply.ImportNode(found, true));
                results[i] = 0;
            }
            return Encoding.UTF8.GetBytes(reply.OuterXml);
        }
    }
}
