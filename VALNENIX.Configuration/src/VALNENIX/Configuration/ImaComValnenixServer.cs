using System;
using System.Text;
using CitrixIMACOM;
using System.Xml;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VALNENIX.Reporting;

namespace VALNENIX.Configuration
{
    /// <summary>
    /// Asks the farm's management service, over COM, for the settings of the local host name.
    /// </summary>
    public class ImaComValnenixServer : IImaComValnenixServer
    {
        #region IImaComValnenixServers Members

        /// <summary>
        /// Returns the first result code from the service, and serverData holds the raw UTF-8 XML
        /// reply. Failures in name lookup and the COM call are rethrown as VALNENIXException, which the
        /// caller catches.
        /// </summary>
        public int GetValnenixServerData(out byte[] serverData)
        {
            IIMAServer imaserver = new CIMAServerClass();

            Byte[] senddata = null;
            serverData = null;
            int[] pnResult = null;
            string serverName;

            StringBuilder sb = new StringBuilder();
            // The request is sent as UTF-8 bytes, so its declaration must name UTF-8 as well.
            TextWriter tw = new Utf8StringWriter(sb);
            XmlTextWriter xw = new XmlTextWriter(tw);
            try
            {
                serverName = Dns.GetHostName();
            }
            catch (SocketException ex)
            {
                throw new VALNENIXException("Unable to get Local Server Name", ex);
            }
            catch (Exception ex)
            {
                throw new VALNENIXException("Unable to get Local Server Name", ex);
            }
            xw.Formatting = Formatting.Indented;
            xw.WriteStartDocument();

            xw.WriteStartElement("ServerKeys");
            xw.WriteStartElement("ServerKey");
            xw.WriteStartElement("ServerName");
            xw.WriteValue(serverName);
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndDocument();

            // The writer must be closed so that all output is flushed into sb before it is read.
            xw.Close();

            VALNENIXLogger.Debug("Sending {0} to IMACOM", sb.ToString());

            senddata = Encoding.UTF8.GetBytes(sb.ToString());
            try
            {
                // The request holds a single ServerKey, so the count passed is 1.
                serverData = imaserver.GetValnenixServerData(senddata, 1, ref pnResult);

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new VALNENIXException("Failed to call GetValnenixServerData", ex);
            }
            catch (Exception ex)
            {
                throw new VALNENIXException("Failed to call GetValnenixServerData", ex);
            }
            // An empty result array has no code to return, so it is treated as a failure.
            if (pnResult.Length == 0)
            {
                throw new VALNENIXException("Invalid IMAResult returned from GetServerValnenixData");
            }
            return pnResult[0];
        }

        #endregion

        /// <summary>
        /// A StringWriter that reports UTF-8, the encoding that the XML declaration names.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter(StringBuilder sb) : base(sb)
            {
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
