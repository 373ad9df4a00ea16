/*
 * Checks that an action module runs only the action ids its assembly declares and reports that
 * assembly's version, and that ValnenixTestLoader finds the health-test type of a library file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALNENIX.Action;
using VALNENIX.Test;
using Xunit;

[assembly: SupportedActions(1, 3)]

namespace VALNENIX.Tests
{
    /// <summary>
    /// The assembly attribute SupportedActions(1, 3) is what SupportedActions reports, and Execute
    /// records each id so the test sees which calls got through.
    /// </summary>
    public class SampleAction : BaseAction
    {
        public readonly List<int> Executed = new List<int>();

        protected override void Execute(int actionID)
        {
            Executed.Add(actionID);
        }
    }

    public abstract class HealthTestBase : IHCATest
    {
        public void Run() { }
        public int Run(uint timeout) { return 0; }
        public void Reset() { }
        public bool IsRunning() { return false; }
        public bool IsMonitor { get { return false; } }
        public IHCATestCallback Callback { get; set; }
        public string Config { get; set; }
        public ReadOnlyCollection<Type> GetInterfaces() { return null; }
        public void SetInterface(Type objType, object obj) { }
    }

    /// <summary>
    /// The loader is expected to return this concrete subclass, not the abstract base.
    /// </summary>
    public class SampleHealthTest : HealthTestBase
    {
    }

    public class ActionAndTestLoaderTests
    {
        [Fact]
        public void ActionModuleRunsOnlyTheActionsItsAssemblyDeclares()
        {
            SampleAction action = new SampleAction();

            Assert.Equal(new[] { 1, 3 }, action.SupportedActions);
            Assert.True(action.SupportsAction(3));
            Assert.False(action.SupportsAction(2));
            // Id 2 is not declared, so Execute is not reached and Executed ends as just [1].
            action.ExecuteAction(2);
            action.ExecuteAction(1);
            Assert.Equal(new[] { 1 }, action.Executed);
            Assert.Equal(typeof(SampleAction).Assembly.GetName().Version.ToString(), action.Version);
        }

        [Fact]
        public void LoaderCreatesTheHealthTestOfALibraryFile()
        {
            ValnenixTestLoader loader = new ValnenixTestLoader();

            Assert.IsType<SampleHealthTest>(loader.GetTest(typeof(SampleHealthTest).Assembly.Location));
            // The library of BaseAction holds no such test type, and the loader is expected to
            // answer null rather than throw.
            Assert.Null(loader.GetTest(typeof(BaseAction).Assembly.Location));
        }
    }
}
