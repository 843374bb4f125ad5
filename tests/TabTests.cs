/*
 * Drives the host through tab actions and checks what the store records for each document. Each
 * test builds a Rig and then works in one of two ways. It either acts through the Rig's Host
 * (open, type, run, save as, switch, close), or it seeds documents with LeftOpen and has the
 * Creator reload them. Stored column values are read back through rig.Stored. The tests cover the
 * SaveReason and OpenState each action sets, what closing the host does, limits on restored tabs,
 * connections and query size, renaming saved files, and reconnecting restored tabs.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZalriLio.SQLQueryKeeper;
using static Tests.HostHelpers;

namespace Tests
{
    public class TabTests
    {
        [Fact]
        public void ATabIsStoredAsItIsEditedRunSavedAndClosed()
        {
            // One document row follows the tab through its life. SaveReason moves from InitialOpen
            // to TabLostFocus, QueryExecuted, DocumentSaved and DocumentClosed, and Contents holds
            // the latest text at each step.
            using (var rig = new Rig())
            {
                var host = rig.Host;
                var tab = host.OpenQueryTab("select 1", Group(Connection("srv1")));
                var id = rig.Store.FindDocuments().Single().DocumentId;
                // A new tab starts with the host's default name, OpenState 1 and IsUserChosenPath
                // false.
                Assert.Equal(("SQLQuery1.sql", false, 1L, "InitialOpen", "select 1"), (rig.Stored(id, "Name"), rig.Stored(id, "IsUserChosenPath"), rig.Stored(id, "OpenState"), rig.Stored(id, "SaveReason"), rig.Stored(id, "Contents")));

                host.Type("select 2");
                // Opening a second tab takes focus away from the first, and that loss of focus is
                // what stores select 2.
                host.OpenQueryTab();
                Assert.Equal(("TabLostFocus", "select 2"), (rig.Stored(id, "SaveReason"), rig.Stored(id, "Contents")));
                // ConnectionInfo is stored as XML that includes the server name.
                Assert.Contains("<ServerName>srv1</ServerName>", (string)rig.Stored(id, "ConnectionInfo"));

                host.SwitchTo(tab);
                host.Type("select 3");
                host.RunQuery();
                Assert.Equal(("QueryExecuted", "select 3"), (rig.Stored(id, "SaveReason"), rig.Stored(id, "Contents")));

                var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sql");
                host.Type("select 4");
                host.SaveAs(file);
                // Save As replaces the default name and path with the chosen file and sets
                // IsUserChosenPath.
                Assert.Equal(("DocumentSaved", "select 4", Path.GetFileName(file), file, true), (rig.Stored(id, "SaveReason"), rig.Stored(id, "Contents"), rig.Stored(id, "Name"), rig.Stored(id, "Path"), rig.Stored(id, "IsUserChosenPath")));

                host.Type("select 5");
                host.Close(tab);
                // Closing the tab stores its last text and sets OpenState 0.
                Assert.Equal(("DocumentClosed", "select 5", 0L), (rig.Stored(id, "SaveReason"), rig.Stored(id, "Contents"), rig.Stored(id, "OpenState")));
            }
        }

        [Fact]
        public void ClosingSsmsMarksTabsToReopenAndTheirUnsavedEditorsSaved()
        {
            // MaximumQuerySize is 20, so select 22 (9 characters) fits, but the 30-character query
            // in the third tab goes over the limit.
            using (var rig = new Rig(configure: options => options.MaximumQuerySize = 20))
            {
                var unsaved = rig.Host.OpenQueryTab("select 1");
                rig.Host.OpenQueryTab("select 2");
                rig.Host.SaveAs(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sql"));
                var saved = rig.Host.ActiveTab;
                rig.Host.Type("select 22");
                var large = rig.Host.OpenQueryTab("select 'far too large a query'");
                rig.Host.RunQuery();
                var ids = rig.Store.FindDocuments().ToDictionary(d => d.Name, d => d.DocumentId);

                rig.Host.CloseSsms();

                // After CloseSsms the untitled tab reads as saved, while the saved-file tab with
                // unsaved edits does not.
                Assert.Equal((true, false), (unsaved.Saved, saved.Saved));
                // The oversized query is stored as LargeDocumentContents instead of its text.
                Assert.Equal(DocumentSnapshot.LargeDocumentContents, rig.Stored(ids[large.Caption], "Contents"));
                // The two tabs under the size limit get OpenState 2 when the host closes, while
                // the oversized one gets 0.
                Assert.Equal((2L, 2L, 0L), (rig.Stored(ids[unsaved.Caption], "OpenState"), rig.Stored(ids[saved.Caption], "OpenState"), rig.Stored(ids[large.Caption], "OpenState")));
            }
        }

        [Fact]
        public void TabsLeftOpenByAnEndedInstanceReopenWithTheirText()
        {
            // MaximumNumberOfTabsToRestore is 2, so of the three documents seeded as open only
            // second and third reopen, and first is set to OpenState 0.
            using (var rig = new Rig(configure: options => options.MaximumNumberOfTabsToRestore = 2))
            {
                var ended = LeftOpen(rig.Path, "ended.sql", "select 0");
                // MarkTabsToReopenAsClosed sets the ended document to OpenState 0 and opens
                // nothing, so GetDocumentsToOpen then returns no documents.
                rig.Creator.MarkTabsToReopenAsClosed();
                Assert.Equal((0L, 0, 0), (rig.Stored(ended, "OpenState"), rig.Store.GetDocumentsToOpen().Count(), rig.Host.Tabs.Count));

                var first = LeftOpen(rig.Path, "first.sql", "select 1");
                var second = LeftOpen(rig.Path, "second.sql", "select 2");
                var third = LeftOpen(rig.Path, "third.sql", "select 3\nfrom t");

                rig.Creator.ReloadOpenTabs();

                // Reopened tabs carry their stored text, multi-line text included, count as saved
                // and have their undo history cleared.
                Assert.Equal(new[] { ("second.sql", "select 2", true, true), ("third.sql", "select 3\nfrom t", true, true) },
                    rig.Host.Tabs.Select(tab => (tab.Caption, tab.Text, tab.Saved, tab.UndoCleared)));
                // Two connection attempts are reported, matching the two reopened tabs.
                Assert.Equal(2, rig.WaitForRestore().ConnectionAttempts.Count);
                Assert.Equal((0L, 1L, 1L), (rig.Stored(first, "OpenState"), rig.Stored(second, "OpenState"), rig.Stored(third, "OpenState")));
                // ReopeningTabs is false once the restore has finished.
                Assert.False(rig.Watcher.ReopeningTabs);

                // Typing and running now update third's row, because the last reopened tab is the
                // active one.
                rig.Host.Type("select 4");
                rig.Host.RunQuery();
                Assert.Equal(("QueryExecuted", "select 4"), (rig.Stored(third, "SaveReason"), rig.Stored(third, "Contents")));
            }
        }

        [Fact]
        public void RenamingASavedTabMovesItsFileUnlessTheNewNameIsTaken()
        {
            using (var rig = new Rig())
            {
                var folder = Path.GetTempPath();
                var file = Path.Combine(folder, Path.GetRandomFileName() + ".sql");
                var renamed = Path.Combine(folder, Path.GetRandomFileName() + ".sql");
                rig.Host.OpenQueryTab("select 1");
                rig.Host.SaveAs(file);
                var snapshot = rig.Store.FindDocuments().Single();

                // An existing file at the target name makes RenameDocument throw an IOException.
                // The snapshot and the stored Path both keep the old file path.
                File.WriteAllText(renamed, "");
                Assert.ThrowsAny<IOException>(() => rig.Watcher.RenameDocument(snapshot, Path.GetFileName(renamed)));
                Assert.Equal((file, file), (snapshot.Path, rig.Store.FindDocuments().Single().Path));

                File.Delete(renamed);
                // With the target name free, the file moves, the stored Path and the snapshot's
                // Name both follow, and the old file no longer exists.
                rig.Watcher.RenameDocument(snapshot, Path.GetFileName(renamed));
                Assert.Equal((renamed, Path.GetFileName(renamed), true, false), (rig.Store.FindDocuments().Single().Path, snapshot.Name, File.Exists(renamed), File.Exists(file)));
            }
        }

        [Fact]
        public void TabsReconnectToKnownServersAndSkipWhatCannotConnect()
        {
            // MaximumNumberOfConnectionsToRestorePerTab is 2, so a tab whose group holds three
            // connections is over the limit.
            using (var rig = new Rig(configure: options => options.MaximumNumberOfConnectionsToRestorePerTab = 2))
            {
                rig.Host.KnownServers.Add("known");
                // Builds the ConnectionInfo text that a tab with the given connections would have
                // stored.
                string Stored(params ZalrilioUIConnectionInfo[] connections) => rig.Utils.ToConnectionString(Group(connections));
                LeftOpen(rig.Path, "known.sql", "select 1", Stored(Connection("known")));
                var unknown = LeftOpen(rig.Path, "unknown.sql", "select 2", Stored(Connection("unknown")));
                LeftOpen(rig.Path, "group.sql", "select 3", Stored(Connection("known"), Connection("a"), Connection("b")));
                LeftOpen(rig.Path, "login.sql", "select 4", Stored(Connection("known", authenticationType: 1)));
                LeftOpen(rig.Path, "disconnected.sql", "select 5");
                var reconnected = 0;
                rig.Watcher.TabReconnected += () => reconnected++;

                rig.Creator.ReloadOpenTabs();

                // One attempt is reported per reloaded tab, and only one of them succeeds. The
                // failures are an open error, the per-tab limit, a missing username and an earlier
                // failure.
                Assert.Equal(new[]
                {
                    (true, null),
                    (false, "Failed to open connection"),
                    (false, "Skipping connection attempt due to maximum reconnection limit reached"),
                    (false, "Skipping connection attempt due to lack of username"),
                    (false, "Skipping connection attempt due to previous failure"),
                }, rig.WaitForRestore().ConnectionAttempts.Select(attempt => (attempt.IsSuccess, attempt.Message)));
                // TabReconnected fires for all five tabs, whether or not the connection succeeded.
                Assert.Equal(5, reconnected);
                var known = rig.Host.Tabs.First();
                Assert.Equal(("known", System.Data.ConnectionState.Open), (known.Connection.Single().ServerName, known.OpenConnection.State));
                // Every tab other than the first has no connection.
                Assert.All(rig.Host.Tabs.Skip(1), tab => Assert.Null(tab.Connection));

                // Even after unknown becomes a known server, an explicit ReconnectTabs skips it
                // because its earlier attempt failed.
                rig.Host.KnownServers.Add("unknown");
                rig.Watcher.ReconnectTabs(new[] { unknown });
                Assert.Equal("Skipping connection attempt due to previous failure", rig.WaitForRestore().ConnectionAttempts.Single().Message);
            }
        }
    }
}
