using System;
using System.IO;
using System.Threading;
using EnvDTE80;
using SsmsStandIn;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLQueryKeeper;
using Xunit;
using static Tests.StoreHelpers;

namespace Tests
{
    /// <summary>The plug-in's tab parts on the SSMS stand-in, joined as Initialization joins them, past the licence check.</summary>
    internal sealed class Rig : IDisposable
    {
        private readonly InstanceManager _instance;
        private readonly SolutionEventWatcher _solutionEventWatcher;
        /// <summary>
        /// Set by the AllTabsRestored handler after it stores _restoredArgs, so a waiter that wakes
        /// reads the arguments of that restore.
        /// </summary>
        private readonly ManualResetEventSlim _restored = new ManualResetEventSlim();
        private AllTabsRestoredEventArgs _restoredArgs;

        public Rig(string path = null, Action<TabMagicOptions> configure = null)
        {
            // Options is initialized before this body runs, so configure can change values such as
            // MaximumQuerySize before they are passed to VsTextViewUtils below.
            configure?.Invoke(Options);
            Path = path ?? NewDatabasePath();
            // One id serves both the InstanceManager and the DocumentStore, so the store's rows
            // belong to this Rig's own instance.
            var instanceId = Guid.NewGuid().ToString("D");
            _instance = new InstanceManager(instanceId);
            Store = new DocumentStore(_instance, Path, instanceId);
            var serviceSource = new ServiceSource(new ServiceProvider((DTE2)Host.Dte));
            Utils = new UIConnectionInfoUtils(new ConnectionInfoReaderWriter(), new DoNothingPasswordPopulator());
            var helper = new TabConnectionHelper(Store, new DatabaseConnectionCreator(Host), Utils, new WindowConnector(Host));
            Watcher = new TabWatcher(serviceSource, Store, Options, new VsTextViewUtils(new ShellWrapper(Host), Options.MaximumQuerySize),
                new ConnectionInfoRetriever(Host), Host.Dte, false, Utils, helper);
            Creator = new TabCreator(Store, new DocumentOpener(Host, Watcher), Watcher, Options);
            _solutionEventWatcher = new SolutionEventWatcher(serviceSource);
            _solutionEventWatcher.BeforeCloseSolution += Watcher.SolutionClosing;
            Watcher.AllTabsRestored += (s, e) =>
            {
                _restoredArgs = e;
                _restored.Set();
            };
        }

        public SsmsHost Host { get; } = new SsmsHost(System.IO.Path.GetTempPath());
        public TabMagicOptions Options { get; } = new TabMagicOptions();
        public string Path { get; }
        public DocumentStore Store { get; }
        public UIConnectionInfoUtils Utils { get; }
        public TabWatcher Watcher { get; }
        public TabCreator Creator { get; }

        public AllTabsRestoredEventArgs WaitForRestore()
        {
            // Fails the test if no restore is reported within 10 seconds. The Reset makes a later
            // call wait for the next restore instead of returning the same one at once.
            Assert.True(_restored.Wait(TimeSpan.FromSeconds(10)));
            _restored.Reset();
            return _restoredArgs;
        }

        /// <summary>
        /// The column may belong to either table, since the query joins each Document row to its
        /// DocumentVersion row.
        /// </summary>
        public object Stored(long documentId, string column) =>
            Scalar(Path, $"SELECT {column} FROM Document d JOIN DocumentVersion v ON v.DocumentId = d.DocumentId WHERE d.DocumentId = {documentId}");

        /// <summary>
        /// Parts are disposed in the reverse order of their construction: the event source before
        /// the watcher it feeds, and the store before the instance it was made for.
        /// </summary>
        public void Dispose()
        {
            _solutionEventWatcher.Dispose();
            Watcher.Dispose();
            Store.Dispose();
            _instance.Dispose();
        }
    }

    internal static class HostHelpers
    {
        /// <summary>
        /// Each call gives a new random ServerType, so tests compare ServerType with the source
        /// connections rather than with a fixed value; DisplayName is the server name.
        /// </summary>
        public static ZalrilioUIConnectionInfo Connection(string server, int authenticationType = 0, string userName = null) =>
            new ZalrilioUIConnectionInfo { ServerType = Guid.NewGuid(), ServerName = server, DisplayName = server, AuthenticationType = authenticationType, UserName = userName };

        /// <summary>
        /// The group takes the first connection's display name, so at least one connection is
        /// needed. Each connection passed in gains a DATABASE=master option, which changes the
        /// caller's objects.
        /// </summary>
        public static ZalrilioUIConnectionGroupInfo Group(params ZalrilioUIConnectionInfo[] connections)
        {
            var group = new ZalrilioUIConnectionGroupInfo { Name = connections[0].DisplayName };
            foreach (var connection in connections)
            {
                connection.AddAdvancedOption("DATABASE", "master");
                group.Add(connection);
            }
            return group;
        }

        /// <summary>A tab that an SSMS instance, since ended, left open in the store at <paramref name="path"/>.</summary>
        public static long LeftOpen(string path, string name, string text, string connectionString = null)
        {
            // A fresh id whose instance is disposed before returning, so the tab belongs to an
            // ended instance and GetDocumentsToOpen offers it.
            var instanceId = Guid.NewGuid().ToString("D");
            var instance = new InstanceManager(instanceId);
            var store = new DocumentStore(instance, path, instanceId);
            var id = store.CreateDocument(name, System.IO.Path.Combine(System.IO.Path.GetTempPath(), "~" + name), false, text);
            // Saves a DocumentClosed version with the given connection string; the id returned is
            // the document's.
            store.SaveDocumentVersion(id, SaveReason.DocumentClosed, text, connectionString);
            store.Dispose();
            instance.Dispose();
            return id;
        }
    }
}
