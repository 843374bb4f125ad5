/*
 * Drives the tab-history list: it searches the document store on a background task, wraps each
 * found DocumentSnapshot in a ScriptViewModel, and publishes the results on the UI thread as a
 * collection view grouped by GroupingKey and filtered by the selected filter type. Each
 * ScriptViewModel receives commands whose closures call back into this class. Those handlers
 * update the tab watcher or tab creator, the store, the snapshot and the row together, report
 * usage, and refresh the view. A search runs at construction and on every SearchText change, and
 * only the most recent search's results are applied. Panel and splitter sizes go straight through
 * to the options object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using ZalriLio.SQLQueryKeeper.UI.Controls;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.UI;
using ZalriLio.SQLPrompt.UsageReporting.UsageData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SqlPrompt.Metadata.TabHistory;

namespace ZalriLio.SQLQueryKeeper.UI.ViewModels
{
    public class RecentTabsViewModel : ViewModelBase
    {
        private readonly ITabMagicOptions _configuration;
        private string _searchText;
        private readonly DocumentStore _documentStore;
        private readonly ITabCreator _tabCreator;
        private readonly ITabWatcher _tabWatcher;

        /// <summary>
        /// Starts as a view over an empty sequence, so there is a view to read before the first
        /// search finishes; UpdateSearchResults swaps in a new view for every completed search.
        /// </summary>
        private CollectionView _documentCollectionView = new CollectionView(Enumerable.Empty<ScriptViewModel>());
        /// <summary>
        /// Cancelled and replaced on every refresh, so at most one search holds an uncancelled
        /// token and the results of earlier searches are discarded.
        /// </summary>
        private CancellationTokenSource _searchCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Kept across searches and reapplied to each new view by ApplyOpenFilter.
        /// </summary>
        private TabHistoryFilterType _selectedTabHistoryFilterType;
        private readonly ITabHistoryColorer _tabColorer;
        private readonly IUsageReporter _usageReporter;

        public RecentTabsViewModel(DocumentStore documentStore, ITabCreator tabCreator, ITabWatcher tabWatcher, ITabMagicOptions configuration, TabHistoryFilterType selectedTabHistoryFilterType, ITabHistoryColorer tabColorer, IUsageReporter usageReporter)
        {
            _documentStore = documentStore;
            _tabCreator = tabCreator;
            _tabWatcher = tabWatcher;
            _configuration = configuration;
            _selectedTabHistoryFilterType = selectedTabHistoryFilterType;
            _tabColorer = tabColorer;
            _usageReporter = usageReporter;
            // Starts the first search; results arrive asynchronously, so the list stays empty
            // until the continuation runs on the UI thread.
            RefreshDocumentCollectionView();
        }

        /// <summary>
        /// Builds one row per snapshot. Every command closure captures this snapshot, while the x
        /// parameter is the row passed as the command parameter, so each handler can update both
        /// the store-side object and the visible row.
        /// </summary>
        private ScriptViewModel GetScriptViewModel(DocumentSnapshot document, HistoricDateTimeBucketer bucketer)
        {
            return new ScriptViewModel(
                document,
                new RelayCommand<ScriptViewModel>(x => OpenCommand(document, x)),
                s => RenameCommand(document, s),
                new RelayCommand<ScriptViewModel>(x => CloseCommand(document, x)),
                new RelayCommand<ScriptViewModel>(x => RemoveCommand(document, x)),
                new RelayCommand<ScriptViewModel>(x => RemoveOlderCommand(document)),
                SearchText,
                _tabColorer,
                _configuration,
                bucketer,
                new RelayCommand<ScriptViewModel>(x => ToggleStarredStateCommand(document, x)));
        }

        private void RemoveOlderCommand(DocumentSnapshot document)
        {
            // Only closed tabs can be removed; for an open tab the command does nothing.
            if (document.IsOpen)
                return;

            // The store decides from this document's id which older documents to drop.
            _documentStore.RemoveDocumentsOlderThan(document.DocumentId);
            ((List<ScriptViewModel>)DocumentCollectionView.SourceCollection).RemoveAll(x => !x.IsOpen && x.LastClosedUTCTime < document.LastClosed && !x.Starred);
            // The source list was changed directly, so the view must be refreshed to regroup and
            // refilter.
            DocumentCollectionView.Refresh();
        }

        private void RemoveCommand(DocumentSnapshot document, ScriptViewModel scriptViewModel)
        {
            if (document.IsOpen)
                return;

            // Deletes from the store first, then drops this exact row object from the backing
            // list.
            _documentStore.RemoveDocument(document.DocumentId);
            ((List<ScriptViewModel>)DocumentCollectionView.SourceCollection).Remove(scriptViewModel);
            DocumentCollectionView.Refresh();
        }

        private void RenameCommand(DocumentSnapshot document, string newName)
        {
            // Exceptions from the tab watcher are caught and discarded, so a failed rename never
            // reaches the caller.
            try
            {
                _tabWatcher.RenameDocument(document, newName);
            }
            catch (Exception)
            {
            }
        }

        private void CloseCommand(DocumentSnapshot document, ScriptViewModel viewModel)
        {
            // Closing an already closed tab does nothing.
            if (!document.IsOpen)
                return;

            // Closes the real tab, then marks the row and the snapshot closed; setting the row's
            // IsOpen to false also stamps its close time with the current local time.
            _tabWatcher.CloseDocument(document);
            viewModel.IsOpen = false;
            document.IsOpen = false;

            // Refresh re-runs the filter, so under the Open filter the row disappears at once.
            DocumentCollectionView.Refresh();
        }

        private void ToggleStarredStateCommand(DocumentSnapshot document, ScriptViewModel viewModel)
        {
            // Reports the state the tab is about to take: a tab that is not starred yet reports
            // Starring as true.
            var featureUsageEvent =
                FeatureUsageEventTypeFactory.TabHistoryStarredStateToggled(new Dictionary<string, object>
                {
                    {"Starring", !document.Starred},
                });

            _usageReporter.ReportFeatureUsage(featureUsageEvent);

            // The snapshot is toggled, its value is copied to the row, and then it is persisted,
            // so the row and the watcher both see the new value.
            document.ToggleStarredState();
            viewModel.Starred = document.Starred;
            _tabWatcher.WriteStarredState(document);
            DocumentCollectionView.Refresh();
        }

        public CollectionView DocumentCollectionView
        {
            get => _documentCollectionView;
            // SetField raises a change for this property, so bindings move to each new view
            // object.
            set => SetField(ref _documentCollectionView, value, "DocumentCollectionView");
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Every change, even a single keystroke, cancels any running search and starts a
                // new one.
                SetField(ref _searchText, value, "SearchText");
                RefreshDocumentCollectionView();
            }
        }

        private void OpenCommand(DocumentSnapshot document, ScriptViewModel viewModel)
        {
            // An open tab is brought to the front. A closed tab is reopened, and the usage report
            // records whether it was starred.
            if (document.IsOpen)
            {
                ShowOpenDocument(document);
                _usageReporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.TabHistoryOpenTabSwitchedTo());
            }
            else
            {
                OpenDocument(document);
                var featureUsageEvent = FeatureUsageEventTypeFactory.TabHistoryClosedTabRestored(new Dictionary<string, object> {
                    {"Starred", viewModel.Starred},
                });
                _usageReporter.ReportFeatureUsage(featureUsageEvent);
            }
            // Both flags are set after either branch, and Refresh then re-filters, so a reopened
            // tab leaves the Closed filter.
            viewModel.IsOpen = true;
            document.IsOpen = true;
            DocumentCollectionView.Refresh();
        }

        /// <summary>
        /// Width and Height write the panel size to the options immediately on every set.
        /// </summary>
        public double Width
        {
            get => _configuration.RecentlyClosedTabsWidth;
            set => _configuration.RecentlyClosedTabsWidth = value;
        }

        public double Height
        {
            get => _configuration.RecentlyClosedTabsHeight;
            set => _configuration.RecentlyClosedTabsHeight = value;
        }

        /// <summary>
        /// Installs the predicate for the current filter type on the current view; an enum value
        /// outside these four leaves the view's existing filter unchanged.
        /// </summary>
        private void ApplyOpenFilter()
        {
            switch (_selectedTabHistoryFilterType)
            {
                case TabHistoryFilterType.All:
                    _documentCollectionView.Filter = o => true;
                    break;
                case TabHistoryFilterType.Open:
                    _documentCollectionView.Filter = script => ((ScriptViewModel)script).IsOpen;
                    break;
                case TabHistoryFilterType.Closed:
                    _documentCollectionView.Filter = script => ((ScriptViewModel)script).IsOpen == false;
                    break;
                case TabHistoryFilterType.Starred:
                    _documentCollectionView.Filter = script => ((ScriptViewModel)script).Starred;
                    break;
            }
        }

        public double GridSplitterWidthLeft
        {
            get => _configuration.GridSplitterLeftWidth;
            // The options hold whole numbers. Convert.ToInt32 rounds half to even, so 120.5 is
            // saved as 120 and 121.5 as 122.
            set => _configuration.GridSplitterLeftWidth = Convert.ToInt32(value);
        }

        public void OpenDocument(DocumentSnapshot document) => _tabCreator.OpenDocument(document);

        /// <summary>
        /// Asks the tab watcher for the live tab with this id and activates it.
        /// </summary>
        public void ShowOpenDocument(DocumentSnapshot document) => _tabWatcher.GetDocument(document.DocumentId).Activate();

        public string NoTabsText
        {
            get
            {
                // Only the Open filter has its own empty-list message; all other filters use the
                // generic one.
                if (_selectedTabHistoryFilterType == TabHistoryFilterType.Open)
                    return "No open tabs";
                return "No tabs";
            }
        }

        /// <summary>
        /// Maps filter types to positions 0 to 3 (All, Open, Closed, Starred) and back; any index
        /// outside 1 to 3, such as -1, selects All.
        /// </summary>
        public int SelectedFilterTypeIndex
        {
            get
            {
                switch (SelectedFilterType)
                {
                    case TabHistoryFilterType.Open:
                        return 1;
                    case TabHistoryFilterType.Closed:
                        return 2;
                    case TabHistoryFilterType.Starred:
                        return 3;
                    default:
                        return 0;
                }
            }
            set
            {
                TabHistoryFilterType selectedFilterType;
                switch (value)
                {
                    case 1:
                        selectedFilterType = TabHistoryFilterType.Open;
                        break;
                    case 2:
                        selectedFilterType = TabHistoryFilterType.Closed;
                        break;
                    case 3:
                        selectedFilterType = TabHistoryFilterType.Starred;
                        break;
                    default:
                        selectedFilterType = TabHistoryFilterType.All;
                        break;
                }
                SelectedFilterType = selectedFilterType;
            }
        }

        public TabHistoryFilterType SelectedFilterType
        {
            get => _selectedTabHistoryFilterType;
            set
            {
                // The change is raised under SelectedFilterTypeIndex too, so listeners of the index
                // see filter changes made through either property, and the empty-list text follows;
                // the filter is then reapplied and the first visible row is selected.
                SetField(ref _selectedTabHistoryFilterType, value, "SelectedFilterTypeIndex");
                RaisePropertiesChanged("SelectedFilterType", "NoTabsText");
                ApplyOpenFilter();
                DocumentCollectionView.MoveCurrentToFirst();
            }
        }

        private void RefreshDocumentCollectionView()
        {
            // Cancels the previous search before starting another, so its continuation is skipped
            // or discards its results.
            _searchCancellationTokenSource.Cancel();
            _searchCancellationTokenSource = new CancellationTokenSource();

            // Captured here so that results are applied on the thread that started the search;
            // FromCurrentSynchronizationContext throws if the calling thread has no
            // SynchronizationContext.
            var uiContext = TaskScheduler.FromCurrentSynchronizationContext();
            var token = _searchCancellationTokenSource.Token;

            // The continuation runs only if the search ran to completion and its token was not
            // cancelled; a search cancelled before it starts never runs.
            Task.Factory.StartNew(
                () => Search(_searchCancellationTokenSource.Token),
                    token).ContinueWith(x => UpdateSearchResults(x, token),
                                        token,
                                        TaskContinuationOptions.OnlyOnRanToCompletion,
                                        uiContext);
        }

        private void UpdateSearchResults(Task<IEnumerable<ScriptViewModel>> searchResults, CancellationToken token)
        {
            ErrorReporting.DoWithErrorReporting(() =>
            {
                // Cancellation is checked again on the UI thread, because a newer search may have
                // started after this continuation was queued.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Remembered so the selection can survive the swap to new row objects.
                var lastSelectedItem = DocumentCollectionView.CurrentItem as ScriptViewModel;

                // Each search yields a new list, so this is a fresh default view with no grouping
                // or filter yet.
                DocumentCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(searchResults.Result);
                DocumentCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("GroupingKey"));

                // The new view has no filter until this call sets one.
                ApplyOpenFilter();

                // The rows are new objects, so the old selection is found again by document id
                // among the visible rows; if that row is gone or filtered out, the first row is
                // selected instead.
                if (lastSelectedItem != null && DocumentCollectionView.OfType<ScriptViewModel>().Any(x => x.Id == lastSelectedItem.Id))
                {
                    DocumentCollectionView.MoveCurrentTo(searchResults.Result.First(x => x.Id == lastSelectedItem.Id));
                }
                else
                {
                    DocumentCollectionView.MoveCurrentToFirst();
                }
            });
        }

        private IEnumerable<ScriptViewModel> Search(CancellationToken token)
        {
            List<ScriptViewModel> scriptViewModels = null;
            ErrorReporting.DoWithErrorReporting(() =>
            {
                // One bucketer per search, built on a single "now", so every row is bucketed
                // against the same moment.
                var now = DateTime.Now;
                var bucketer = new HistoricDateTimeBucketer(now);

                // A null search text is searched as an empty string. ToList forces the lazy Select
                // inside the error-reporting wrapper, so a failure while building rows is reported
                // there and the method returns null.
                var results = _documentStore.FindDocuments(_searchText ?? string.Empty)
                                            .Select(doc => GetScriptViewModel(doc, bucketer));

                scriptViewModels = results.ToList();
            });
            return scriptViewModels;
        }
    }
}
