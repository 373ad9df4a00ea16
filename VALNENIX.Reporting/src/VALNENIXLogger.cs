using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Reflection;

using Citrix.Diagnostics;

namespace VALNENIX.Reporting
{
	/// <summary>
	/// Logging class for VALNENIX Services and Services. 
    /// This class provides the main interfaces for logging messages through the use of the Trace
    /// and EventLog classes.
    /// Format Strings are encouraged because the allow localization to take place at the logging point.
    /// It is recommended that the DebugMsg and TraceMsg methods be used for debugging purposes, and that
	/// the ErrMsg method be used to log all errors and other events that need to be logged. 
    /// Events are logged to the \"Application\" and source \"CitrixHealthMon\" event log. 
	/// </summary>
	public class VALNENIXLogger
	{
        private static string s_EventSource = "CitrixHealthMon";
        private static string s_EventLogName = "Application";
        private Citrix.Diagnostics.Trace m_CDFTracer;
        private ResourceManager m_ResourceManager;
        private EventLog m_EventLog;
        /// <summary>
        /// The single shared instance is built by the static initializer. That means the tracer,
        /// resource lookup, event log source and event id table all exist before any static method
        /// runs.
        /// </summary>
        private static VALNENIXLogger m_Logger = new VALNENIXLogger();

		/// <summary>
		/// Contructor for the class. Private because this class is used like a singleton.
		/// </summary>
		private VALNENIXLogger()
		{
            // Traces are tagged with the HCACDFTracer module registered by its attribute.
            m_CDFTracer = new Citrix.Diagnostics.Trace(typeof(HCACDFTracer));
            // Localized strings come from the "VALNENIX.Reporting.LocalizedStrings" resources in this
            // assembly. Their keys are the same names as the EventIds fields.
            m_ResourceManager = new ResourceManager("VALNENIX.Reporting.LocalizedStrings", this.GetType().Assembly);
            m_EventLog = new EventLog();
            m_EventLog.MachineName = ".";
            m_EventLog.Source = s_EventSource;
            // Entries go to the local machine's "Application" log under the "CitrixHealthMon"
            // source.
            m_EventLog.Log = s_EventLogName;

            // The table has to be filled before the first LogEvent call, because the event id is
            // looked up there by resource key.
            BuildEventIdLookupTable();
        }

		/// <summary>
		/// The ConsoleOutput bool determines whether logging output should go to Console
		/// in addition to the CDF tracer.
		/// </summary>
		public static bool ConsoleOutput
		{
			get { return m_Logger.bConsoleOutput; }
			set { m_Logger.bConsoleOutput = value; }
		}

		/// <summary>
		/// Determines whether events should be logged to the event log.
		/// </summary>
		public static bool EventLogOutput
		{
			get { return m_Logger.bEventLogOutput; }
			set { m_Logger.bEventLogOutput = value; }
		}

        /// <summary>
        /// Limit the number of exceptions that may be logged.
        /// </summary>
        public static uint ExceptionLogLimit
        {
            // The limit and the running count are both unsigned. With the default of 0, no
            // exception is ever reported.
            get { return m_Logger.m_NumberOfErrorLogFiles; }
            set { m_Logger.m_NumberOfErrorLogFiles = value; }
        }

        /// <summary>
        /// This method should be used to build the event id lookup dictionary. Presently
        /// it is called from the constructor. Internally it uses reflection to find the 
        /// fields of the EventID class and uses the field names as keys and the integer value
        /// of the respective fields as the value in a dictionary object.
        /// </summary>
        private void BuildEventIdLookupTable()
        {
            Type t = typeof(EventIds);
            // Only public fields are returned here, so every public constant in EventIds becomes a
            // lookup key.
            FieldInfo[] fi = t.GetFields();

            m_EventIdLookup = new Dictionary<string, int>();

            foreach (FieldInfo field in fi)
            {
                string key = field.Name;
                int val = (int)field.GetValue(null);

                // Add throws on a duplicate key. Field names within one class are unique, so this
                // cannot happen here.
                m_EventIdLookup.Add(key, val);
            }
        }

