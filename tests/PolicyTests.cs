/*
 * Drives AdConfigurationManager and ImaAccessors through the policy file that GROUP_POLICY_FILE
 * names. Each test rewrites or deletes that file before acting. The tests cover the defaults when
 * no file exists, the HMR XML mapped onto configurations, a malformed value giving an empty set,
 * pushes on change until stop, conversion of stored text to each setting's type, and the one-time
 * Initialize.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Citrix.Policies;
using VALNENIX.Configuration;
using Xunit;

namespace VALNENIX.Tests
{
    public class PolicyTests
    {
        private static readonly string s_PolicyFile = Path.GetFullPath(Environment.GetEnvironmentVariable("GROUP_POLICY_FILE"));

        private static void WritePolicy(params string[] lines)
        {
            // With no lines there is no store, so every setting falls back to its
            // PolicySettingAttribute Default.
            if (lines.Length == 0)
            {
                File.Delete(s_PolicyFile);
            }
            else
            {
                File.WriteAllLines(s_PolicyFile, lines);
            }
            // Lets the policy stand-in see the write before a manager subscribes.
            Thread.Sleep(500);
        }

        private static string Hmr(string tests)
        {
            // The store splits each line at its first '=', so the name is
            // HealthMonitoringAndReporting and the '=' signs inside the XML attributes stay in the
            // value.
            return "HealthMonitoringAndReporting=<HMRTests><Tests>" + tests + "</Tests></HMRTests>";
        }

        private const string TestA = "<Test name='A' file='a.exe' description='first' arguments='/x' interval='2' threshold='3' timeout='4' recoveryAction='RestartServices' />";
        private const string TestB = "<Test name='B' file='b.dll' description='second' interval='5' threshold='6' timeout='7' recoveryAction='AlertOnly' />";

        private static RecordingCallback LoadOnce()
        {
            RecordingCallback callback = new RecordingCallback();
            // Built and stopped at once; the assertion shows a push already happened before the
            // stop returned.
            new AdConfigurationManager(callback).StopConfigurationManager();
            Assert.NotEqual(0, callback.Calls);
            return callback;
        }

        [Fact]
        public void AdManagerPushesThePolicyTestsAndFlag()
        {
            WritePolicy();
            RecordingCallback callback = LoadOnce();
            Assert.True(callback.Enabled);
            Assert.Equal(new[] { "Citrix IMA Service test", "Logon Monitor Test", "Ticketing test", "Terminal Services test" }, callback.Configs.Select(c => c.Name));
            // In the expected default set, 2 marks RemoveServerFromLoadBalancing and 0 marks
            // AlertOnly.
            Assert.Equal(new[] { 0, 0, 2, 0 }, callback.Configs.Select(c => c.ActionId));

            WritePolicy("ValnenixEnabled=0", Hmr(TestA + TestB));
            callback = LoadOnce();
            Assert.False(callback.Enabled);
            // RestartServices gives 3 and AlertOnly gives 0; B has no arguments attribute, so its
            // field is empty in the joined text.
            Assert.Equal("A|a.exe|first|/x|2|3|4|3;B|b.dll|second||5|6|7|0", string.Join(";", callback.Configs.Select(c =>
                string.Join("|", c.Name, c.Path, c.Description, c.Arguments, c.Interval, c.Threshold, c.Timeout, c.ActionId))));
        }

        [Fact]
        public void AdManagerPushesNoTestsForMalformedPolicy()
        {
            // Dropping the closing Tests tag makes the XML unparsable, and the expected result is
            // an empty set rather than the default tests.
            WritePolicy(Hmr(TestA).Replace("</Tests>", ""));
            Assert.Empty(LoadOnce().Configs);
        }

        [Fact]
        public void AdManagerPushesAgainOnPolicyChangeUntilStopped()
        {
            WritePolicy(Hmr(TestA));
            RecordingCallback callback = new RecordingCallback();
            AdConfigurationManager manager = new AdConfigurationManager(callback);
            WritePolicy(Hmr(TestA + TestB));
            // WaitFor polls until a push carries both tests, because the file event arrives on
            // another thread.
            Assert.True(callback.WaitFor(c => c.Configs.Count == 2));

            manager.StopConfigurationManager();
            int calls = callback.Calls;
            WritePolicy(Hmr(TestB));
            Thread.Sleep(2000);
            // After the stop, a changed policy must bring no further push within two seconds.
            Assert.Equal(calls, callback.Calls);
        }

        [Fact]
        public void AccessorsGiveDefaultsUnlessThePolicyHoldsAValue()
        {
            WritePolicy();
            ImaAccessors settings = new ImaAccessors(1);
            Assert.Equal(int.MaxValue, settings.UserSessionLimit);
            Assert.Equal(AccessControlEnum.Any, settings.ConnectionAccessControl);
            Assert.True(settings.ValnenixEnabled);
            Assert.False(settings.AdminCheck);
            // Splitting an empty string on ';' gives one empty element, not an empty array.
            Assert.Equal(new[] { "" }, settings.OfflineUsers);
            Assert.Equal(RebootWarningInterval.Every15Minutes, settings.RebootWarnIntervalEnumeration);

            // The names stored here can differ from the property names, for example
            // RestartSchedule_Date feeds RestartScheduleStartDate. Enum.Parse accepts "3" by
            // number, while Every1Minute is parsed by name.
            WritePolicy("UserSessionLimit=7", "AccessControl=3", "AdminCheck=2", "RestartSchedule_Date=12", "OfflineUsers=a;b", "RebootWarnIntervalEnumeration=Every1Minute");
            Assert.Equal(7, settings.UserSessionLimit);
            Assert.Equal(AccessControlEnum.CagOnly, settings.ConnectionAccessControl);
            Assert.True(settings.AdminCheck);
            Assert.Equal(12, settings.RestartScheduleStartDate);
            Assert.Equal(new[] { "a", "b" }, settings.OfflineUsers);
            Assert.Equal(RebootWarningInterval.Every1Minute, settings.RebootWarnIntervalEnumeration);
        }

        [Fact]
        public void SecondInitializeThrows()
        {
            // Initialize may already have run in this process, so the first call is allowed to
            // throw; only the second call must throw.
            try
            {
                ImaAccessors.Initialize();
            }
            catch (InvalidOperationException)
            {
            }
            Assert.Throws<InvalidOperationException>(() => ImaAccessors.Initialize());
        }
    }
}
