/*
 * Tests DocumentStore against real SQLite files in each test. The cases cover the version 4 schema
 * written on a fresh file and the upgrade of files built by the older upgrade scripts. They also
 * cover search and ordering, the choice of tabs to reopen while another instance still runs,
 * pruning by close time, and round trips of star, rename and contents.
 */
using System.Linq;
using System.Threading;
using Xunit;
using ZalriLio.SQLQueryKeeper;
using ZalriLio.SQLQueryKeeper.Database.Upgrades;
using static Tests.StoreHelpers;

namespace Tests
{
    public class DocumentStoreTests
    {
        [Fact]
        public void NewFileGetsTheVersion4Schema()
        {
            var path = NewDatabasePath();
            var store = NewStore(path);
            var id = store.CreateDocument("a.sql", "/q/a.sql", true, "select 1");
            store.MarkAsStarred(id);
            store.Dispose();

            // The schema version is read after Dispose, straight from the file.
            Assert.Equal(4L, Scalar(path, "SELECT Version FROM DatabaseVersion"));
            // Starring leaves the tab open (OpenState 1) and still owned by an instance
            // (ActiveInstance set).
            Assert.Equal(1L, Scalar(path, "SELECT count(*) FROM Document WHERE Starred = 1 AND OpenState = 1 AND ActiveInstance IS NOT NULL"));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void OlderFilesUpgradeToVersion4KeepingTheirRowsWithoutDuplicateVersions(int version)
        {
            var path = NewDatabasePath();
            using (var connection = Open(path))
            using (var command = connection.CreateCommand())
            {
                new Version1().Run(command);
                // The version 1 columns IsOpen and LastClosed are filled in, and after the upgrade
                // the document reads as not open and not starred.
                command.CommandText = "INSERT INTO Document (Name, Path, IsUserChosenPath, IsOpen, LastClosed) VALUES ('a.sql', '/q/a.sql', 1, 0, 5)";
                command.ExecuteNonQuery();
                // Two saved versions of one document; after the upgrade only the later one
                // ("select 2") is left, so the version count is 1.
                command.CommandText = "INSERT INTO DocumentVersion (DocumentId, DateSaved, SaveReason, Contents) VALUES (1, 1, 'QueryExecuted', 'select 1'), (1, 2, 'DocumentClosed', 'select 2')";
                command.ExecuteNonQuery();
                if (version >= 2) new Version2().Run(command);
                if (version >= 3) new Version3().Run(command);
                // For versions 2 and 3 the version row is set by hand once their scripts have run.
                if (version >= 2)
                {
                    command.CommandText = "UPDATE DatabaseVersion SET Version = " + version;
                    command.ExecuteNonQuery();
                }
            }

            var store = NewStore(path);
            var document = store.FindDocuments().Single();
            Assert.Equal(("a.sql", "/q/a.sql", false, false), (document.Name, document.Path, document.IsOpen, document.Starred));
            Assert.Equal("select 2", document.GetContents());
            Assert.Equal(1L, store.GetDocumentVersionsCount());
            store.Dispose();
            // The file says version 4 once the store that upgraded it is disposed.
            Assert.Equal(4L, Scalar(path, "SELECT Version FROM DatabaseVersion"));
        }

        [Fact]
        public void FindDocumentsEscapesLikeWildcardsAndListsOpenTabsFirst()
        {
            var store = NewStore();
            store.CreateDocument("open.sql", "/q/open.sql", true, "select 'a_b', '50%'");
            var closed = store.CreateDocument("closed.sql", "/q/closed.sql", true, "select '50%'");
            store.MarkDocumentClosed(closed);
            var other = store.CreateDocument("other.sql", "/q/other.sql", true, "select 500, 'axb'");
            store.MarkDocumentClosed(other);
            // A closed document with empty contents; it shows up in none of the searches below,
            // not even the one with no filter.
            var empty = store.CreateDocument("empty.sql", "/q/empty.sql", true, "");
            store.MarkDocumentClosed(empty);

            // "50%" matches both '50%' texts but not the "500" in other.sql, so % is matched
            // literally rather than as a LIKE wildcard.
            Assert.Equal(new[] { "open.sql", "closed.sql" }, store.FindDocuments("50%").Select(d => d.Name));
            // "a_b" does not match "axb", so _ is literal too.
            Assert.Equal(new[] { "open.sql" }, store.FindDocuments("a_b").Select(d => d.Name));
            // "other" appears only in the name, so the search looks at names as well as contents.
            Assert.Equal(new[] { "other.sql" }, store.FindDocuments("other").Select(d => d.Name));
            // The open tab comes first; closed tabs follow with the most recently closed first
            // (other.sql was closed after closed.sql).
            Assert.Equal(new[] { "open.sql", "other.sql", "closed.sql" }, store.FindDocuments().Select(d => d.Name));
        }

        [Fact]
        public void GetDocumentsToOpenSkipsTabsOfAnInstanceThatStillRuns()
        {
            var path = NewDatabasePath();
            var store = NewStore(path);
            using (var running = new RunningInstance())
            {
                // A second store on the same file acts for an instance that is still running.
                var runningStore = NewStore(path, running.Id);
                runningStore.CreateDocument("running.sql", "/q/running.sql", false, "select 1");
                var reopen = runningStore.CreateDocument("reopen.sql", "/q/reopen.sql", false, "select 2");
                runningStore.MarkDocumentToReopen(reopen);
                // Only the tab marked to reopen comes back from this instance; its other open tabs
                // are skipped while it runs.
                runningStore.CreateDocument("blank.sql", "/q/blank.sql", false, "");

                // An instance that leaves a tab open and is then disposed counts as ended, so that
                // tab is offered to open.
                var ended = new InstanceManager("ended");
                new DocumentStore(ended, path, "ended").CreateDocument("ended.sql", "/q/ended.sql", false, "select 3");
                ended.Dispose();

                Assert.Equal(new[] { "reopen.sql", "ended.sql" }, store.GetDocumentsToOpen().Select(d => d.Name));
            }
        }

        [Fact]
        public void RemoveDocumentsOlderThanKeepsStarredAndOpenTabs()
        {
            var store = NewStore();
            // Each document is created, closed and followed by a 20 ms pause, so each close time
            // is later than the one before.
            long Closed(string name)
            {
                var id = store.CreateDocument(name, "/q/" + name, true, "select 1");
                store.MarkDocumentClosed(id);
                Thread.Sleep(20);
                return id;
            }
            Closed("old.sql");
            store.MarkAsStarred(Closed("starred.sql"));
            store.CreateDocument("open.sql", "/q/open.sql", true, "select 1");
            var pivot = Closed("pivot.sql");
            Closed("newer.sql");

            // Only old.sql goes: starred.sql was closed earlier than the pivot but is starred,
            // open.sql is still open, and the pivot itself is kept.
            store.RemoveDocumentsOlderThan(pivot);

            Assert.Equal(new[] { "open.sql", "newer.sql", "pivot.sql", "starred.sql" }, store.FindDocuments().Select(d => d.Name));
            // Four documents are left with one version each, so the removed document's versions
            // went with it.
            Assert.Equal(4L, store.GetDocumentVersionsCount());
        }

        [Fact]
        public void StarRenameAndContentsRoundTrip()
        {
            var store = NewStore();
            // A document created with null contents and a path not chosen by the user.
            var id = store.CreateDocument("SQLQuery1.sql", "/tmp/SQLQuery1.sql", false, null);
            store.SaveDocumentVersion(id, SaveReason.QueryExecuted, "select 2", "<x/>");
            // A null connection string on a later save does not clear the one saved before
            // ("<x/>"), and only the latest contents are kept as a single version.
            store.SaveDocumentVersion(id, SaveReason.TabLostFocus, "select 3", null);
            store.RenameDocument(id, "report.sql", "/q/report.sql");
            store.MarkAsStarred(id);

            var document = store.FindDocuments().Single();
            // Renaming to a new path turns IsUserChosenPath on.
            Assert.Equal(("report.sql", "/q/report.sql", true, true), (document.Name, document.Path, document.IsUserChosenPath, document.Starred));
            Assert.Equal(("select 3", "<x/>"), (document.GetContents(), store.GetConnectionString(id)));
            Assert.Equal(1L, store.GetDocumentVersionsCount());

            store.MarkAsUnstarred(id);
            Assert.False(store.FindDocuments().Single().Starred);
            // TryOpenDocument looks a document up by path and gives its id; an unknown path gives
            // false.
            Assert.True(store.TryOpenDocument("/q/report.sql", out var found));
            Assert.Equal(id, found);
            Assert.False(store.TryOpenDocument("/q/other.sql", out _));
        }
    }
}
