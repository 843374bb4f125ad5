/*
 * Declares the contracts between the add-in's parts: hooks into the IDE shell and solution events,
 * tab restoring, reconnection and watching, the document store and its content lookup, conversion
 * of connection info, and the command pattern used by the tab history commands. The command
 * handlers in the Commands namespace implement the command contracts, and IInitializer ties
 * several of the others together by receiving them in one Initialize call. Nested namespaces group
 * the command, store and view model contracts.
 */
using System;
using System.Data;
using System.Xml;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLQueryKeeper.UI.ViewModels;
using Window = EnvDTE.Window;

namespace ZalriLio.SQLQueryKeeper
{
    public interface IServiceSource
    {
        /// <summary>
        /// The cookie returned here is the value UnadviseSolutionEvents takes to stop the
        /// notifications.
        /// </summary>
        void AdviseSolutionEvents(IVsSolutionEvents vsSolutionEvents, out uint cookie);
        void UnadviseSolutionEvents(uint cookie);
        int GetExternalFilesProject(out IVsProject vsProject);
        IVsShell Shell { get; }
    }

    public interface IShellWrapper
    {
        IVsTextView GetTextView(IVsWindowFrame windowFrame);
        IVsWindowFrame GetWindowFrame(string filePath);
        IVsUIHierarchy GetWindowHierarchy(string filePath);
    }