		/// <summary>
		/// DebugMsg method allows logging of messages to the trace file while also determining 
		/// the possible output location.
		/// </summary>
		/// <param name="format">Format string, similar to printf</param>
        public static void Debug(string format, params object[] TraceMsgArgs)
		{
			m_Logger.DebugMsg(format, TraceMsgArgs);
		}

        /// <summary>
        /// DebugMsg method allows logging of messages to the trace file while also determining 
        /// the possible output location.
        /// </summary>
        /// <param name="format">Format string, similar to printf</param>
        private void DebugMsg(string format, params object[] TraceMsgArgs)
        {
            if (ConsoleOutput)
            {
                // Unlike the other methods, this Debug overload writes only to the console.
                // Nothing goes to the CDF tracer.
                Console.WriteLine("Debug Msg: " + format, TraceMsgArgs);
            }
        }

        /// <summary>
        /// Similar to DebugMsg above except that it gives the caller the ability to specify a level to log the msgs
        /// </summary>
        /// <param name="nLevel">A number from 0 to 9 specifying the required level of tracing</param>
        /// <param name="format">Format string, similar to printf</param>
        public static void Debug(int nLevel, string format, params object[] TraceMsgArgs)
        {
            m_Logger.DebugMsg(nLevel, format, TraceMsgArgs);
        }
        
        /// <summary>
        /// Similar to DebugMsg above except that it gives the caller the ability to specify a level to log the msgs
        /// </summary>
        /// <param name="nLevel">A number from 0 to 9 specifying the required level of tracing</param>
        /// <param name="format">Format string, similar to printf</param>
        private void DebugMsg(int nLevel, string format, params object[] TraceMsgArgs)
        {
            if (ConsoleOutput)
            {
                Console.WriteLine("Debug Msg" + nLevel.ToString(CultureInfo.CurrentCulture) + ": " + format, TraceMsgArgs);
            }
        }

		/// <summary>
		/// TraceMsg method allows logging of messages to the trace file while also determining 
		/// the possible output location.
		/// </summary>
		/// <param name="format">Format string, similar to printf</param>
        public static void Trace(string format, params object[] TraceMsgArgs)
		{
			m_Logger.TraceMsg(format, TraceMsgArgs);
		}

        /// <summary>
        /// TraceMsg method allows logging of messages to the trace file while also determining 
        /// the possible output location.
        /// </summary>
        /// <param name="format">Format string, similar to printf</param>
        private void TraceMsg(string format, params object[] TraceMsgArgs)
        {
            m_CDFTracer.TraceMsg(format, TraceMsgArgs);

            if (ConsoleOutput)
            {
                Console.WriteLine("Trace Msg: " + format, TraceMsgArgs);
            }
        }

        /// <summary>
        /// TraceMsg method allows logging of messages to the trace file while also determining 
        /// the possible output location.
        /// </summary>
        /// <param name="format">Format string, similar to printf</param>
        public static void Trace(int nLevel, string format, params object[] TraceMsgArgs)
		{
            m_Logger.TraceMsg(nLevel, format, TraceMsgArgs);
		}

