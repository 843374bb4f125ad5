/*
 * Tests ScriptViewModel, the tab-history row built from a stored document. Each row is made from a
 * document saved to a new file through the store and read back with FindDocuments. The cases cover
 * placeholder text, the server, database and colour taken from the stored connection XML, and the
 * close-time label. HistoricDateTimeBucketer's grouping into day, week and month buckets is tested
 * on its own.
 */
using System;
using System.Linq;
using Xunit;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLQueryKeeper;
using ZalriLio.SQLQueryKeeper.UI.ViewModels;
using static Tests.StoreHelpers;

namespace Tests
{
    public class ScriptViewModelTests
    {
        /// <summary>
        /// A single connection with a display name and a DATABASE advanced option.
        /// </summary>
        private const string SingleConnection =
            "<ConnectionInformation><ServerName>srv1</ServerName><DisplayName>Server One</DisplayName>" +
            "<AdvancedOptions><DATABASE>Sales</DATABASE></AdvancedOptions></ConnectionInformation>";

        /// <summary>
        /// A named group of two connections, neither with a database.
        /// </summary>
        private const string TwoConnections =
            "<UIConnectionGroupInfo Name=\"Prod group\"><ConnectionInformation><ServerName>srv1</ServerName><DisplayName>Server One</DisplayName></ConnectionInformation>" +
            "<ConnectionInformation><ServerName>srv2</ServerName><DisplayName>Server Two</DisplayName></ConnectionInformation></UIConnectionGroupInfo>";

        /// <summary>
        /// Joins its inputs into a string, so a test can read which server and database the row
        /// passed to the colorer.
        /// </summary>
        private sealed class Colorer : ITabHistoryColorer
        {
            public string GetColor(string server, string database) => server + "|" + database;
            public string GetEnvironmentName(string server, string database) => "env " + server;
        }

        private static ScriptViewModel Row(string contents, string connectionString, int maximumQuerySize = 1024, bool closedLongAgo = false)
        {
            var path = NewDatabasePath();
            var store = NewStore(path);
            var id = store.CreateDocument("q.sql", "/q/q.sql", false, contents);
            store.SaveDocumentVersion(id, SaveReason.QueryExecuted, contents, connectionString);
            if (closedLongAgo)
                Scalar(path, "UPDATE Document SET OpenState = 0, LastClosed = 1");
            var options = new TabMagicOptions { MaximumQuerySize = maximumQuerySize };
            // The constructor arguments left null are not needed for the properties these tests
            // read.
            return new ScriptViewModel(store.FindDocuments().Single(), null, null, null, null, null, null,
                new Colorer(), options, new HistoricDateTimeBucketer(DateTime.Now), null);
        }

        [Fact]
        public void ScriptTextShowsPlaceholdersForEmptyAndTooLargeTabs()
        {
            Assert.Equal("select 1", Row("select 1", null).ScriptText);
            Assert.Equal("-- (empty)", Row("", null).ScriptText);
            // Null contents give the same placeholder as an empty string.
            Assert.Equal("-- (empty)", Row(null, null).ScriptText);
            // 512 * 1024 bytes is shown as 512KB. 1536 * 1024 bytes is 1.5 MB but shows as 1MB, so
            // the megabyte figure drops its fraction.
            Assert.Equal("-- (tab is larger than the current limit of 512KB)", Row(DocumentSnapshot.LargeDocumentContents, null, 512 * 1024).ScriptText);
            Assert.Equal("-- (tab is larger than the current limit of 1MB)", Row(DocumentSnapshot.LargeDocumentContents, null, 1536 * 1024).ScriptText);
        }

        [Fact]
        public void ServerAndDatabaseComeFromTheStoredConnection()
        {
            var single = Row("select 1", SingleConnection);
            // The display name and database come from the XML, and the colorer and environment
            // name are keyed on the server name srv1, not the display name.
            Assert.Equal(("Server One", "Sales", "srv1|Sales", "env srv1"), (single.ServerDisplayName, single.Database, single.ConnectionColor, single.ConnectionName));

            var group = Row("select 1", TwoConnections);
            // For a group the row shows the group name, has no database, and passes the group name
            // to the colorer as its server.
            Assert.Equal(("Prod group", null, "Prod group|"), (group.ServerDisplayName, group.Database, group.ConnectionColor));

            var disconnected = Row("select 1", null);
            // With no stored connection the database text is "Disconnected", which is also what
            // the colorer receives. Unreadable XML gives the same result instead of throwing.
            Assert.Equal((null, "Disconnected", "|Disconnected"), (disconnected.ServerDisplayName, disconnected.Database, disconnected.ConnectionColor));
            Assert.Equal("Disconnected", Row("select 1", "<not xml").Database);
        }

        [Fact]
        public void ClosingARowStampsItsCloseTime()
        {
            var row = Row("select 1", null);
            // A tab that was never closed reads "Currently open" and groups under Today.
            Assert.Equal(("Currently open", "Today"), (row.LastClosed, row.GroupingKey));

            // Reopened from the history and closed again: the time shown is the new close, not the stored one.
            var reopened = Row("select 1", null, closedLongAgo: true);
            // Opening and closing the row again stamps the current time as its close time.
            reopened.IsOpen = true;
            var before = DateTime.Now;
            reopened.IsOpen = false;
            // Either time is accepted, since the minute may change between taking before and
            // reading LastClosed.
            Assert.Contains(reopened.LastClosed, new[] { before, DateTime.Now }.Select(time => "Last closed: " + time.ToShortTimeString()));
        }

        [Theory]
        [InlineData("2026-12-16", "2026-12-16", HistoricDateTimeBucketer.Today)]
        [InlineData("2026-12-16", "2026-12-15", HistoricDateTimeBucketer.Yesterday)]
        [InlineData("2026-12-16", "2026-12-14", HistoricDateTimeBucketer.ThisWeek)]
        [InlineData("2026-12-16", "2026-12-13", HistoricDateTimeBucketer.LastWeek)]
        [InlineData("2026-12-16", "2026-12-07", HistoricDateTimeBucketer.LastWeek)]
        [InlineData("2026-12-16", "2026-12-06", HistoricDateTimeBucketer.TwoWeeksAgo)]
        [InlineData("2026-12-24", "2026-12-03", HistoricDateTimeBucketer.ThisMonth)]
        [InlineData("2026-12-24", "2026-11-30", HistoricDateTimeBucketer.LastMonth)]
        [InlineData("2026-12-02", "2026-11-30", HistoricDateTimeBucketer.ThisWeek)]
        [InlineData("2026-12-16", "2026-10-31", HistoricDateTimeBucketer.Older)]
        [InlineData("2027-01-05", "2026-12-20", HistoricDateTimeBucketer.LastMonth)]
        public void BucketsFollowDayWeekAndMonthBoundaries(string now, string closed, string bucket)
        {
            // Now is 10:00 and the close is 23:00 of its day. A close later in the day than now
            // still counts as Today, and one only 11 hours earlier counts as Yesterday, so days
            // compare by calendar date. In the first rows now is a Wednesday: the Monday before is
            // ThisWeek and the Sunday before that is LastWeek, so weeks start on Monday. The week
            // buckets win over a month change (a Monday in the previous month is still ThisWeek),
            // and LastMonth also holds across the turn of a year.
            Assert.Equal(bucket, new HistoricDateTimeBucketer(DateTime.Parse(now).AddHours(10)).CalculateBucket(DateTime.Parse(closed).AddHours(23)));
        }
    }
}
