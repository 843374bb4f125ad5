/*
 * Helpers for store tests: fresh temporary database paths, DocumentStore instances tied to an
 * InstanceManager, and direct SQLite reads of single values. The static constructor switches
 * ErrorReporting to test mode before any helper runs. RunningInstance keeps an InstanceManager
 * alive on a thread of its own until it is disposed, so tests can model an instance that has not
 * ended.
 */
using System;
using System.IO;
using System.Threading;
using ZalriLio.SQLiteWrapper;
using ZalriLio.SQLQueryKeeper;

namespace Tests
{
    internal static class StoreHelpers
    {
        /// <summary>
        /// Runs once before any member of the class is first used, so every helper call happens in
        /// test mode.
        /// </summary>
        static StoreHelpers()
        {
            ErrorReporting.SetTestMode();
        }

        public static string NewDatabasePath() => Path.Combine(Path.GetTempPath(), "tabs-" + Guid.NewGuid().ToString("N") + ".db");

        public static DocumentStore NewStore(string path = null, string instanceId = null)
        {
            // The same id goes to both the InstanceManager and the DocumentStore, so the store
            // acts for that instance.
            instanceId = instanceId ?? Guid.NewGuid().ToString("D");
            return new DocumentStore(new InstanceManager(instanceId), path ?? NewDatabasePath(), instanceId);
        }

        public static SQLiteConnectionWrapper Open(string path)
        {
            var connection = new SQLiteConnectionWrapper($"Data Source={path};Version=3;");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Opens and disposes a new connection per call, so each read sees the file's current
        /// contents. SQLite integers come back as long, which is why tests compare against 1L.
        /// </summary>
        public static object Scalar(string path, string sql)
        {
            using (var connection = Open(path))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }

    /// <summary>An SSMS instance that is still running: its instance mutex is held by a thread of its own.</summary>
    internal sealed class RunningInstance : IDisposable
    {
        private readonly ManualResetEventSlim _stop = new ManualResetEventSlim();
        private readonly Thread _thread;

        public string Id { get; } = Guid.NewGuid().ToString("D");

        /// <summary>
        /// The manager is created and disposed on the same thread because a mutex must be released
        /// by the thread that owns it. Waiting on started means the instance is held before the
        /// constructor returns.
        /// </summary>
        public RunningInstance()
        {
            var started = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                var manager = new InstanceManager(Id);
                started.Set();
                _stop.Wait();
                manager.Dispose();
            });
            _thread.Start();
            started.Wait();
        }

        /// <summary>
        /// Lets the thread dispose its manager, then joins, so the instance is released before
        /// Dispose returns.
        /// </summary>
        public void Dispose()
        {
            _stop.Set();
            _thread.Join();
        }
    }
}