		/// <summary>
		/// Levels 0 to 9 pick the matching tracer level. Any other value, including negative ones,
		/// falls back to the default level 0 method. The console line still shows the raw level.
		/// </summary>
		private void TraceMsg(int nLevel, string format, params object[] TraceMsgArgs)
		{
			switch (nLevel)
			{
				case 0:
				{
                    m_CDFTracer.TraceMsg(format, TraceMsgArgs);
                    break;
				}
				case 1:
				{
                    m_CDFTracer.TraceMsg1(format, TraceMsgArgs);
					break;
				}
				case 2:
				{
                    m_CDFTracer.TraceMsg2(format, TraceMsgArgs);
					break;
				}
				case 3:
				{
                    m_CDFTracer.TraceMsg3(format, TraceMsgArgs);
					break;
				}
				case 4:
				{
                    m_CDFTracer.TraceMsg4(format, TraceMsgArgs);
					break;
				}
				case 5:
				{
                    m_CDFTracer.TraceMsg5(format, TraceMsgArgs);
					break;
				}
				case 6:
				{
                    m_CDFTracer.TraceMsg6(format, TraceMsgArgs);
					break;
				}
				case 7:
				{
                    m_CDFTracer.TraceMsg7(format, TraceMsgArgs);
					break;
				}
				case 8:
				{
                    m_CDFTracer.TraceMsg8(format, TraceMsgArgs);
					break;
				}
				case 9:
				{
                    m_CDFTracer.TraceMsg9(format, TraceMsgArgs);
					break;
				}
                default:
                {
                    m_CDFTracer.TraceMsg(format, TraceMsgArgs);
                    break;
                }
			}

			if (ConsoleOutput)
			{
                Console.WriteLine("Trace Msg" + nLevel.ToString(CultureInfo.CurrentCulture) + ": " + format, TraceMsgArgs);
			}
		}
		
		/// <summary>
		/// TraceEntry method works the the trace file while also determining 
		/// the possible output location.
		/// </summary>
		public static void TraceEntry()
		{
			m_Logger.TraceEntryMsg();
		}
		
		private void TraceEntryMsg()
		{
			// Frame 0 is this method and frame 1 is the static TraceEntry wrapper, so frame 2 is
			// the code that called TraceEntry.
			StackTrace myTrace = new StackTrace();
			//Increment 2 places in order to log the method name of the caller, not this one
			StackFrame curFrame = myTrace.GetFrame(2);
			string strEntryMethod = "Entering Method: " + curFrame.GetMethod().ToString();
			
			m_CDFTracer.TraceEntryExit(strEntryMethod);

            if (ConsoleOutput)
			{
				Console.WriteLine(strEntryMethod);
			}
		}
		
		/// <summary>
		/// TraceExit method works the the trace file while also determining 
		/// the possible output location.
		/// </summary>
		public static void TraceExit()
		{
			m_Logger.TraceExitMsg();
		}

		public void TraceExitMsg()
		{
			// Frame 2 skips this method and the static TraceExit wrapper. Calling TraceExitMsg
			// directly would name the wrong frame.
			StackTrace myTrace = new StackTrace();
			//Increment 2 places in order to log the method name of the caller, not this one
			StackFrame curFrame = myTrace.GetFrame(2);
			string strExitMethod = "Exiting Method: " + curFrame.GetMethod().ToString();
			m_CDFTracer.TraceEntryExit(strExitMethod);

            if (ConsoleOutput)
			{
				Console.WriteLine(strExitMethod);
			}
		}

        /// <summary>
        /// Logs a localized event looked up by its resource key.
        /// </summary>
        public static void LogVALNENIXEvent(string message, EventLogEntryType type, params object[] messageArgs)
        {
            m_Logger.LogEvent(message, type, messageArgs);
        }

        /// <summary>
        /// Logs a localized event looked up by its resource key.
        /// </summary>
        public void LogEvent(string message, EventLogEntryType type, params object[] messageArgs)
        {
            try
            {
                // The message argument is a resource key, not display text. The args are applied
                // only when a localized format is found.
                string strMsg = m_ResourceManager.GetString(message);
                if (strMsg != null)
                {
                    strMsg = string.Format(strMsg, messageArgs);
                }

                // this happens if the localization for the key cant be found
                if (strMsg == null)
                {
                    // When no localization exists, the key itself is logged, unformatted.
                    strMsg = message;
                }

                // log the message on at the proper trace level
                switch (type)
                {
                    // Only Warning, Information and Error are traced. Other entry types reach the
                    // event log only.
                    case EventLogEntryType.Warning:
                    case EventLogEntryType.Information:
                        {
                            m_CDFTracer.TraceMsg(strMsg);
                            break;
                        }
                    case EventLogEntryType.Error:
                        {
                            m_CDFTracer.TraceErr(strMsg);
                            break;
                        }
                }

                // log the message to the event log
                if (EventLogOutput)
                {
                    int eventId;
                    // A key that is not in EventIds leaves eventId at 0, and the entry is still
                    // written.
                    m_EventIdLookup.TryGetValue(message, out eventId);
                    m_EventLog.WriteEntry(strMsg, type, eventId);
                }
            }
            catch (MissingManifestResourceException e)
            {
                m_CDFTracer.TraceErr("Error trying to get correct localization: " + e.Message);
            }
            catch (Win32Exception e)
            {
                m_CDFTracer.TraceErr("Windows error attempting to write to event log: " + e.Message);
            }
        }

