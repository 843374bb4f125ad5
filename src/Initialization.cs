using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using log4net;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLPrompt.CommonUI.Wpf;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SQLQueryKeeper.Commands;
using ZalriLio.SQLQueryKeeper.UI.ViewModels;
using ZalriLio.SQLQueryKeeper.UI.Views;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Initializes the tab magic module
    /// </summary>
    public class Initialization : IInitializer, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Initialization" /> class.
        /// </summary>
        public Initialization(ITabMagicOptions options, ILicence licence, IWpfKeyboardFocusController keyboardFocusController, ITabHistoryCommandHandler commandHandler)
        {
            _options = options;
            _licence = licence;
            _keyboardFocusController = keyboardFocusController;
            _commandHandler = commandHandler;
        }

        /// <summary>
        /// Initializes the module with the specified connector.
        /// </summary>
        /// <param name="dte">The dte.</param>
        /// <param name="addInInstance">The Ssms addin instance.</param>
        /// <param name="connectionInfoUtils">WrapperWorker - calls into SSMS using reflection.</param>
        /// <param name="connectionInfoRetriever">A class to get connection info.</param>
        /// <param name="vsTextViewUtils">Helper class for handling text views.</param>
        /// <param name="databaseConnectionCreator">Creates database connections.</param>
        /// <param name="windowConnector">Connects active window through Ssms.</param>
        /// <param name="documentOpenerFactory">Creates a document opener - injected to avoid circular reference.</param>
        public void Initialize(DTE dte, AddIn addInInstance, IConnectionInfoUtils connectionInfoUtils,
            IConnectionInfoRetriever connectionInfoRetriever, IVsTextViewUtils vsTextViewUtils,
            IDatabaseConnectionCreator databaseConnectionCreator, IWindowConnector windowConnector, Func<IServiceSource, ITabWatcher, IDocumentOpener> documentOpenerFactory)
        {
            s_Logger.Info("Connecting");
            _dte = dte;
            _dte2 = (DTE2)dte;
            _addInInstance = addInInstance;
            _serviceProvider = new ServiceProvider(_dte2);
            _serviceSource = new ServiceSource(_serviceProvider);
            var filePath = InitializeDatabaseFile();
            _instanceManager = new InstanceManager(_instanceId);
            _documentStore = new DocumentStore(_instanceManager, filePath, _instanceId);
            _solutionEventWatcher= new SolutionEventWatcher(_serviceSource);
            var tabConnectionHelper = new TabConnectionHelper(_documentStore, databaseConnectionCreator, connectionInfoUtils, windowConnector);
            _tabWatcher = new TabWatcher(_serviceSource, _documentStore, _options,
                vsTextViewUtils, connectionInfoRetriever, _dte, !_licence.Enabled, connectionInfoUtils, tabConnectionHelper);
            _tabCreator = new TabCreator(_documentStore, documentOpenerFactory.Invoke(_serviceSource, _tabWatcher), _tabWatcher, _options);
            _tabWatcher.TabReconnected += OnTabReconnected;
            _tabWatcher.AllTabsRestored += OnAllTabsRestored;
            _solutionEventWatcher.BeforeCloseSolution += _tabWatcher.SolutionClosing;
            _licence.LicenseChanged += LicenceOnLicenseChanged;

            _popupDisplayer = new TabHistoryPopupDisplayer(_options, _documentStore, _tabWatcher, _tabCreator, _keyboardFocusController);
        }

        private string InitializeDatabaseFile()
        {
            var folder = StorageFolders.GetOptionsFolderPath();

            // Initialize the database file
            if(!string.IsNullOrEmpty(_options.DatabaseFilePath))
            {
                if(!Directory.Exists(Path.GetDirectoryName(_options.DatabaseFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_options.DatabaseFilePath));
                }
                return _options.DatabaseFilePath;
            }

            if(!Directory.Exists(folder))
            {
                s_Logger.Info("Creating directory " + folder);
                Directory.CreateDirectory(folder);
            }

            var filePath = Path.Combine(folder, "SavedTabs.db");

            if(!File.Exists(filePath))
            {
                // We didn't used to store the SavedTabs.db in the QueryHistory folder
                // We've had a few reports of it not existing because of that, so then if there's one in the old location copy it over
                // There's most likely a better way to understand how the db is being installed, so this wasn't overthought...
                var previousVersionPath = Path.Combine(StorageFolders.GetPreviousVersionOptionsFolderPath(), "SavedTabs.db");
                if(File.Exists(previousVersionPath))
                {
                    File.Copy(previousVersionPath, filePath, true);
                }
            }
            return filePath;
        }

        /// <summary>
        /// When the shell is initialized we should setup our menu's and restore last session if possible
        /// </summary>
        /// <param name="colorRetriever">The object that can give us colorings for open tabs if we're going to restore them.</param>
        public void OnShellInitialized(ITabHistoryColorer colorRetriever)
        {
            s_Logger.Info("OnShellInitialized");
            _tabColorer = colorRetriever;
            if (_licence.Enabled)
            {
                ShowToolbar();
                RestoreTabsOnStartup();
                _options.LastRunWasLicensed = true;
                return;
            }
            
            if (_options.LastRunWasLicensed)
            {
                s_Logger.Warn("First unlicenced run, doing last time restore");
                RestoreTabsOnStartup();
                _documentStore.MarkAllDocumentsClosed();
                _options.LastRunWasLicensed = false;
            }
            else
            {
                s_Logger.Warn("Not running due to being unlicenced");
            }
        }

        private void RestoreTabsOnStartup()
        {
            var commandLineParser = new SsmsCommandLineParser(_dte.CommandLineArguments);
            if(commandLineParser.WasOpenedWithSpecificQuery())
            {
                s_Logger.Info("Ssms was opened with a specific query - don't restore tabs");
                _tabCreator.MarkTabsToReopenAsClosed();
                OnAllTabsRestored(this, new AllTabsRestoredEventArgs());
                return;
            }
            
            if(_options.OpenTabsOnStartup && _options.Enabled)
            {
                _tabCreator.ReloadOpenTabs();
            }
            else
            {
                _tabCreator.MarkTabsToReopenAsClosed();
                OnAllTabsRestored(this, new AllTabsRestoredEventArgs());
            }
        }

        private void ShowToolbar()
        {
            // Create the commands
            _commandHandler.CreateCommands(_addInInstance, ShowRecentlyClosedTabs, ShowOpenTabs);
        }

        /// <summary>
        /// Shows the most recently closed tabs.
        /// </summary>
        public void ShowRecentlyClosedTabs()
        {
            _popupDisplayer.ShowRecentlyClosedTabs(_tabColorer);
        }

        /// <summary>
        /// Shows the open tabs
        /// </summary>
        public void ShowOpenTabs()
        {
            _popupDisplayer.ShowOpenTabs(_tabColorer);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // Unsubscribe the event
            if (_solutionEventWatcher != null)
            {
                _solutionEventWatcher.BeforeCloseSolution -= _tabWatcher.SolutionClosing;
                _solutionEventWatcher.Dispose();
            }
            
            _tabWatcher?.Dispose();
            _documentStore?.Dispose();
            _instanceManager?.Dispose();
            try
            {
                _licence.LicenseChanged -= LicenceOnLicenseChanged;
            }
            catch (Exception e)
            {
                s_Logger.Error("Error unsubscribing from the licensed changed event", e);
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Occurs when a tab is reconnected to a database connection.
        /// </summary>
        public event Action TabReconnected;

        private void OnTabReconnected()
        {
            // Notifying the main container that we need to reload the options. This is a workaround: we are doing it outside of the
            // mutex, so The main SSMSPlus object won't be able to overwrite what we write in the options.
            TabReconnected?.Invoke();
        }

        /// <inheritdoc />
        /// <summary>
        /// Occurs when all document windows have been restored.
        /// </summary>
        public event EventHandler<AllTabsRestoredEventArgs> AllTabsRestored;

        private void OnAllTabsRestored(object sender, AllTabsRestoredEventArgs eventArgs)
        {
            AllTabsRestored?.Invoke(this, eventArgs);
        }

        private void LicenceOnLicenseChanged()
        {
            if(_licence.Enabled)
            {
                ShowToolbar();
            }
        }

        private readonly string _instanceId = Guid.NewGuid().ToString("D");

        private static readonly ILog s_Logger = LogService.GetLogger(typeof(Initialization));

        private readonly ITabMagicOptions _options;
        private readonly ILicence _licence;
        private readonly IWpfKeyboardFocusController _keyboardFocusController;
        private readonly ITabHistoryCommandHandler _commandHandler;
        private DTE _dte;
        private DTE2 _dte2;
        private ITabWatcher _tabWatcher;
        private ITabCreator _tabCreator;
        private DocumentStore _documentStore;
        private SolutionEventWatcher _solutionEventWatcher;
        private InstanceManager _instanceManager;
        private ServiceSource _serviceSource;
        private ServiceProvider _serviceProvider;
        private ITabHistoryColorer _tabColorer;
        private TabHistoryPopupDisplayer _popupDisplayer;
        private AddIn _addInInstance;
    }
}
