// Stand-in for the maker's options library: the tab-history options contract, and an in-memory
// implementation with plain defaults, the options object that the loading program hands in.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZalriLio.SqlPrompt.Metadata.Options
{
    public enum TabHistoryFilterType
    {
        All,
        Open,
        Closed,
        Starred,
        Today,
        LastWeek,
        Last2Weeks,
        Older,
    }

    public interface ITabMagicOptions : INotifyPropertyChanged
    {
        bool Supported { get; set; }
        bool Enabled { get; set; }
        bool OpenTabsOnStartup { get; set; }
        bool ReconnectTabs { get; set; }
        bool LastRunWasLicensed { get; set; }
        bool ShownZalriLioToolbar { get; set; }
        int MaximumQuerySize { get; set; }
        int MaximumNumberOfTabsToRestore { get; set; }
        int MaximumNumberOfConnectionsToRestorePerTab { get; set; }
        int GridSplitterLeftWidth { get; set; }
        double RecentlyClosedTabsWidth { get; set; }
        double RecentlyClosedTabsHeight { get; set; }
        string DatabaseFilePath { get; set; }
        TabHistoryFilterType SelectedFilterType { get; set; }
        TabHistoryFilterType SelectedFilterTypeForKeyboardShortcut { get; set; }
    }

    public sealed class TabMagicOptions : ITabMagicOptions
    {
        private bool _supported;
        private bool _enabled = true;
        private bool _openTabsOnStartup = true;
        private bool _reconnectTabs = true;
        private bool _lastRunWasLicensed;
        private bool _shownZalriLioToolbar;
        private int _maximumQuerySize = 1024 * 1024;
        private int _maximumNumberOfTabsToRestore = 50;
        private int _maximumNumberOfConnectionsToRestorePerTab = 10;
        private int _gridSplitterLeftWidth = 350;
        private double _recentlyClosedTabsWidth = 900;
        private double _recentlyClosedTabsHeight = 500;
        private string _databaseFilePath;
        private TabHistoryFilterType _selectedFilterType;
        private TabHistoryFilterType _selectedFilterTypeForKeyboardShortcut = TabHistoryFilterType.Open;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Supported { get => _supported; set => Set(ref _supported, value); }
        public bool Enabled { get => _enabled; set => Set(ref _enabled, value); }
        public bool OpenTabsOnStartup { get => _openTabsOnStartup; set => Set(ref _openTabsOnStartup, value); }
        public bool ReconnectTabs { get => _reconnectTabs; set => Set(ref _reconnectTabs, value); }
        public bool LastRunWasLicensed { get => _lastRunWasLicensed; set => Set(ref _lastRunWasLicensed, value); }
        public bool ShownZalriLioToolbar { get => _shownZalriLioToolbar; set => Set(ref _shownZalriLioToolbar, value); }
        public int MaximumQuerySize { get => _maximumQuerySize; set => Set(ref _maximumQuerySize, value); }
        public int MaximumNumberOfTabsToRestore { get => _maximumNumberOfTabsToRestore; set => Set(ref _maximumNumberOfTabsToRestore, value); }
        public int MaximumNumberOfConnectionsToRestorePerTab { get => _maximumNumberOfConnectionsToRestorePerTab; set => Set(ref _maximumNumberOfConnectionsToRestorePerTab, value); }
        public int GridSplitterLeftWidth { get => _gridSplitterLeftWidth; set => Set(ref _gridSplitterLeftWidth, value); }
        public double RecentlyClosedTabsWidth { get => _recentlyClosedTabsWidth; set => Set(ref _recentlyClosedTabsWidth, value); }
        public double RecentlyClosedTabsHeight { get => _recentlyClosedTabsHeight; set => Set(ref _recentlyClosedTabsHeight, value); }
        public string DatabaseFilePath { get => _databaseFilePath; set => Set(ref _databaseFilePath, value); }
        public TabHistoryFilterType SelectedFilterType { get => _selectedFilterType; set => Set(ref _selectedFilterType, value); }
        public TabHistoryFilterType SelectedFilterTypeForKeyboardShortcut { get => _selectedFilterTypeForKeyboardShortcut; set => Set(ref _selectedFilterTypeForKeyboardShortcut, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
