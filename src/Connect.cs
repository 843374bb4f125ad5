/*
 * Wires an add-in host to the tab-history features by handing lifecycle calls, command routing and
 * event subscriptions to injected collaborators. The constructor stores those collaborators, marks
 * the options as supported and builds its own connection-info and text-view helpers. Initialize
 * then passes every collaborator to the initializer in one call, and OnStartupComplete forwards
 * the colorer to the initializer's OnShellInitialized. Teardown is split: Uninitialize disposes
 * the initializer and OnBeginShutdown disposes the command handler. Connect holds no tab state of
 * its own; the initializer and command handler own it.
 */
using System;
using EnvDTE;
using EnvDTE80;
using log4net;
using ZalriLio.SQLQueryKeeper.Commands;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SqlPrompt.Core.Logging;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Abstract with a protected constructor, so a subclass must supply every dependency; the class
    /// adds no members for subclasses to override.
    /// </summary>
    public abstract class Connect : ITabMagicConnect
    {
        private readonly IInitializer _initialization;
        private readonly ITabHistoryCommandHandler _commandHandler;
        private readonly IConnectionInfoRetriever _connectionInfoRetriever;
        private readonly IDatabaseConnectionCreator _databaseConnectionCreator;
        private readonly IWindowConnector _windowConnector;
        /// <summary>
        /// Connect never invokes this factory itself; it only passes it on to the initializer in
        /// Initialize.
        /// </summary>
        private readonly Func<IServiceSource, ITabWatcher, IDocumentOpener> _documentOpenerFactory;
        private readonly IVsTextViewUtils _vsTextViewUtils;
        private readonly IConnectionInfoUtils _connectionInfoUtils;
        private static readonly ILog s_Logger = LogService.GetLogger(typeof(Connect));

        /// <summary>
        /// Handlers are added to and removed from the initializer's own event, so this event and
        /// AllTabsRestored are raised by the initializer, not by Connect.
        /// </summary>
        public event Action TabReconnected
        {
            add => _initialization.TabReconnected += value;
            remove => _initialization.TabReconnected -= value;
        }

        public event EventHandler<AllTabsRestoredEventArgs> AllTabsRestored
        {
            add => _initialization.AllTabsRestored += value;
            remove => _initialization.AllTabsRestored -= value;
        }

        protected Connect(ITabMagicOptions options,
                          IInitializer initializer,
                          ITabHistoryCommandHandler commandHandler,
                          IPasswordPopulator passwordPopulator,
                          IConnectionInfoRetriever connectionInfoRetriever,
                          IDatabaseConnectionCreator databaseConnectionCreator,
                          IUIConnectionInfoStreamReaderWriter readerWriter,
                          IWindowConnector windowConnector,
                          IShellWrapper shellWrapper,
                          Func<IServiceSource, ITabWatcher, IDocumentOpener> documentOpenerFactory)
        {
            s_Logger.Info("ctor started");

            // Setting Supported is a side effect of construction and happens before any dependency
            // is stored.
            options.Supported = true;

            _initialization = initializer;
            _commandHandler = commandHandler;
            _connectionInfoRetriever = connectionInfoRetriever;
            _databaseConnectionCreator = databaseConnectionCreator;
            _windowConnector = windowConnector;
            _documentOpenerFactory = documentOpenerFactory;

            // These two helpers are built here rather than injected. MaximumQuerySize is read once
            // at this point and handed to VsTextViewUtils.
            _connectionInfoUtils = new UIConnectionInfoUtils(readerWriter, passwordPopulator);
            _vsTextViewUtils = new VsTextViewUtils(shellWrapper, options.MaximumQuerySize);

            s_Logger.Info("ctor complete");
        }

        public void Initialize(DTE dte, AddIn addInInstance)
        {
            s_Logger.Info("Initialize started");

            // Connect keeps no reference to dte or addInInstance; only the initializer receives
            // them, together with the helpers built in the constructor.
            _initialization.Initialize(dte,
                                       addInInstance,
                                       _connectionInfoUtils,
                                       _connectionInfoRetriever,
                                       _vsTextViewUtils,
                                       _databaseConnectionCreator,
                                       _windowConnector,
                                       _documentOpenerFactory);

            s_Logger.Info("Initialize complete");
        }

        public void OnStartupComplete(ITabHistoryColorer colorRetriever)
        {
            s_Logger.Info("OnStartupComplete started");
            _initialization.OnShellInitialized(colorRetriever);
            s_Logger.Info("OnStartupComplete complete");
        }

        public void Uninitialize()
        {
            s_Logger.Info("Uninitialize");
            // This disposes only the initializer; the command handler is released separately in
            // OnBeginShutdown, so both methods must be called for a full teardown.
            _initialization.Dispose();
        }

        public void OnBeginShutdown()
        {
            s_Logger.Info("OnBeginShutdown");
            _commandHandler.Dispose();
        }

        public void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled)
        {
            // The by-ref arguments are passed straight through, so whatever the handler writes to
            // variantOut and handled reaches the caller; QueryStatus does the same for
            // statusOption and commandText.
            _commandHandler.Exec(cmdName, executeOption, ref variantIn, ref variantOut, ref handled);
        }

        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
            _commandHandler.QueryStatus(cmdName, neededText, ref statusOption, ref commandText);
        }

        public void ShowRecentlyClosedTabs()
        {
            // Both Show methods only delegate to the initializer.
            _initialization.ShowRecentlyClosedTabs();
        }

        public void ShowOpenTabs()
        {
            _initialization.ShowOpenTabs();
        }

    }
}
