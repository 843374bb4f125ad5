// Stand-in for the maker's tab-history contracts: the tab colorer and the restore report.
using System;
using System.Collections.Generic;

namespace ZalriLio.SqlPrompt.Metadata.TabHistory
{
    public interface ITabHistoryColorer
    {
        string GetColor(string server, string database);
        string GetEnvironmentName(string server, string database);
    }

    public sealed class ConnectionAttemptInfo
    {
        public bool IsSuccess { get; set; }
        public TimeSpan TimeTaken { get; set; }
        public string Message { get; set; }
    }

    public sealed class AllTabsRestoredEventArgs : EventArgs
    {
        public IList<ConnectionAttemptInfo> ConnectionAttempts { get; set; }
    }
}
