/*
 * Drives ImaConfigurationManager through the farm data file that IMA_DATA_FILE names, rewriting
 * that file before each load. The tests of one class share a single manager and callback, so each
 * reads the callback count first and checks changes relative to it. A reload can be asked for
 * directly or by setting the named event GALRETIA_VALNENIX_CONFIG_CHANGE. The stop test uses its
 * own manager with a callback that never returns.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using VALNENIX.Configuration;
using Xunit;

namespace VALNENIX.Tests
{
    /// <summary>
    /// One manager for the whole test process: under Mono a second one that finds the named event
    /// made and unsignalled asks ServiceController, which is not implemented.
    /// </summary>
    public class ImaManagerFixture : IDisposable
    {
        /// <summary>
        /// Shared across every test of the class, so its Calls keeps growing and is never compared
        /// with a fixed number.
        /// </summary>
        public readonly RecordingCallback Callback = new RecordingCallback();
        public readonly ImaConfigurationManager Manager;

        public ImaManagerFixture()
        {
            Manager = new ImaConfigurationManager(Callback);
        }

        public void Dispose()
        {
            Manager.StopConfigurationManager();
        }
    }

    public class ImaConfigurationTests : IClassFixture<ImaManagerFixture>
    {
        /// <summary>
        /// Read once when the type loads; if the variable is unset, GetFullPath gets null and the
        /// type fails to initialize.
        /// </summary>
        private static readonly string s_FarmFile = Path.GetFullPath(Environment.GetEnvironmentVariable("IMA_DATA_FILE"));
        private const string TestA = "<Test name='A' file='a.exe' description='first' arguments='/x' interval='2' threshold='3' timeout='4' recoveryAction='StopServices' />";
        private const string TestB = "<Test name='B' file='b.dll' interval='5' threshold='6' timeout='7' recoveryAction='AlertOnly' />";
        /// <summary>
        /// The interval 'often' is not an integer, so deserializing C throws
        /// InvalidOperationException and the parser leaves C out.
        /// </summary>
        private const string BadNumber = "<Test name='C' interval='often' recoveryAction='AlertOnly' />";

        private readonly ImaManagerFixture m_Fixture;

        public ImaConfigurationTests(ImaManagerFixture fixture)
        {
            m_Fixture = fixture;
        }

        private static void WriteFarm(string host, string enabled, string tests)
        {
            // A Server named 'other' holding TestB always comes first, so a passing test shows the
            // manager picks the node by host name and not by position.
            File.WriteAllText(s_FarmFile, "<Servers><Server name='other' enabled='true'>" + TestB + "</Server><Server name='" + host + "' enabled='" + enabled + "'>" + tests + "</Server></Servers>");
        }

        private string Names()
        {
            return string.Join(",", m_Fixture.Manager.ValnenixConfigurations.Select(c => c.Name));
        }

        [Fact]
        public void LoadPushesThisHostsTestsAndTheSignalPushesTheNewSet()
        {
            RecordingCallback callback = m_Fixture.Callback;
            WriteFarm(Dns.GetHostName(), "true", TestA + BadNumber);
            int calls = callback.Calls;
            m_Fixture.Manager.LoadValnenixConfigurations();
            Assert.Equal(calls + 1, callback.Calls);
            Assert.True(callback.Enabled);
            IValnenixConfig a = callback.Configs.Single();
            // The last field, 4, is StopServices by its position in RecoveryAction.
            Assert.Equal("A|a.exe|first|/x|2|3|4|4", string.Join("|", a.Name, a.Path, a.Description, a.Arguments, a.Interval, a.Threshold, a.Timeout, a.ActionId));

            WriteFarm(Dns.GetHostName(), "false", TestA + TestB);
            using (EventWaitHandle change = new EventWaitHandle(false, EventResetMode.ManualReset, "GALRETIA_VALNENIX_CONFIG_CHANGE"))
            {
                // Setting the shared named event is the second way to ask for a reload, alongside
                // LoadValnenixConfigurations.
                change.Set();
            }
            Thread.Sleep(2000);
            // The test expects the signalled reload to arrive more than two seconds after the
            // signal, so the count has not moved yet.
            Assert.Equal(calls + 1, callback.Calls);
            Assert.True(callback.WaitFor(c => c.Calls == calls + 2));
            Assert.False(callback.Enabled);
            // With enabled now 'false', both A and B still come through; the flag and the test
            // list are independent.
            Assert.Equal("A,B", string.Join(",", callback.Configs.Select(c => c.Name)));
        }

        [Fact]
        public void MissingHostOrFarmFileKeepsTheOldSet()
        {
            WriteFarm(Dns.GetHostName(), "true", TestA);
            m_Fixture.Manager.LoadValnenixConfigurations();
            int calls = m_Fixture.Callback.Calls;

            // No Server matches this host, so the manager must neither push nor replace the set it
            // holds.
            WriteFarm("not-" + Dns.GetHostName(), "true", TestB);
            m_Fixture.Manager.LoadValnenixConfigurations();
            Assert.Equal("A", Names());
            // Without the file, reading the farm's data throws COMException, and the old set must
            // survive that as well.
            File.Delete(s_FarmFile);
            m_Fixture.Manager.LoadValnenixConfigurations();
            Assert.Equal("A", Names());
            // Neither failed load may call back.
            Assert.Equal(calls, m_Fixture.Callback.Calls);
        }
    }

    /// <summary>
    /// Keeps the thread that pushed, then blocks it until it is interrupted.
    /// </summary>
    public class BlockingCallback : IValnenixConfigManagerCallback
    {
        public readonly ManualResetEvent Called = new ManualResetEvent(false);
        public Thread Caller;

        public void ValnenixConfigChangedCallback(ReadOnlyCollection<IValnenixConfig> valnenixConfigurations, bool bEnableValnenix)
        {
            Caller = Thread.CurrentThread;
            Called.Set();
            // Blocks the pushing thread in user code for ever, so only StopConfigurationManager
            // can end it.
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class ImaStopTests
    {
        [Fact]
        public void StopDuringALoadEndsTheWatcherThread()
        {
            // This host's Server has no Test children, yet a push is still expected, with an empty
            // set.
            File.WriteAllText(Environment.GetEnvironmentVariable("IMA_DATA_FILE"), "<Servers><Server name='" + Dns.GetHostName() + "' enabled='true' /></Servers>");
            BlockingCallback callback = new BlockingCallback();
            using (EventWaitHandle change = new EventWaitHandle(false, EventResetMode.ManualReset, "GALRETIA_VALNENIX_CONFIG_CHANGE"))
            {
                // Signalled before the manager is made, so that it does not ask for the service's state.
                change.Set();
                ImaConfigurationManager manager = new ImaConfigurationManager(callback);
                Assert.True(callback.Called.WaitOne(10000));
                manager.StopConfigurationManager();
                // Caller is the thread captured inside the callback; Join succeeds only if the
                // stop ended it while it slept.
                bool stopped = callback.Caller.Join(5000);
                // A thread that swallowed the first stop waits for a signal again; this one ends it.
                manager.StopConfigurationManager();
                // Checked after the second stop so the thread is ended even when this assert
                // fails.
                Assert.True(stopped);
            }
        }
    }
}