        // The log file prefix constants. Any tag that begins with LOGFILE_ are used
        // to aid the human reader in understanding the log file. 
        const string LOGFILE_ROOT_TAG = "HealthMon Log Entry : ";
        const string LOGFILE_STACKTRACE_TAG = "StackTrace";
        const string LOGFILE_EXECPTION_MESSAGE_TAG = "Message";
        const string LOGFILE_INNER_EXECPTION_MESSAGE_TAG = "InnerExMessage";
        const string LOGFILE_DIVIDER = "--------------------------";
        const string LOGFILE_SOURCE_TAG = "Source";
        const string LOGFILE_NAME = "HealthMonExceptionLog.txt";
        const string LOGFILE_EXCEPTION_TYPE_TAG = "Exception Type";
        const string LOGFILE_FILE_EXTENSTION = ".txt";
        const string LOGFILE_CLOSE_BRACKET = ")";
        const string LOGFILE_OPEN_BRACKET = "_(";
        const int MAX_FILE_COUNT = 10;
        private bool bConsoleOutput;
        private bool bEventLogOutput;

        // Used to track the current number of logged exceptions
        private uint m_NumberOfErrorLogFiles;
        private uint m_CurrentNumberLogFiles;
        private Dictionary<string, int> m_EventIdLookup;

        public static ResourceManager ValnenixStringManager
        {
            get { return m_Logger.m_ResourceManager; }
        }

		/// <summary>
		/// ErrMsg method allows logging of error messages to the trace file
		/// and determining the possible output location as well.
		/// </summary>
		/// <param name="format">Format string, similar to printf</param>
		public static void Error(string format, params object[] ErrorMsgArgs)
		{
			m_Logger.ErrorMsg(format, ErrorMsgArgs);
		}

        /// <summary>
        /// ErrMsg method allows logging of error messages to the trace file
        /// and determining the possible output location as well.
        /// </summary>
        /// <param name="format">Format string, similar to printf</param>
        private void ErrorMsg(string format, params object[] ErrorMsgArgs)
        {
            m_CDFTracer.TraceErr(format, ErrorMsgArgs);
            if (ConsoleOutput)
            {
                Console.WriteLine("Error: " + format, ErrorMsgArgs);
            }
        }

        /// <summary>
        /// Writes the contents of an exception to the trace and the event log,
        /// as long as the exception log limit has not been reached
        /// </summary>
        /// <param name="e">A valid exception object</param>
        public static void WriteExceptionContentsToFile( Exception e )
        {
            try
            {
                // The counter advances on every call, including calls past the limit. With a limit
                // of 3, only the first three exceptions are reported.
                if( m_Logger.m_NumberOfErrorLogFiles > m_Logger.m_CurrentNumberLogFiles++ )
                {
                    m_Logger.WriteExceptionToEventLog( e );
                }
            }
            catch( IOException ioe )
            {
                Error("Exception caught attempting to log to file {0}", ioe.Message);
            }
            catch( Exception be )
            {
                Error("A Generic exception was caught attempting to log to file {0}", be.Message);
            }
        }

