/*
 * Restores the editor tabs recorded in a DocumentStore when the host starts, and reopens single
 * stored documents on request. Under a named mutex shared with MarkTabsToReopenAsClosed,
 * ReloadOpenTabs reads the documents to reopen, marks every one closed and keeps only the most
 * recent ones the options allow. Those tabs are then opened without connections while the tab
 * watcher's ReopeningTabs flag is set, and a background task reconnects them afterwards.
 * MarkTabsToReopenAsClosed clears the same list without opening anything, and OpenDocument opens
 * one snapshot the same disconnected way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting;
using ZalriLio.SQLPrompt.UsageReporting.UsageData;
using ProductUsage = ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Metadata.Options;
using Task=System.Threading.Tasks.Task;

namespace ZalriLio.SQLQueryKeeper;

public sealed class TabCreator : ITabCreator
{
    private readonly DocumentStore _documentStore;
    private readonly IDocumentOpener _documentOpener;
    private readonly ITabWatcher _tabWatcher;
    private readonly ITabMagicOptions _options;

    public TabCreator(
        DocumentStore documentStore,
        IDocumentOpener documentOpener,
        ITabWatcher tabWatcher,
        ITabMagicOptions options)
    {
        _documentStore = documentStore;
        _documentOpener = documentOpener;
        _tabWatcher = tabWatcher;
        _options = options;
    }

    private static readonly ILog s_Logger = LogService.GetLogger(typeof(TabCreator));

    public void ReloadOpenTabs()
    {
        // The mutex name is built from the class name, so this method and MarkTabsToReopenAsClosed
        // contend for the same lock.
        var mutex = new MutexWrapper(GetType().FullName + ".Mutex");
        var documentsToOpen = new List<DocumentSnapshot>();
        try
        {
            using (mutex.Take("Reload open tabs"))
            {
                var current = _documentStore.GetDocumentsToOpen().Reverse().ToList();
                // Every returned document is marked closed, not only the ones reopened below, so
                // entries beyond the restore limit leave the list for good.
                foreach (var document in current)
                {
                    _documentStore.MarkDocumentClosed(document.DocumentId);
                }

                // Reverse, take, reverse keeps the last N entries in their original order: with
                // A,B,C,D,E and a limit of 3 the result is C,D,E.
                documentsToOpen = current.Take(_options.MaximumNumberOfTabsToRestore).Reverse().ToList();
                if (documentsToOpen.Any())
                    UsageReportingService.GetUsageReporter(true).ReportProductUsage(ProductUsage.ProductUsageEventType.TabHistoryUsed);
            }
        }
        catch (TimeoutException exception)
        {
            // On timeout the method carries on with the list as built so far, empty if the
            // exception came before it was assigned, and still starts the reconnect task.
            s_Logger.Warn("Unable to retrieve tabs to reopen", exception);
        }
        try
        {
            // ReopeningTabs stays set for the whole opening loop and is cleared in finally even if
            // the loop throws.
            _tabWatcher.ReopeningTabs = true;
            foreach (var document in documentsToOpen)
            {
                try
                {
                    _documentOpener.OpenDocumentDisconnected(document);
                }
                catch (Exception exception)
                {
                    // A failed document is logged and skipped; the log shows its path only when
                    // the user chose it, otherwise an ID_ prefixed identifier.
                    s_Logger.WarnFormat("Failed to open document {0}: {1}", document.IsUserChosenPath? document.Path : "ID_" + document.DocumentId, exception);
                }
            }
        }
        finally
        {
            _tabWatcher.ReopeningTabs = false;
        }
        s_Logger.Debug("Attempting to reconnect tabs");
        Task.Factory.StartNew(() =>
            {
                try
                {
                    // Reconnection runs off the calling thread and is capped per tab by the
                    // options; exceptions are logged and reported with rate limiting instead of
                    // being lost in the task.
                    _tabWatcher.ReconnectTabs(documentsToOpen.Select(x => x.DocumentId).ToArray(), _options.MaximumNumberOfConnectionsToRestorePerTab);
                }
                catch (Exception e)
                {
                    s_Logger.Error($"Exception when attempting to reconnect tabs:\r\n{e}");
                    ErrorReporter.SendErrorWithRateLimit("Error when reconnecting tabs", e);
                }
            });
    }

    public void MarkTabsToReopenAsClosed()
    {
        try
        {
            var mutex = new MutexWrapper(GetType().FullName + ".Mutex");
            using (mutex.Take("Reload open tabs"))
            {
                var current = _documentStore.GetDocumentsToOpen().ToList();
                foreach (var document in current)
                {
                    _documentStore.MarkDocumentClosed(document.DocumentId);
                }
            }
        }
        catch (Exception exception)
        {
            s_Logger.Warn("Unable to retrieve tabs to reopen", exception);
        }
    }

    public void OpenDocument(DocumentSnapshot document)
    {
        _documentOpener.OpenDocumentDisconnected(document);
        // Unlike ReloadOpenTabs, reconnection here has no cap, and an exception from this task is
        // not caught by this method.
        Task.Factory.StartNew(() => _tabWatcher.ReconnectTabs(new[] {document.DocumentId}, int.MaxValue));
    }
}
