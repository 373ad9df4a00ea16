/*
 * Tests for the logger and exceptions. Each test captures the logger's output by redirecting the
 * console and adding a trace listener, and checks the exact lines written there. Output settings
 * are static, so every test relies on Dispose to restore them. Tests also cover event log entries,
 * the limit on exception reports, and exceptions kept through binary serialization.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using VALNENIX.Reporting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALNENIX.Tests
{
    public class ReportingTests : IDisposable
    {
        private readonly TextWriter m_OldConsole = Console.Out;
        private readonly StringWriter m_Console = new StringWriter();
        private readonly StringWriter m_Trace = new StringWriter();
        private readonly TextWriterTraceListener m_Listener;

        /// <summary>
        /// xUnit builds a fresh instance for each test, so this constructor and Dispose wrap every
        /// single test.
        /// </summary>
        public ReportingTests()
        {
            Console.SetOut(m_Console);
            m_Listener = new TextWriterTraceListener(m_Trace);
            System.Diagnostics.Trace.Listeners.Add(m_Listener);
            VALNENIXLogger.ConsoleOutput = true;
        }

        /// <summary>
        /// Resets both static output flags and removes the listener, so no test's settings or
        /// captured text carry into the next one.
        /// </summary>
        public void Dispose()
        {
            VALNENIXLogger.ConsoleOutput = false;
            VALNENIXLogger.EventLogOutput = false;
            System.Diagnostics.Trace.Listeners.Remove(m_Listener);
            Console.SetOut(m_OldConsole);
        }

        /// <summary>
        /// Keeping this method out of inlining keeps its own stack frame, and the entry and exit
        /// lines are expected to name it as Void EnterAndExit().
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EnterAndExit()
        {
            VALNENIXLogger.TraceEntry();
            VALNENIXLogger.TraceExit();
        }

        [Fact]
        public void LoggingWritesConsoleAndTracerLines()
        {
            VALNENIXLogger.Trace("a {0}", 1);
            VALNENIXLogger.Trace(4, "b {0}", 2);
            VALNENIXLogger.Trace(12, "c");
            VALNENIXLogger.Error("d {0}", 3);
            VALNENIXLogger.Debug("e {0}", 4);
            VALNENIXLogger.Debug(2, "f");
            EnterAndExit();

            string console = m_Console.ToString();
            foreach (string line in new[] { "Trace Msg: a 1", "Trace Msg4: b 2", "Trace Msg12: c", "Error: d 3", "Debug Msg: e 4", "Debug Msg2: f",
                "Entering Method: Void EnterAndExit()", "Exiting Method: Void EnterAndExit()" })
            {
                Assert.Contains(line + Environment.NewLine, console);
            }
            string trace = m_Trace.ToString();
            // Trace lines carry a fixed prefix and a level number. Plain Trace shows 0, level 4
            // shows 4, but level 12 is expected as 0, although the console shows 12.
            foreach (string line in new[] { "0: a 1", "4: b 2", "0: c", "error: d 3", "entry/exit: Entering Method: Void EnterAndExit()" })
            {
                Assert.Contains("[MF_Service_VALNENIX] " + line + Environment.NewLine, trace);
            }
            // Debug messages reach the console but are expected to stay out of the trace.
            Assert.DoesNotContain("e 4", trace);
        }

        [Fact]
        public void LocalizedEventIsTracedAndWrittenUnderItsEventId()
        {
            VALNENIXLogger.EventLogOutput = true;
            VALNENIXLogger.LogVALNENIXEvent("CTX_MISCELLANEOUS_EXCEPTION_OCCURRED", EventLogEntryType.Error, "report.txt");
            // An unknown key is written as it stands, with its placeholder unfilled even though an
            // argument is passed.
            VALNENIXLogger.LogVALNENIXEvent("NO_SUCH_KEY {0}", EventLogEntryType.Warning, 1);

            string text = "An exception occurred in the health check service. Its details were written to report.txt.";
            Assert.Contains("error: " + text, m_Trace.ToString());
            Assert.Contains("0: NO_SUCH_KEY {0}", m_Trace.ToString());
            // This assumes the last two Application log entries are the two events just written,
            // in call order.
            EventLogEntry[] entries = new EventLog("Application").Entries.Cast<EventLogEntry>().ToArray();
            EventLogEntry known = entries[entries.Length - 2];
            EventLogEntry unknown = entries[entries.Length - 1];
            // A known key gets its localized text, event id 4005 and the fixed source; an unknown
            // key gets id 0.
            Assert.Equal(new object[] { text, 4005L, EventLogEntryType.Error, "CitrixHealthMon" }, new object[] { known.Message, known.InstanceId, known.EntryType, known.Source });
            Assert.Equal(new object[] { "NO_SUCH_KEY {0}", 0L }, new object[] { unknown.Message, unknown.InstanceId });
        }

        [Fact]
        public void ExceptionReportsStopAtTheLimit()
        {
            VALNENIXLogger.ExceptionLogLimit = 1;
            // The inner exception is reported as well. The braces in "outer {x}" must come out
            // literally rather than as a format item, and Source is blank because the exception
            // was never thrown.
            VALNENIXLogger.WriteExceptionContentsToFile(new InvalidOperationException("outer {x}", new ArgumentException("inner")));
            VALNENIXLogger.WriteExceptionContentsToFile(new InvalidOperationException("second"));

            string trace = m_Trace.ToString();
            Assert.Contains("Exception Type: InvalidOperationException" + Environment.NewLine + "Source: " + Environment.NewLine + "Message: outer {x}", trace);
            Assert.Contains("Exception Type: ArgumentException" + Environment.NewLine + "Source: " + Environment.NewLine + "Message: inner", trace);
            // A limit of 1 allows one report, and the counter then reads 0, so the second call
            // writes nothing.
            Assert.Contains("0 more exception reports may be logged.", trace);
            Assert.DoesNotContain("second", trace);
        }

        [Fact]
        public void ExceptionTracesItselfAndKeepsLastErrorAcrossSerialization()
        {
            // Creating the exception traces it at once, and its message gains " Last Error = 5."
            // from the third argument.
            VALNENIXException e = new VALNENIXActionException("Open failed", new IOException("disk"), 5);
            Assert.Equal("Open failed Last Error = 5.", e.Message);
            Assert.Equal(5, e.LastError);
            Assert.Contains("error: Last Error Exception = Open failed Last Error = 5.", m_Trace.ToString());

            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, e);
            // The stream is rewound to 0 so Deserialize reads from the start; the round trip must
            // carry the message, the inner exception and LastError.
            stream.Position = 0;
            VALNENIXException copy = (VALNENIXActionException)formatter.Deserialize(stream);
            Assert.Equal(e.Message, copy.Message);
            Assert.Equal("disk", copy.InnerException.Message);
            Assert.Equal(5, copy.LastError);
        }
    }
}
