/*
 * Connects the tab watcher to the host: the constructor stores its collaborators and subscribes
 * handlers to document opened, saved and closing events, to Query.Execute completing, to window
 * activation and closing, to solution opening and closing, and to system power mode changes.
 * Dispose detaches the same handlers from the same event objects, so it must be called once the
 * watcher is no longer wanted. The map from host documents to open-document records starts empty
 * for each watcher.
 */
using System.Collections.Generic;
using EnvDTE;
using Microsoft.Win32;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SQLQueryKeeper.Interfaces;

namespace ZalriLio.SQLQueryKeeper
{
  public sealed partial class TabWatcher
  {
    public TabWatcher(ServiceSource serviceSource, IDocumentStore store, ITabMagicOptions options,
      IVsTextViewUtils textViewUtils, IConnectionInfoRetriever connectionInfoRetriever, DTE dte, bool onlyHelpWithOpeningTabs,
      IConnectionInfoUtils uiConnectionInfoUtils, ITabConnectionHelper tabConnectionHelper)
    {
      _serviceSource = serviceSource;
      _store = store;
      _options = options;
      _textViewUtils = textViewUtils;
      _connectionInfoRetriever = connectionInfoRetriever;
      _dte = dte;
      _onlyHelpWithOpeningTabs = onlyHelpWithOpeningTabs;
      _uiConnectionInfoUtils = uiConnectionInfoUtils;
      _tabConnectionHelper = tabConnectionHelper;
      _documentIdMap = new Dictionary<Document, OpenDocument>();

      Events events = dte.Events;
      // Passing null asks for events from every document and window rather than one.
      _documentEvent = events.DocumentEvents[null];
      _documentEvent.DocumentOpened += DocumentOpened;
      _documentEvent.DocumentSaved += DocumentSaved;
      _documentEvent.DocumentClosing += DocumentClosing;
      // The Query.Execute command is looked up so its Guid and ID select the command events to
      // watch.
      Command queryExecute = dte.Commands.Item("Query.Execute");
      _queryExecuteEvent = events.CommandEvents[queryExecute.Guid, queryExecute.ID];
      _queryExecuteEvent.AfterExecute += QueryExecuted;
      _windowEvents = events.WindowEvents[null];
      _windowEvents.WindowActivated += WindowActivated;
      _windowEvents.WindowClosing += WindowClosing;
      _solutionEvents = events.SolutionEvents;
      _solutionEvents.BeforeClosing += SolutionEventsOnBeforeClosing;
      _solutionEvents.Opened += SolutionEventsOpened;
      // SystemEvents is static, so this subscription keeps the watcher alive until Dispose removes
      // it.
      SystemEvents.PowerModeChanged += PowerModeChanged;
    }

    public void Dispose()
    {
      SystemEvents.PowerModeChanged -= PowerModeChanged;
      _documentEvent.DocumentOpened -= DocumentOpened;
      _documentEvent.DocumentSaved -= DocumentSaved;
      _documentEvent.DocumentClosing -= DocumentClosing;
      _queryExecuteEvent.AfterExecute -= QueryExecuted;
      _windowEvents.WindowActivated -= WindowActivated;
      _windowEvents.WindowClosing -= WindowClosing;
      _solutionEvents.BeforeClosing -= SolutionEventsOnBeforeClosing;
      _solutionEvents.Opened -= SolutionEventsOpened;
    }
  }
}
