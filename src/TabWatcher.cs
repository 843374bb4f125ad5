/*
 * Mirrors SQL editor tabs in the host's DTE into a document store. Supported documents are tracked
 * in a map from the live DTE Document to an OpenDocument that holds the store id and text view.
 * Editor events (focus loss, query execution, save, close) write the current text and serialized
 * connection as new versions. Restoring takes two calls: BeforeOpenDocument queues a snapshot,
 * then the next DocumentOpened fills the new tab and links it to the snapshot's existing id.
 * ReconnectTabs and the power-resume handler reopen connections through the connection helper,
 * raising TabReconnected per tab and AllTabsRestored once at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EnvDTE;
using log4net;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Win32;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting;
using ZalriLio.SQLQueryKeeper.Interfaces;

namespace ZalriLio.SQLQueryKeeper
{
  public sealed partial class TabWatcher : ITabWatcher, IDisposable
  {
    /// <summary>
    /// Used only by HasProjectOwner; when it is null, no document counts as having a project owner.
    /// </summary>
    private readonly ServiceSource _serviceSource;

    private readonly IDocumentStore _store;

    private readonly ITabMagicOptions _options;

    private readonly IVsTextViewUtils _textViewUtils;

    private readonly IConnectionInfoRetriever _connectionInfoRetriever;

    private readonly DTE _dte;

    /// <summary>
    /// When true, only queued snapshots are tracked: other opened documents, query runs, saves and
    /// document-close events are not recorded.
    /// </summary>
    private readonly bool _onlyHelpWithOpeningTabs;

    private readonly IConnectionInfoUtils _uiConnectionInfoUtils;

    private readonly ITabConnectionHelper _tabConnectionHelper;

    /// <summary>
    /// The set of tracked tabs, keyed by live DTE document. Writes and the copies taken by
    /// ReconnectTabs and the power-resume worker lock on the map itself, because the worker runs on
    /// a thread-pool thread.
    /// </summary>
    private readonly Dictionary<Document, OpenDocument> _documentIdMap;

    private readonly DocumentEvents _documentEvent;

    private readonly CommandEvents _queryExecuteEvent;

    private readonly WindowEvents _windowEvents;

    private readonly SolutionEvents _solutionEvents;

    /// <summary>
    /// Last window reported by WindowActivated; SaveActiveDocument stores this window's document.
    /// </summary>
    private Window _activeWindow;

    /// <summary>
    /// Set by BeforeOpenDocument and reset by the next DocumentOpened for a supported document with
    /// a text view. While set, that open is handled as a restore rather than as a new document.
    /// Only one can be pending: a second BeforeOpenDocument call replaces the first.
    /// </summary>
    private DocumentSnapshot _documentToBeOpened;

    /// <summary>
    /// Set by SolutionClosing and cleared when a solution opens. While true, WindowClosing does
    /// nothing and DocumentClosing may mark tabs to reopen instead of closed.
    /// </summary>
    private bool _closingApplication;

    private static readonly ILog s_Logger = LogService.GetLogger(typeof(TabWatcher));
    /// <summary>
    /// While true, StoreDocument writes nothing, so text being put into restored tabs is not saved
    /// as new versions.
    /// </summary>
    public bool ReopeningTabs
    {
      get;
      set;
    }

    /// <summary>
    /// Raised after each id that ReconnectTabs handles without an exception, whether or not the
    /// reconnect succeeded.
    /// </summary>
    public event Action TabReconnected;

    /// <summary>
    /// Raised exactly once per ReconnectTabs call that passes the option checks, even when an error
    /// ends the loop early.
    /// </summary>
    public event EventHandler<AllTabsRestoredEventArgs> AllTabsRestored;
    /// <summary>
    /// Reacts only to a resume. It queues the work on the thread pool and reconnects every tracked
    /// tab with no connection cap.
    /// </summary>
    private void PowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
    {
      if (!_options.Enabled)
      {
        return;
      }
      if (!_options.ReconnectTabs)
      {
        return;
      }
      ThreadPool.QueueUserWorkItem(delegate
      {
        try
        {
          if (powerModeChangedEventArgs.Mode == PowerModes.Resume)
          {
            s_Logger.Info("Attempting to reconnect after power resume");
            long[] documentIds;
            // The ids are copied under the lock so the map can change while the slow reconnects
            // run.
            lock (_documentIdMap) documentIds = (from documentPair in _documentIdMap
                                                 select documentPair.Value.DocumentId).ToArray();
            ReconnectTabs(documentIds, int.MaxValue);
          }
        }
        catch (Exception exception)
        {
          ErrorReporter.SendErrorWithoutRateLimit("Error occured while reconnecting tabs after power resume", exception);
          s_Logger.Error("Error occured while reconnecting tabs after power resume", exception);
        }
      });
    }
    /// <summary>
    /// Ids with no tracked document are recorded as failed attempts rather than skipped. Each
    /// attempt is timed separately with the restarted stopwatch. An exception for one id is
    /// reported and the loop goes on, but that id gets no ConnectionAttemptInfo and no
    /// TabReconnected. Example: ids {5, 9} where only 5 is open gives two attempts, the helper's
    /// result for 5 and (false, "Document not found for id") for 9.
    /// </summary>
    public void ReconnectTabs(long[] documentIds, int maxConnections = int.MaxValue)
    {
      if (!_options.Enabled)
      {
        return;
      }
      if (!_options.ReconnectTabs)
      {
        return;
      }
      List<ConnectionAttemptInfo> connectionAttempts = new List<ConnectionAttemptInfo>();
      try
      {
        Dictionary<long, Document> documentsById;
        // The id-to-document lookup is built once under the lock. Two entries sharing an id make
        // ToDictionary throw, which lands in the outer catch.
        lock (_documentIdMap) documentsById = _documentIdMap.ToDictionary(x => x.Value.DocumentId, x => x.Key);
        Stopwatch stopwatch = new Stopwatch();
        foreach (long documentId in documentIds)
        {
          try
          {
            bool isSuccess;
            string message;
            stopwatch.Restart();
            if (!documentsById.TryGetValue(documentId, out var document))
            {
              isSuccess = false;
              message = "Document not found for id";
            }
            else
            {
              (isSuccess, message) = _tabConnectionHelper.TryReconnectTab(documentId, document, maxConnections);
            }
            if (!isSuccess)
            {
              s_Logger.Debug("Tab not reconnected for reason: " + message);
            }
            connectionAttempts.Add(new ConnectionAttemptInfo
            {
              IsSuccess = isSuccess,
              TimeTaken = stopwatch.Elapsed,
              Message = message
            });
            OnTabReconnected();
          }
          catch (Exception ex)
          {
            string caption = $"Failed to reconnect document (Id = {documentId})";
            ErrorReporter.SendErrorWithoutRateLimit(caption, ex);
            s_Logger.Info(caption);
          }
        }
      }
      catch (Exception exception)
      {
        ErrorReporter.SendErrorWithoutRateLimit("An error occurred while reconnecting tabs", exception);
        s_Logger.Error("An error occurred while reconnecting tabs", exception);
      }
      finally
      {
        // AllTabsRestored is raised from finally, so listeners get the attempts gathered so far
        // even after an outer failure.
        AllTabsRestoredEventArgs eventArgs = new AllTabsRestoredEventArgs
        {
          ConnectionAttempts = connectionAttempts
        };
        OnAllTabsRestored(eventArgs);
      }
    }
    /// <summary>
    /// Accepts only documents whose language is SQL, that have a selection and that have a
    /// non-empty full path. An exception from any DTE property counts as unsupported.
    /// </summary>
    private bool IsSupportedDocument(Document document)
    {
      try
      {
        if (document == null)
        {
          return false;
        }
        return document.Language == "SQL" && document.Selection != null && !string.IsNullOrEmpty(document.FullName);
      }
      catch
      {
        return false;
      }
    }
    private void SolutionEventsOnBeforeClosing()
    {
      if (_options.Enabled)
      {
        EditorAboutToClose();
      }
    }
    private void SolutionEventsOpened()
    {
      _closingApplication = false;
    }
    public void SolutionClosing()
    {
      s_Logger.Info("Shutting down solution");
      _closingApplication = true;
    }
    /// <summary>
    /// With OpenTabsOnStartup on, it marks as saved every tracked document that is not at a
    /// user-chosen path, has no project owner and is not too large. When the DTE's FileName is
    /// empty, it also marks the solution as saved, ignoring any failure.
    /// </summary>
    private void EditorAboutToClose()
    {
      ErrorReporting.DoWithErrorReporting(delegate
      {
        s_Logger.Info("Editor about to close");
        if (_options.OpenTabsOnStartup)
        {
          foreach (KeyValuePair<Document, OpenDocument> item in _documentIdMap)
          {
            if (!IsUserChosenPath(item.Key) && !item.Value.HasProjectOwner && !item.Value.IsDocumentTooLarge)
            {
              item.Key.Saved = true;
            }
          }
          try
          {
            if (_dte.FileName == "")
            {
              _dte.Solution.Saved = true;
            }
          }
          catch
          {
          }
        }
      });
    }
    /// <summary>
    /// Stores the active window's document only if it is tracked. Errors are reported and logged,
    /// not thrown.
    /// </summary>
    public void SaveActiveDocument()
    {
      try
      {
        if (_activeWindow?.Document != null && _documentIdMap.ContainsKey(_activeWindow.Document))
        {
          StoreDocument(_activeWindow.Document, SaveReason.SaveRequested);
        }
      }
      catch (Exception exception)
      {
        ErrorReporter.SendErrorWithoutRateLimit("Failed to save active document", exception);
        s_Logger.Error("Failed to save active document", exception);
      }
    }
    /// <summary>
    /// DocumentClosing runs first, so the text is stored and the store state updated before the tab
    /// is closed without saving. A snapshot that matches no tracked tab does nothing, because
    /// FindPairForSnapshot then returns a default pair whose Key is null.
    /// </summary>
    public void CloseDocument(DocumentSnapshot snapshot)
    {
      try
      {
        KeyValuePair<Document, OpenDocument> pair = FindPairForSnapshot(snapshot);
        if (pair.Key != null)
        {
          DocumentClosing(pair.Key);
          pair.Key.Close(vsSaveChanges.vsSaveChangesNo);
        }
      }
      catch (Exception exception)
      {
        ErrorReporter.SendErrorWithoutRateLimit("Error while trying to close document", exception);
        s_Logger.Error("Error while trying to close document", exception);
      }
    }
    private KeyValuePair<Document, OpenDocument> FindPairForSnapshot(DocumentSnapshot snapshot)
    {
      return _documentIdMap.FirstOrDefault(x => x.Value.DocumentId == snapshot.DocumentId);
    }
    /// <summary>
    /// If the snapshot's path ends in its name, the file on disk is renamed within its directory
    /// before the store is updated. For example, path q\a.sql with name a.sql and new name b.sql
    /// moves the file to q\b.sql. Otherwise only the store entry is renamed and the path stays as
    /// it is. If the store update fails, a moved file is moved back and the exception is rethrown.
    /// </summary>
    public void RenameDocument(DocumentSnapshot snapshot, string newName)
    {
      bool isFile = Path.GetFileName(snapshot.Path) == snapshot.Name;
      string path = snapshot.Path;
      if (isFile)
      {
        try
        {
          path = Path.Combine(Path.GetDirectoryName(snapshot.Path), newName);
          File.Move(snapshot.Path, path);
        }
        catch (Exception exception)
        {
          string message = "Failed to rename '" + snapshot.Path + "' to '" + path + "'";
          ErrorReporter.SendErrorWithoutRateLimit(message, exception);
          s_Logger.Error(message, exception);
          // Rethrowing here leaves the store and the snapshot untouched.
          throw;
        }
      }
      try
      {
        _store.RenameDocument(snapshot.DocumentId, newName, path, isFile);
        snapshot.Rename(newName, path);
      }
      catch (Exception)
      {
        s_Logger.Error("Failed to save rename to database...");
        if (isFile)
        {
          s_Logger.Warn("Reverting rename of '" + snapshot.Path + "' to '" + newName);
          File.Move(path, snapshot.Path);
        }
        throw;
      }
    }
    /// <summary>
    /// Writes the snapshot's current Starred flag to the store.
    /// </summary>
    public void WriteStarredState(DocumentSnapshot document)
    {
      if (document.Starred)
      {
        _store.MarkAsStarred(document.DocumentId);
      }
      else
      {
        _store.MarkAsUnstarred(document.DocumentId);
      }
    }
    /// <summary>
    /// The window losing focus has its tracked document stored with TabLostFocus. _activeWindow is
    /// updated even when the new window holds no document.
    /// </summary>
    private void WindowActivated(Window gotFocus, Window lostFocus)
    {
      if (!_options.Enabled)
      {
        return;
      }
      ErrorReporting.DoWithErrorReporting(delegate
      {
        _activeWindow = gotFocus;
        string lostFocusCaption = lostFocus != null ? lostFocus.Caption : "<nothing>";
        string gotFocusCaption = gotFocus != null ? gotFocus.Caption : "<nothing>";
        s_Logger.DebugFormat("Activation changed from {0} to {1}", lostFocusCaption, gotFocusCaption);
        if (lostFocus != null)
        {
          s_Logger.Debug("Document losing focus");
        }
        if (gotFocus != null)
        {
          s_Logger.Debug("Document gaining focus");
        }
        if (lostFocus != null && lostFocus.Document != null && _documentIdMap.ContainsKey(lostFocus.Document))
        {
          StoreDocument(lostFocus.Document, SaveReason.TabLostFocus);
        }
      });
    }
    private void DocumentOpened(Document document)
    {
      if (!_options.Enabled)
      {
        return;
      }
      ErrorReporting.DoWithErrorReporting(delegate
      {
        if (IsSupportedDocument(document))
        {
          s_Logger.Info("Document opened");
          IVsTextView textView = _textViewUtils.GetIVsTextView(document.FullName);
          bool hasProjectOwner = HasProjectOwner(document);
          if (textView == null)
          {
            s_Logger.Info("Document has no IVsTextView");
          }
          else
          {
            // Restore path: the queued snapshot's contents are put into the new tab, which is then
            // tracked under the snapshot's existing id.
            if (_documentToBeOpened != null)
            {
              try
              {
                TextDocument parent = ((TextSelection)document.Selection).Parent;
                EditPoint editPoint = parent.CreateEditPoint(parent.StartPoint);
                // A too-large document is read as empty, so any differing contents replace the
                // whole text and the tab is then handled as blank.
                string currentText = _textViewUtils.IsDocumentTooLarge(textView) ? string.Empty : editPoint.GetText(parent.EndPoint);
                string contents = _documentToBeOpened.GetContents();
                // When the text already matches, nothing is replaced and the document keeps its
                // dirty state.
                if (currentText != contents)
                {
                  editPoint.ReplaceText(parent.EndPoint, contents, 0);
                  // Only a tab that was blank is marked saved and has its undo history reset, so
                  // undo cannot take it back to empty.
                  if (string.IsNullOrEmpty(currentText))
                  {
                    document.Saved = true;
                    try
                    {
                      ClearUndoBuffer(textView);
                    }
                    catch (Exception ex)
                    {
                      s_Logger.Warn("Clearing undo buffer on tab restore", ex);
                    }
                  }
                }
                _store.MarkDocumentOpen(_documentToBeOpened.DocumentId);
                OpenDocument openDocument = new OpenDocument(_textViewUtils, _connectionInfoRetriever, _documentToBeOpened.DocumentId, textView, hasProjectOwner);
                lock (_documentIdMap) _documentIdMap.Add(document, openDocument);
              }
              finally
              {
                // Resetting in finally means a failed restore does not claim the next unrelated
                // open.
                _documentToBeOpened = null;
              }
            }
            else
            {
              // Returning here means documents opened outside a restore are not tracked.
              if (_onlyHelpWithOpeningTabs)
              {
                return;
              }
              // An existing record with the same full path reuses its id; otherwise a new record
              // is created with the current text, or with empty text when the document is too
              // large.
              if (!_store.TryOpenDocument(document.FullName, out var documentId))
              {
                bool isUserChosenPath = IsUserChosenPath(document);
                string name = GetName(document);
                string initialContent = _textViewUtils.IsDocumentTooLarge(textView) ? string.Empty : _textViewUtils.GetDocumentText(textView);
                documentId = _store.CreateDocument(name, document.FullName, isUserChosenPath, initialContent);
              }
              OpenDocument openDocument = new OpenDocument(_textViewUtils, _connectionInfoRetriever, documentId, textView, hasProjectOwner);
              lock (_documentIdMap) _documentIdMap.Add(document, openDocument);
            }
          }
        }
      });
    }
    /// <summary>
    /// The undo manager is disabled and then re-enabled, which discards its undo history.
    /// </summary>
    private static void ClearUndoBuffer(IVsTextView textView)
    {
      textView.GetBuffer(out var textLines);
      textLines.GetUndoManager(out var undoManager);
      undoManager.Enable(0);
      undoManager.Enable(1);
    }
    /// <summary>
    /// True when the document has a hierarchy other than the shell's external-files project.
    /// </summary>
    private bool HasProjectOwner(Document document)
    {
      if (_serviceSource != null)
      {
        _serviceSource.GetExternalFilesProject(out var externalFilesProject);
        IVsUIHierarchy hierarchy = _textViewUtils.GetHierarchy(document.FullName);
        return hierarchy != null && hierarchy != externalFilesProject;
      }
      return false;
    }
    /// <summary>
    /// Compares the document's name with its project item's name. Any exception, such as one raised
    /// when there is no project item, counts as user-chosen.
    /// </summary>
    private static bool IsUserChosenPath(Document document)
    {
      try
      {
        return document.Name == document.ProjectItem.Name;
      }
      catch
      {
        return true;
      }
    }
    /// <summary>
    /// Uses the project item's name when there is one, and otherwise the document's name.
    /// </summary>
    private static string GetName(Document document)
    {
      try
      {
        return document.ProjectItem != null ? document.ProjectItem.Name : document.Name;
      }
      catch
      {
        return document.Name;
      }
    }
    /// <summary>
    /// Stores the DTE's active document; StoreDocument ignores it when it is null or untracked.
    /// </summary>
    private void QueryExecuted(string guid, int id, object customin, object customout)
    {
      if (!_options.Enabled)
      {
        return;
      }
      ErrorReporting.DoWithErrorReporting(delegate
      {
        s_Logger.Info("Query executed");
        if (!_onlyHelpWithOpeningTabs)
        {
          StoreDocument(_dte.ActiveDocument, SaveReason.QueryExecuted);
        }
      });
    }
    /// <summary>
    /// After the version is stored, the store record takes the document's current name and path and
    /// is flagged as user-chosen.
    /// </summary>
    private void DocumentSaved(Document document)
    {
      if (!_options.Enabled)
      {
        return;
      }
      ErrorReporting.DoWithErrorReporting(delegate
      {
        s_Logger.Info("Document saved");
        if (!_onlyHelpWithOpeningTabs && _documentIdMap.ContainsKey(document))
        {
          StoreDocument(document, SaveReason.DocumentSaved);
          string name = GetName(document);
          _store.RenameDocument(_documentIdMap[document].DocumentId, name, document.FullName, userChosenPath: true);
        }
      });
    }
    /// <summary>
    /// Acts only on tracked documents. For supported ones it stores the text, then marks the
    /// document to reopen during application close when it has no project owner and is not too
    /// large, and marks it closed otherwise. Tracked documents that are no longer supported are
    /// dropped from the map without a store change.
    /// </summary>
    private void DocumentClosing(Document document)
    {
      if (!_options.Enabled)
      {
        return;
      }
      ErrorReporting.DoWithErrorReporting(delegate
      {
        s_Logger.Info("Document closing");
        if (!_onlyHelpWithOpeningTabs)
        {
          if (document != null && _documentIdMap.TryGetValue(document, out var value))
          {
            if (IsSupportedDocument(document))
            {
              StoreDocument(document, SaveReason.DocumentClosed);
              if (_closingApplication && _options.OpenTabsOnStartup && !value.HasProjectOwner && !value.IsDocumentTooLarge)
              {
                _store.MarkDocumentToReopen(_documentIdMap[document].DocumentId);
              }
              else
              {
                _store.MarkDocumentClosed(_documentIdMap[document].DocumentId);
              }
            }
            lock (_documentIdMap) _documentIdMap.Remove(document);
            s_Logger.Info("Closed document " + document.FullName);
          }
          else
          {
            s_Logger.Debug("...not one we were tracking");
          }
        }
      });
    }
    /// <summary>
    /// After any window closes, tracked documents with no windows left are marked closed and
    /// dropped. It does nothing while the application is closing, so it cannot replace a reopen
    /// mark set by DocumentClosing.
    /// </summary>
    private void WindowClosing(Window window)
    {
      if (!_options.Enabled || _closingApplication)
      {
        return;
      }
      ErrorReporting.DoWithErrorReporting(delegate
      {
        s_Logger.Info("Window closing");
        // The keys are copied because entries are removed inside the loop.
        foreach (Document item in _documentIdMap.Keys.ToList())
        {
          try
          {
            if (item.Windows.Count == 0)
            {
              _store.MarkDocumentClosed(_documentIdMap[item].DocumentId);
              lock (_documentIdMap) _documentIdMap.Remove(item);
              s_Logger.Info("Closed document " + item.FullName);
            }
          }
          catch (Exception exception)
          {
            s_Logger.Info("Couldn't mark document as closed", exception);
          }
        }
      });
    }
    /// <summary>
    /// Saves the current text plus the connection serialized by the connection-info utils as a new
    /// version. Null documents, untracked documents, and any call made while ReopeningTabs is set
    /// are ignored.
    /// </summary>
    private void StoreDocument(Document document, SaveReason saveReason)
    {
      if (document == null)
      {
        return;
      }
      if (ReopeningTabs)
      {
        return;
      }
      if (_documentIdMap.TryGetValue(document, out var value))
      {
        string connectionString = _uiConnectionInfoUtils.ToConnectionString(value.ConnectionInfo);
        _store.SaveDocumentVersion(value.DocumentId, saveReason, value.GetDocumentText(), connectionString);
        s_Logger.DebugFormat("Storing {0}", document.FullName);
      }
      else
      {
        s_Logger.DebugFormat("Ignoring request to store {0}", document.FullName);
      }
    }
    /// <summary>
    /// Nothing is queued if a tracked document already has the snapshot's path. Errors during that
    /// check are swallowed and the snapshot is queued anyway.
    /// </summary>
    public void BeforeOpenDocument(DocumentSnapshot document)
    {
      if (!_options.Enabled)
      {
        return;
      }
      try
      {
        if (_documentIdMap.Keys.Any(openDocInfo => openDocInfo.FullName == document.Path))
        {
          s_Logger.InfoFormat("Skipping document because it is already open: {0}", document.Path);
          return;
        }
      }
      catch
      {
      }
      _documentToBeOpened = document;
      s_Logger.InfoFormat("Trying to open document: {0}", document.Name);
    }
    /// <summary>
    /// Does a linear search by store id and throws when no tracked document has that id.
    /// </summary>
    public Document GetDocument(long documentId)
    {
      foreach (KeyValuePair<Document, OpenDocument> item in _documentIdMap)
      {
        if (item.Value.DocumentId == documentId)
        {
          return item.Key;
        }
      }
      throw new Exception("Document not found");
    }
    private void OnTabReconnected()
    {
      TabReconnected?.Invoke();
    }
    private void OnAllTabsRestored(AllTabsRestoredEventArgs eventArgs)
    {
      AllTabsRestored?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Per-tab record. Connection info and the size check are read from the text view on each
    /// access, not cached.
    /// </summary>
    private sealed class OpenDocument
    {
      private readonly IVsTextViewUtils _textViewUtils;

      private readonly IConnectionInfoRetriever _connectionInfoRetriever;

      private readonly IVsTextView _textView;

      public OpenDocument(IVsTextViewUtils textViewUtils, IConnectionInfoRetriever connectionInfoRetriever, long documentId, IVsTextView textView, bool hasProjectOwner)
      {
        _textViewUtils = textViewUtils;
        _connectionInfoRetriever = connectionInfoRetriever;
        DocumentId = documentId;
        _textView = textView;
        HasProjectOwner = hasProjectOwner;
      }

      public long DocumentId
      {
        get;
      }

      public ZalrilioUIConnectionGroupInfo ConnectionInfo
      {
        get
        {
          return _connectionInfoRetriever.GetConnectionInfo(_textView);
        }
      }

      public bool HasProjectOwner
      {
        get;
      }

      /// <summary>
      /// An exception from the size check counts as not too large.
      /// </summary>
      public bool IsDocumentTooLarge
      {
        get
        {
          try
          {
            return _textViewUtils.IsDocumentTooLarge(_textView);
          }
          catch
          {
            return false;
          }
        }
      }

      /// <summary>
      /// A too-large document yields the shared placeholder contents instead of its text.
      /// </summary>
      public string GetDocumentText()
      {
        if (!IsDocumentTooLarge)
        {
          return _textViewUtils.GetDocumentText(_textView);
        }
        return DocumentSnapshot.LargeDocumentContents;
      }
    }
  }
}
