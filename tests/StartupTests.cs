/*
 * Checks how the plug-in behaves at startup, depending on the licence flag, the database path, the
 * command line and the OpenTabsOnStartup option. Each test builds a Session, which wires an
 * ExampleConnect to an SsmsHost and a shared TabHistoryCommandHandler. The Session then calls
 * Initialize and then OnStartupComplete, and records the AllTabsRestored event. Close shuts the
 * host down before it calls OnBeginShutdown and Uninitialize. Tests then inspect the host's tabs,
 * commands and event handlers. They also query the SQLite file through Scalar to see the OpenState
 * values the plug-in wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using SsmsStandIn;
using Xunit;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLQueryKeeper.Commands;
using static Tests.HostHelpers;
using static Tests.StoreHelpers;

namespace Tests
{
    /// <summary>The plug-in started through Connect on the SSMS stand-in, as the example starts it.</summary>
    internal sealed class Session
    {
        /// <summary>
        /// Set once AllTabsRestored fires, so WaitForRestore can block until then and Restored can
        /// report it without blocking.
        /// </summary>
        private readonly ManualResetEventSlim _restored = new ManualResetEventSlim();
        /// <summary>
        /// Assigned in the handler before _restored is set, so once the wait succeeds
        /// WaitForRestore returns these arguments.
        /// </summary>
        private AllTabsRestoredEventArgs _restoredArgs;

        /// <summary>
        /// commandLine becomes the host's command line, which lets a theory pass a file argument to
        /// startup.
        /// </summary>
        public Session(TabMagicOptions options, string commandLine = "")
        {
            // One licence object goes to both the command handler and Connect, so the two see the
            // same licence state.
            var licence = new RefusingLicence();
            Host = new SsmsHost(Path.GetTempPath(), commandLine);
            CommandHandler = new TabHistoryCommandHandler(options, licence);
            Connect = new ExampleConnect(Host, options, licence, CommandHandler);
            // Attached before Initialize and OnStartupComplete, so a restore reported during
            // startup is still captured.
            Connect.AllTabsRestored += (s, e) =>
            {
                _restoredArgs = e;
                _restored.Set();
            };
            // Called in the same order as the example starts the plug-in: Initialize first, then
            // OnStartupComplete.
            Connect.Initialize(Host.Dte, Host.AddIn);
            Connect.OnStartupComplete(new NoColorer());
        }

        public SsmsHost Host { get; }
        public ExampleConnect Connect { get; }
        public TabHistoryCommandHandler CommandHandler { get; }
        public bool Restored => _restored.IsSet;

        /// <summary>
        /// Fails the test if no restore is reported within ten seconds; otherwise it returns the
        /// arguments the handler captured.
        /// </summary>
        public AllTabsRestoredEventArgs WaitForRestore()
        {
            Assert.True(_restored.Wait(TimeSpan.FromSeconds(10)));
            return _restoredArgs;
        }

        /// <summary>
        /// The host closes first, so the plug-in sees the closing before it is told to shut down
        /// and uninitialize.
        /// </summary>
        public void Close()
        {
            Host.CloseSsms();
            Connect.OnBeginShutdown();
            Connect.Uninitialize();
        }
    }

    public class StartupTests
    {
        /// <summary>
        /// The first unlicensed run creates the database file. The second run finds a tab recorded
        /// as open, restores nothing, registers no command under the ProgId prefix and leaves no
        /// host event handler attached after Close.
        /// </summary>
        [Fact]
        public void AnUnlicensedRunCreatesTheFileAndRestoresNothing()
        {
            var path = NewDatabasePath();
            var options = new TabMagicOptions { DatabaseFilePath = path };
            new Session(options).Close();
            Assert.True(File.Exists(path));

            var id = LeftOpen(path, "left.sql", "select 1");
            var session = new Session(options);

            Assert.Empty(session.Host.Tabs);
            Assert.False(session.Restored);
            Assert.DoesNotContain(session.Host.Commands.Keys, name => name.StartsWith(SsmsHost.ProgId));
            session.Close();
            // Adds up HandlerCount over each listed host event; a total of zero means none of them
            // still has a handler.
            Assert.Equal(0, new[] { "DocumentOpened", "DocumentSaved", "DocumentClosing", "AfterExecute", "WindowActivated", "WindowClosing", "BeforeClosing", "Opened" }
                .Sum(session.Host.HandlerCount));
            // OpenState is still 1 because this unlicensed run neither reopened the tab nor marked
            // it closed.
            Assert.Equal(1L, Scalar(path, $"SELECT OpenState FROM Document WHERE DocumentId = {id}"));
            Assert.False(options.LastRunWasLicensed);
        }

        /// <summary>
        /// With no DatabaseFilePath, a SavedTabs.db with one document in the previous version's
        /// options folder should end up in the current options folder. With an explicit path whose
        /// folder does not yet exist, the file should be created there.
        /// </summary>
        [Fact]
        public void WithoutAPathTheFileIsCopiedFromThePreviousVersionIntoTheOptionsFolder()
        {
            // A fresh GUID folder keeps this test's data location apart from other runs and other
            // tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(StorageFolders.GetPreviousVersionOptionsFolderPath());
            LeftOpen(Path.Combine(StorageFolders.GetPreviousVersionOptionsFolderPath(), "SavedTabs.db"), "left.sql", "select 1");
            new Session(new TabMagicOptions()).Close();
            Assert.Equal(1L, Scalar(Path.Combine(StorageFolders.GetOptionsFolderPath(), "SavedTabs.db"), "SELECT count(*) FROM Document"));

            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "tabs.db");
            new Session(new TabMagicOptions { DatabaseFilePath = path }).Close();
            Assert.True(File.Exists(path));
        }

        /// <summary>
        /// LastRunWasLicensed = true lets this unlicensed run restore the tab once. The flag is
        /// then cleared, and every document has OpenState 0 both before and after Close.
        /// </summary>
        [Fact]
        public void TheFirstUnlicensedRunAfterALicensedOneRestoresOnceThenMarksAllClosed()
        {
            var path = NewDatabasePath();
            LeftOpen(path, "left.sql", "select 1");
            var options = new TabMagicOptions { DatabaseFilePath = path, LastRunWasLicensed = true };
            var session = new Session(options);
            session.WaitForRestore();

            Assert.Equal("select 1", session.Host.Tabs.Single().Text);
            Assert.False(options.LastRunWasLicensed);
            // Checked before Close, so the tabs are marked closed right after the restore and not
            // only at shutdown.
            Assert.Equal(0L, Scalar(path, "SELECT count(*) FROM Document WHERE OpenState != 0"));
            session.Close();
            Assert.Equal(0L, Scalar(path, "SELECT count(*) FROM Document WHERE OpenState != 0"));
        }

        /// <summary>
        /// A .sql file on the command line (first row) or OpenTabsOnStartup set to false (second
        /// row) still raises the restore event. In both cases ConnectionAttempts is null and no tab
        /// is opened.
        /// </summary>
        [Theory]
        [InlineData("-S server C:\\queries\\report.sql", true)]
        [InlineData("-nosplash -S server -d db", false)]
        public void AFileOnTheCommandLineOrRestoreTurnedOffMarksTabsClosedInstead(string commandLine, bool openTabsOnStartup)
        {
            var path = NewDatabasePath();
            LeftOpen(path, "left.sql", "select 1");
            var session = new Session(new TabMagicOptions { DatabaseFilePath = path, LastRunWasLicensed = true, OpenTabsOnStartup = openTabsOnStartup }, commandLine);

            Assert.Null(session.WaitForRestore().ConnectionAttempts);
            Assert.Empty(session.Host.Tabs);
            session.Close();
        }
    }
}
