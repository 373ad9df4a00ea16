/*
 * Records each configuration push so tests can wait for it. ValnenixConfigChangedCallback may run
 * on another thread and writes the list, flag and counter under a lock on the instance. WaitFor
 * takes the same lock before testing its condition, so a condition never sees a half-updated
 * record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using VALNENIX.Configuration;

namespace VALNENIX.Tests
{
    /// <summary>
    /// Keeps a copy of the last set a configuration manager pushed, and counts the pushes.
    /// </summary>
    public class RecordingCallback : IValnenixConfigManagerCallback
    {
        public int Calls;
        public List<IValnenixConfig> Configs;
        public bool Enabled;

        public void ValnenixConfigChangedCallback(ReadOnlyCollection<IValnenixConfig> valnenixConfigurations, bool bEnableValnenix)
        {
            lock (this)
            {
                // The incoming collection is copied, so Configs keeps this push's entries even if
                // the sender later reuses or changes its collection.
                Configs = new List<IValnenixConfig>(valnenixConfigurations);
                Enabled = bEnableValnenix;
                Calls++;
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 seconds and returns false on timeout; the condition runs
        /// while the lock is held, so it must not wait on another push.
        /// </summary>
        public bool WaitFor(Func<RecordingCallback, bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                lock (this)
                {
                    if (condition(this))
                    {
                        return true;
                    }
                }
                Thread.Sleep(50);
            }
            return false;
        }
    }
}