    public interface ITabMagicConnect
    {
        event Action TabReconnected;
        event EventHandler<AllTabsRestoredEventArgs> AllTabsRestored;
        void Initialize(DTE dte, AddIn addInInstance);
        void OnStartupComplete(ITabHistoryColorer colorRetriever);
        void Uninitialize();
        void OnBeginShutdown();
        void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled);
        void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText);
        void ShowRecentlyClosedTabs();
        void ShowOpenTabs();
    }

    public interface IDocumentOpener
    {
        void OpenDocumentDisconnected(DocumentSnapshot document);
    }

    public interface ITabCreator
    {
        void OpenDocument(DocumentSnapshot document);
        void MarkTabsToReopenAsClosed();
        void ReloadOpenTabs();
    }

    /// <summary>
    /// Returns success and a message as a tuple; the last argument caps how many connections are
    /// restored for the tab.
    /// </summary>
    public interface ITabConnectionHelper
    {
        (bool Success, string Message) TryReconnectTab(long documentId, Document document, int maximumNumberOfConnectionsToRestore);
    }

    public interface ITabWatcher : IDisposable
    {
        void SaveActiveDocument();
        void RenameDocument(DocumentSnapshot document, string newName);
        void CloseDocument(DocumentSnapshot document);
        void WriteStarredState(DocumentSnapshot document);
        Document GetDocument(long documentId);
        bool ReopeningTabs { get; set; }
        /// <summary>
        /// The default of Int32.MaxValue leaves the number of connections restored per tab
        /// effectively unlimited.
        /// </summary>
        void ReconnectTabs(long[] documentIds, int maximumNumberOfConnectionsToRestorePerTab = Int32.MaxValue);
        void BeforeOpenDocument(DocumentSnapshot document);
        event Action TabReconnected;
        event EventHandler<AllTabsRestoredEventArgs> AllTabsRestored;
        void SolutionClosing();
    }

    /// <summary>
    /// Each reason has an explicit number, so its value stays fixed even if members are reordered.
    /// </summary>
    public enum SaveReason
    {
        DocumentClosed = 1,
        DocumentSaved = 2,
        QueryExecuted = 3,
        InitialOpen = 4,
        TabLostFocus = 5,
        SaveRequested = 6,
        StarredStateChanged = 7,
    }

    namespace Commands
    {
        /// <summary>
        /// Extending IDTCommandTarget lets a handler itself receive the IDE's Exec and QueryStatus
        /// calls; CreateCommands supplies the actions its commands run.
        /// </summary>
        public interface ITabHistoryCommandHandler : IDisposable, IDTCommandTarget
        {
            void CreateCommands(AddIn addInInstance, Action showRecentlyClosedTabs, Action showOpenTabs);
        }

        /// <summary>
        /// CommandName is the suffix that, after the add-in's ProgID and a dot, forms the full name
        /// the handler matches; Exec and QueryStatus take the same arguments as IDTCommandTarget.
        /// </summary>
        public interface ICommand : IDisposable
        {
            string CommandName { get; }
            void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText);
            void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled);
        }
    }

    namespace Interfaces
    {
        public interface IInstanceManager
        {
            bool IsInstanceRunning(string otherInstanceId);
        }

        /// <summary>
        /// Documents are addressed by the long ID returned from CreateDocument or TryOpenDocument.
        /// </summary>
        public interface IDocumentStore
        {
            bool TryOpenDocument(string path, out long documentId);
            void MarkDocumentClosed(long documentId);
            void MarkDocumentOpen(long documentId);
            string GetConnectionString(long documentId);

            long CreateDocument(string name, string path, bool isUserChosenPath, string initialContent);
            void RenameDocument(long documentId, string newName, string newPath, bool userChosenPath = true);
            void RemoveDocument(long documentId);
            void MarkDocumentToReopen(long documentId);
            void SaveDocumentVersion(long documentId, SaveReason saveReason, string contents, string connectionInfoString);
            void MarkAsStarred(long documentId);
            void MarkAsUnstarred(long documentId);
        }

        public interface IDocumentContentsRetriever
        {
            string GetContents(long documentId);
        }

        public interface ISolutionEventWatcher
        {
            event Action BeforeCloseSolution;
        }
    }

    namespace UI.ViewModels
    {
        public interface IScriptViewModel
        {
            string FileName { get; }
            string ScriptText { get; }
            string LastClosed { get; }
            bool IsOpen { get; }
            bool Starred { get; }
            string ServerDisplayName { get; }
            string Database { get; }
            string ConnectionColor { get; }
            string ConnectionName { get; }
            /// <summary>
            /// This is the WPF command interface, not the Commands.ICommand declared in this file.
            /// </summary>
            System.Windows.Input.ICommand CloseCommand { get; }
            string GroupingKey { get; }
        }
    }

    public interface IConnectionInfoUtils
    {
        /// <summary>
        /// Converts between a connection string and the UI connection group info, in both
        /// directions.
        /// </summary>
        ZalrilioUIConnectionGroupInfo FromConnectionString(string connectionString);
        string ToConnectionString(ZalrilioUIConnectionGroupInfo connectionInfo);
    }

    public interface IUIConnectionInfoStreamReaderWriter
    {
        ZalrilioUIConnectionInfo LoadFromStream(XmlReader reader);
        void SaveToStream(ZalrilioUIConnectionInfo connectionInfo, XmlWriter writer, bool saveName);
    }

    public interface IConnectionInfoRetriever
    {
        ZalrilioUIConnectionGroupInfo GetConnectionInfo(IVsTextView textView);
    }

    public interface IPasswordPopulator
    {
        void PopulatePassword(ZalrilioUIConnectionInfo connectionInfo);
    }

    public interface IDatabaseConnectionCreator
    {
        IDbConnection GetConnectionFrom(ZalrilioUIConnectionInfo info);
    }

    public interface IVsTextViewUtils
    {
        IVsTextView GetIVsTextView(string documentFullName);
        bool IsDocumentTooLarge(IVsTextView textView);
        string GetDocumentText(IVsTextView textView);
        IVsUIHierarchy GetHierarchy(string documentFullName);
    }

    /// <summary>
    /// Reports the outcome as a tuple of a success flag and a message.
    /// </summary>
    public interface IWindowConnector
    {
        (bool Success, string Message) Connect(Window window, ZalrilioUIConnectionGroupInfo connectionInfo, IDbConnection connection);
    }

    public interface IInitializer : IDisposable
    {
        /// <summary>
        /// The last argument is a factory rather than an opener, so the opener is built from
        /// whichever service source and tab watcher the implementation passes to it.
        /// </summary>
        void Initialize(DTE dte, AddIn addInInstance
            , IConnectionInfoUtils connectionInfoUtils
            , IConnectionInfoRetriever connectionInfoRetriever
            , IVsTextViewUtils vsTextViewUtils
            , IDatabaseConnectionCreator databaseConnectionCreator
            , IWindowConnector windowConnector
            , Func<IServiceSource, ITabWatcher, IDocumentOpener> documentOpenerFactory);

        void OnShellInitialized(ITabHistoryColorer colorRetriever);
        void ShowRecentlyClosedTabs();
        void ShowOpenTabs();

        event Action TabReconnected;
        event EventHandler<AllTabsRestoredEventArgs> AllTabsRestored;
    }
}
