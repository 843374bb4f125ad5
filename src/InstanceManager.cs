/*
 * Uses named system mutexes to detect other instances. The constructor claims a mutex named from
 * its own id, and IsInstanceRunning probes another id's mutex without waiting.
 */
using System;
using System.Threading;
using ZalriLio.SQLQueryKeeper.Interfaces;

namespace ZalriLio.SQLQueryKeeper
{
    public class InstanceManager : IDisposable, IInstanceManager
    {
        private const string InstanceMutexPrefix = "ZalriLio.SQLQueryKeeper.InstanceManager.Mutex-";
        private readonly Mutex _mutex;

        public InstanceManager(string instanceId)
        {
            // If another holder already owns this name, the thread does not get ownership.
            // ReleaseMutex in Dispose then throws, and the empty catch absorbs that.
            _mutex = new Mutex(true, InstanceMutexPrefix + instanceId);
        }

        public void Dispose()
        {
            try
            {
                _mutex.ReleaseMutex();
            }
            catch { }
            _mutex.Dispose();
        }

        public bool IsInstanceRunning(string otherInstanceId)
        {
            var otherMutex = new Mutex(false, InstanceMutexPrefix + otherInstanceId);
            try
            {
                // A zero timeout succeeds only when no one holds the mutex, and it is released at
                // once so the probe leaves it free. An AbandonedMutexException still grants
                // ownership, so it is released too and counted as not running.
                if (otherMutex.WaitOne(0, false))
                {
                    otherMutex.ReleaseMutex();
                    return false;
                }
                return true;
            }
            catch (AbandonedMutexException)
            {
                otherMutex.ReleaseMutex();
                return false;
            }
            finally
            {
                otherMutex.Dispose();
            }
        }
    }
}