        private void WriteExceptionToEventLog( Exception e )
        {
            string strEntry = CreateExceptionLogContents( e );

            // The report may hold braces, so it is passed as an argument and not as the format.
            Trace( "{0}", strEntry );

            // The last argument is the number of reports still allowed after this one. For
            // example, with a limit of 5 on the 2nd call it is 5 - 2 = 3.
            LogEvent("CTX_MISCELLANEOUS_UNHANDLED_EX_OCCURRED",
                     EventLogEntryType.Error,
                     strEntry,
                     m_Logger.m_NumberOfErrorLogFiles - m_Logger.m_CurrentNumberLogFiles);
        }

        private void WriteExceptionToFile( Exception e )
        {
            string exceptionLogPath = GetUniqueExceptionLogPath();

            using( StreamWriter sw = new StreamWriter( exceptionLogPath ) )
            {
                string contentsToWrite = CreateExceptionLogContents( e );

                sw.Write( contentsToWrite );

                sw.Close();
            }

            LogEvent("CTX_MISCELLANEOUS_EXCEPTION_OCCURRED", 
                     EventLogEntryType.Error,
                     exceptionLogPath);
        }

        /// <summary>
        /// The layout is a timestamp header, then one block for the exception, then one block for
        /// each inner exception, outermost first.
        /// </summary>
        private string CreateExceptionLogContents( Exception e )
        {
            StringBuilder sb = new StringBuilder();
            TextWriter writer = new StringWriter(sb);

            writer.Write( LOGFILE_ROOT_TAG );
            writer.WriteLine(DateTime.Now.ToString());
            WriteCurrentExceptionToFile( writer, e );
            WriterCurrentInnerExceptionToFile( writer, e);

            writer.Flush();
            writer.Close();

            return sb.ToString();
        }

        private void WriterCurrentInnerExceptionToFile( TextWriter writer, Exception e )
        {
            // Walks the whole InnerException chain. The outer exception was already written by the
            // caller.
            for( Exception current = e.InnerException; current != null; current = current.InnerException )
            {
                WriteCurrentExceptionToFile( writer, current );
            }
        }

        private void WriteCurrentExceptionToFile( TextWriter writer, Exception e )
        {
            String exceptionType = e.GetType().Name;

            writer.WriteLine( LOGFILE_EXCEPTION_TYPE_TAG + ": " + exceptionType );
            writer.WriteLine( LOGFILE_SOURCE_TAG + ": " + e.Source );
            writer.WriteLine( LOGFILE_EXECPTION_MESSAGE_TAG + ": " + e.Message );
            writer.WriteLine( LOGFILE_STACKTRACE_TAG + ": " + e.StackTrace );
            writer.WriteLine( LOGFILE_DIVIDER );
        }

        /// <summary>
        /// The name is built from day_month_year_ticks. If a file with that name exists, a counter
        /// suffix such as "_(1)" is tried. After 10 attempts a random number is used instead.
        /// </summary>
        private string GetUniqueExceptionLogPath()
        {
            DateTime now = DateTime.Now;
            string datePrefix = now.Day.ToString() + "_" + now.Month.ToString() + "_" + now.Year.ToString() + "_" + now.Ticks.ToString();

            string fileName = datePrefix + LOGFILE_FILE_EXTENSTION;
            string uniquePath = Path.Combine( Path.GetTempPath(), fileName );

            int counter = 0;
            while( File.Exists( uniquePath ) )
            {
                string prefix = Path.GetFileNameWithoutExtension( uniquePath );

                uniquePath = prefix + LOGFILE_OPEN_BRACKET + Convert.ToString( ++counter ) + LOGFILE_CLOSE_BRACKET + LOGFILE_FILE_EXTENSTION;

                // Add some randomness if the file already exists
                if( counter > MAX_FILE_COUNT )
                {
                    Random myNumerGen = new Random();

                    int intRandomNumber = myNumerGen.Next();

                    uniquePath = prefix + LOGFILE_OPEN_BRACKET + Convert.ToString( intRandomNumber ) + LOGFILE_CLOSE_BRACKET + LOGFILE_FILE_EXTENSTION;
                }
            }
            return uniquePath;
        }
    }
}
