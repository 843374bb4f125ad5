/*
 * Opens the tab history popup in one of two modes that differ only in which stored filter setting
 * they read and write: the recently closed view uses SelectedFilterType, the open tabs view
 * SelectedFilterTypeForKeyboardShortcut. Each call saves the active document, builds a
 * RecentTabsViewModel over the shared document store, tab watcher and tab creator, shows a
 * RecentTabs window bound to it, and then reports usage.
 */
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLPrompt.CommonUI.Wpf;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SQLQueryKeeper.UI.ViewModels;
using ZalriLio.SQLQueryKeeper.UI.Views;

namespace ZalriLio.SQLQueryKeeper
{
    // - Used to have multiple SOLID violations where there was some combination of calling
    //   multiple child methods and instantiating two or more objects to get things done
    // -> now just delegates everything to those child methods without doing anything itself
    public class TabHistoryPopupDisplayer
    {
        private readonly ITabMagicOptions _options;
        private readonly DocumentStore _documentStore;
        private readonly ITabWatcher _tabWatcher;
        private readonly ITabCreator _tabCreator;
        private readonly IWpfKeyboardFocusController _keyboardFocusController;
        private readonly IUsageReporter _usageReporter;

        public TabHistoryPopupDisplayer(ITabMagicOptions options, DocumentStore documentStore, ITabWatcher tabWatcher, ITabCreator tabCreator, IWpfKeyboardFocusController keyboardFocusController)
        {
            _options = options;
            _documentStore = documentStore;
            _tabWatcher = tabWatcher;
            _tabCreator = tabCreator;
            _keyboardFocusController = keyboardFocusController;
            _usageReporter = UsageReportingService.GetUsageReporter(true);
        }

        public void ShowRecentlyClosedTabs(ITabHistoryColorer tabColorer)
        {
            // Runs before the view model is created, so the active document is saved to the store
            // before the popup's list is built from it.
            _tabWatcher.SaveActiveDocument();
            var viewModel = new RecentTabsViewModel(_documentStore, _tabCreator, _tabWatcher, _options, _options.SelectedFilterType, tabColorer, _usageReporter);
            var window = new RecentTabs(_keyboardFocusController) { DataContext = viewModel };
            // Copies the filter the user picked back into the options when the window closes, so
            // the next popup of this kind opens with the same filter.
            window.Closing += (s, e) =>
            {
                _options.SelectedFilterType = viewModel.SelectedFilterType;
            };

            // Show returns without waiting for the window to close, so the usage reports below are
            // sent as soon as the popup appears.
            window.Show();
            _usageReporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.TabHistoryOpened());
            _usageReporter.ReportProductUsage(ProductUsageEventType.TabHistoryUsed);
        }

        public void ShowOpenTabs(ITabHistoryColorer tabColorer)
        {
            _tabWatcher.SaveActiveDocument();

            // Same flow as ShowRecentlyClosedTabs, but the starting filter comes from, and on
            // close goes back to, the keyboard shortcut setting, so the two popups remember their
            // filters separately.
            var viewModel = new RecentTabsViewModel(_documentStore, _tabCreator, _tabWatcher, _options, _options.SelectedFilterTypeForKeyboardShortcut, tabColorer, _usageReporter);
            var window = new RecentTabs(_keyboardFocusController) { DataContext = viewModel };
            window.Closing += (s, e) =>
            {
                _options.SelectedFilterTypeForKeyboardShortcut = viewModel.SelectedFilterType;
            };

            window.Show();
            _usageReporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.TabHistoryOpened());
            _usageReporter.ReportProductUsage(ProductUsageEventType.TabHistoryUsed);
        }
    }
}
