/*
 * Stores saved query tabs in a SQLite database, with one Document row per tab and one
 * DocumentVersion row holding its latest contents and connection info. The constructor opens the
 * connection and brings the schema up to date while holding a named mutex; after that, each public
 * method runs its own commands on that one connection. A document's OpenState is 0 for closed, 1
 * for open in the instance recorded in ActiveInstance, and 2 for closed but due to be reopened.
 * CreateDocument, MarkDocumentOpen, MarkDocumentClosed and MarkDocumentToReopen move a row between
 * these states. GetDocumentsToOpen and FindDocuments read rows back as DocumentSnapshot objects,
 * whose contents are fetched on demand through this store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using log4net;
using ZalriLio.SQLQueryKeeper.Database;
using ZalriLio.SQLQueryKeeper.Interfaces;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SQLiteWrapper;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// In-memory copy of one Document row joined with its version's connection info; contents are
    /// not held but fetched on each GetContents call.
    /// </summary>
    public sealed class DocumentSnapshot
    {
        /// <summary>
        /// Stored as a document's contents in place of text that is too large; both queries that
        /// return snapshots skip versions whose contents equal this value.
        /// </summary>
        public const string LargeDocumentContents = "-- DocumentTooLarge";

        private readonly IDocumentContentsRetriever _contentsRetriever;
        /// <summary>
        /// Raw OpenState value from the database: 0 closed, 1 open, 2 marked to reopen.
        /// </summary>
        private int _openState;

        public long DocumentId { get; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public bool IsUserChosenPath { get; }
        public DateTime LastClosed { get; }
        public string ConnectionString { get; }
        public string ActiveInstance { get; }
        public bool Starred { get; private set; }

        public DocumentSnapshot(IDocumentContentsRetriever contentsRetriever,
                                long documentId,
                                string name,
                                string path,
                                bool isUserChosenPath,
                                DateTime lastClosed,
                                string connectionString,
                                string activeInstance,
                                bool starred,
                                int openState)
        {
            _contentsRetriever = contentsRetriever;
            DocumentId = documentId;
            Name = name;
            Path = path;
            IsUserChosenPath = isUserChosenPath;
            LastClosed = lastClosed;
            ConnectionString = connectionString;
            ActiveInstance = activeInstance;
            Starred = starred;
            _openState = openState;
        }

        /// <summary>
        /// Setting true stores 1 and false stores 0, so a snapshot read with state 2 loses that
        /// state once set.
        /// </summary>
        public bool IsOpen
        {
            get => RepresentsOpenState(_openState);
            set => _openState = value ? 1 : 0;
        }

        /// <summary>
        /// Only state 1 counts as open; 2 (to reopen) and 0 are both reported as not open.
        /// </summary>
        internal static bool RepresentsOpenState(int state)
        {
            return state == 1;
        }

        public string GetContents()
        {
            return _contentsRetriever.GetContents(DocumentId);
        }

        /// <summary>
        /// Changes only this snapshot; the database row is changed separately through
        /// RenameDocument.
        /// </summary>
        public void Rename(string name,
                           string path)
        {
            Name = name;
            Path = path;
        }

        public void ToggleStarredState()
        {
            Starred = !Starred;
        }
    }

    public class DocumentStore : IDocumentStore, IDocumentContentsRetriever
    {
        /// <summary>
        /// The database path is put into this template as-is; New=False means an existing file is
        /// expected rather than a fresh one being created.
        /// </summary>
        private const string c_ConnectionStringTemplate = "Data Source={0};Version=3;New=False;Compress=True;";
        private readonly IInstanceManager _instanceManager;
        private readonly string _instanceId;
        private readonly SQLiteConnectionWrapper _databaseConnection;
        private static readonly ILog s_Logger = LogService.GetLogger(typeof(DocumentStore));

        public DocumentStore(IInstanceManager instanceManager, string databasePath, string instanceId)
        {
            _instanceManager = instanceManager;
            _instanceId = instanceId;
            var connectionString = string.Format(c_ConnectionStringTemplate, databasePath);
            _databaseConnection = new SQLiteConnectionWrapper(connectionString);
            _databaseConnection.DefaultTimeout = 60;
            _databaseConnection.Open();
            // The schema check and upgrade run while holding the lock taken here, released when
            // the using block ends.
            var mutex = new MutexWrapper("ZalriLio.SQLQueryKeeper.DocumentStore.Mutex");
            using (mutex.Take("DocumentStore ctor"))
            {
                InitializeDatabase();
            }
        }

        /// <summary>
        /// Works out which schema version the file has and hands it to SchemaUpgrader, so the file
        /// can start empty or at any older version.
        /// </summary>
        private void InitializeDatabase()
        {
            var version = GetCurrentDatabaseVersion();
            var schemaUpgrader = new SchemaUpgrader(_databaseConnection);
            schemaUpgrader.UpgradeToLatestVersionFrom(version);
        }

        /// <summary>
        /// Version is derived from what exists: no Document table gives 0, a Document table without
        /// a DatabaseVersion table gives 1, otherwise the stored Version value is used.
        /// </summary>
        private long GetCurrentDatabaseVersion()
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='Document';";
                var documentTableExists = ((long) command.ExecuteScalar()) == 1;
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='DatabaseVersion';";
                var versionTableExists = ((long)command.ExecuteScalar()) == 1;

                if (!documentTableExists)
                {
                    return 0;
                }
                if (!versionTableExists)
                {
                    return 1;
                }

                command.CommandText = "SELECT Version from DatabaseVersion";
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Looks up the first document stored under this exact path; if one exists it is claimed
        /// for this instance with OpenState 1, otherwise documentId stays 0 and false is returned.
        /// </summary>
        public bool TryOpenDocument(string path, out long documentId)
        {
            documentId = 0;
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT DocumentId from Document where Path=@Path";
                command.Parameters.Add("@Path", DbType.String).Value = path;
                var result = command.ExecuteScalar();
                // ExecuteScalar gives null when no row matches.
                if (result == null) return false;
                documentId = (long)result;
                MarkDocumentOpen(documentId);
                return true;
            }
        }

        /// <summary>
        /// Inserts the Document row and its first version in one transaction, so a failure in
        /// either step rolls both back and rethrows, leaving no Document row without contents.
        /// </summary>
        public long CreateDocument(string name, string path, bool isUserChosenPath, string initialContent)
        {
            using (var transaction = _databaseConnection.BeginTransaction())
            {
                long newDocumentId;
                try
                {
                    using (var command = _databaseConnection.CreateCommand())
                    {
                        // LastClosed is written as 0, which DocumentSnapshotFromReader turns into
                        // the current time.
                        command.CommandText = @"
INSERT INTO Document (Name, Path, IsUserChosenPath, OpenState, LastClosed, ActiveInstance)
VALUES (@Name,
        @Path,
        @IsUserChosenPath,
        @OpenState,
        0,
        @ActiveInstance)";
                        command.Parameters.Add("@Name", DbType.String).Value = name;
                        command.Parameters.Add("@Path", DbType.String).Value = path;
                        command.Parameters.Add("@IsUserChosenPath", DbType.Boolean).Value = isUserChosenPath;
                        command.Parameters.Add("@OpenState", DbType.Boolean).Value = true;
                        command.Parameters.Add("@ActiveInstance", DbType.String).Value = _instanceId;
                        command.ExecuteNonQuery();
                        // last_insert_rowid reads the id from this same connection, so it is the
                        // row just inserted.
                        command.CommandText = "SELECT last_insert_rowid()";
                        command.Parameters.Clear();
                        newDocumentId = (long) command.ExecuteScalar();
                    }
                    SaveDocumentVersion(newDocumentId, SaveReason.InitialOpen, initialContent, null);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
                return newDocumentId;
            }
        }

        /// <summary>
        /// Keeps a single version row per document: an existing row is overwritten, otherwise one
        /// is inserted. A null connectionInfoString keeps the saved one. For example, with "SELECT
        /// 1" and info A saved, a call with "SELECT 1" and null resolves the info to A, finds
        /// nothing changed and writes nothing.
        /// </summary>
        public void SaveDocumentVersion(long documentId, SaveReason saveReason, string contents, string connectionInfoString)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = @"
SELECT Contents,
    ConnectionInfo
FROM DocumentVersion
WHERE documentId = @DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                using (var reader = command.ExecuteReader())
                {
                    var exists = reader.Read();
                    if (exists)
                    {
                        var savedContents = reader.GetValue(reader.GetOrdinal("Contents")) != DBNull.Value ? reader.GetString(reader.GetOrdinal("Contents")) : null;
                        var savedConnectionInfoString = reader.GetValue(reader.GetOrdinal("ConnectionInfo")) != DBNull.Value ? reader.GetString(reader.GetOrdinal("ConnectionInfo")) : null;
                        connectionInfoString = connectionInfoString ?? savedConnectionInfoString;
                        // A saved NULL contents never matches, so such a row is always rewritten.
                        if (savedContents != null && savedContents == contents && savedConnectionInfoString == connectionInfoString)
                        {
                            return; //nothing has changed since last save so don't write the same data again
                        }
                    }

                    // The reader is closed here so the same command object can run the write
                    // below.
                    reader.Dispose();

                    if (exists)
                    {
                        command.CommandText = @"
UPDATE DocumentVersion
SET DateSaved = @DateSaved,
    SaveReason = @SaveReason,
    Contents = @Contents,
    ConnectionInfo = @ConnectionInfo
WHERE DocumentId = @DocumentId";
                    }
                    else
                    {
                        command.CommandText = @"
INSERT INTO DocumentVersion (DocumentId, DateSaved, SaveReason, Contents, ConnectionInfo)
VALUES (@DocumentId,
        @DateSaved,
        @SaveReason,
        @Contents,
        @ConnectionInfo)";
                    }
                    command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                    // DateSaved is a UTC file time; FindDocuments sorts open documents by it.
                    command.Parameters.Add("@DateSaved", DbType.Int64).Value = DateTime.UtcNow.ToFileTimeUtc();
                    command.Parameters.Add("@SaveReason", DbType.String).Value = saveReason.ToString();
                    command.Parameters.Add("@Contents", DbType.String).Value = contents;
                    command.Parameters.Add("@ConnectionInfo", DbType.String).Value = connectionInfoString;
                    command.ExecuteNonQuery();
                }
            }
        }

        public void MarkAsStarred(long documentId)
        {
            SetStarredState(documentId, true);
        }

        public void MarkAsUnstarred(long documentId)
        {
            SetStarredState(documentId, false);
        }

        /// <summary>
        /// Changes only the database row; userChosenPath defaults to true when the caller gives no
        /// value.
        /// </summary>
        public void RenameDocument(long documentId, string newName, string newPath, bool userChosenPath = true)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Document SET Name=@Name, Path=@Path, IsUserChosenPath=@IsUserChosenPath WHERE DocumentId=@DocumentId";
                command.Parameters.Add("@Name", DbType.String).Value = newName;
                command.Parameters.Add("@Path", DbType.String).Value = newPath;
                command.Parameters.Add("@IsUserChosenPath", DbType.Boolean).Value = userChosenPath;
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Version rows are deleted before the Document row, both in one transaction.
        /// </summary>
        public void RemoveDocument(long documentId)
        {
            using (var transaction = _databaseConnection.BeginTransaction())
            {
                using (var command = _databaseConnection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM DocumentVersion WHERE DocumentId=@DocumentId";
                    command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                    command.ExecuteNonQuery();
                    command.CommandText = "DELETE FROM Document WHERE DocumentId=@DocumentId";
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Uses the given document's LastClosed as the cutoff and deletes every unstarred document
        /// not open (state 0 or 2) closed strictly earlier, then any version rows left without a
        /// document. The given document itself is kept because its LastClosed is not less than
        /// itself.
        /// </summary>
        public void RemoveDocumentsOlderThan(long documentId)
        {
            using (var transaction = _databaseConnection.BeginTransaction())
            {
                using (var command = _databaseConnection.CreateCommand())
                {
                    command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                    command.CommandText = "SELECT d.LastClosed FROM document d WHERE DocumentID=@DocumentId";

                    var lastClosedDateTime = command.ExecuteScalar();
                    command.Parameters.Add("@DeleteDate", DbType.Int64).Value = lastClosedDateTime;

                    command.CommandText = "DELETE FROM Document WHERE OpenState != 1 AND LastClosed < @DeleteDate AND Starred == 0";
                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE FROM DocumentVersion WHERE NOT EXISTS" +
                                          "(SELECT 1 FROM Document d WHERE d.DocumentId = DocumentVersion.DocumentId)";

                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }

            // VACUUM runs after the commit because SQLite cannot vacuum inside a transaction; a
            // failure here is only logged, as the deletions are already committed.
            try
            {
                using (var command = _databaseConnection.CreateCommand())
                {
                    command.CommandText = "vacuum";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                s_Logger.Warn("Failed running vacuum command to free unused space", e);
            }
        }

        /// <summary>
        /// Counts every version row across all documents.
        /// </summary>
        internal long GetDocumentVersionsCount()
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(1) FROM DocumentVersion";
                return (long) command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Yields documents marked open or to reopen that have real contents, skipping those
        /// claimed by an instance that is still running. Each distinct ActiveInstance is checked
        /// once and cached, so ten rows from instance X ask the instance manager once. The method
        /// is lazy: nothing runs until the result is enumerated.
        /// </summary>
        public IEnumerable<DocumentSnapshot> GetDocumentsToOpen()
        {
            var instanceIsRunningCache = new Dictionary<string, bool>();
            var documentSnapshots = QueryGetDocumentSnapshots(string.Format(@"
SELECT d.DocumentId,
       d.Name,
       d.Path,
       d.IsUserchosenPath,
       d.OpenState,
       d.ActiveInstance,
       d.LastClosed,
       d.Starred,
       dv.ConnectionInfo
FROM document d
JOIN documentversion dv ON d.documentId = dv.documentId
WHERE (d.OpenState = 1
       OR d.OpenState = 2) 
       AND dv.Contents != ''
       AND dv.Contents != '{0}'",
                                                          DocumentSnapshot.LargeDocumentContents
                                                    )
                                                );
            foreach (var documentSnapshot in documentSnapshots)
            {
                if (documentSnapshot.ActiveInstance == null)
                {
                    yield return documentSnapshot;
                }
                else
                {
                    if (!instanceIsRunningCache.ContainsKey(documentSnapshot.ActiveInstance))
                    {
                        instanceIsRunningCache[documentSnapshot.ActiveInstance] =
                            _instanceManager.IsInstanceRunning(documentSnapshot.ActiveInstance);
                    }
                    var instanceIsRunning = instanceIsRunningCache[documentSnapshot.ActiveInstance];
                    if (!instanceIsRunning)
                    {
                        yield return documentSnapshot;
                    }
                }
            }
        }

        /// <summary>
        /// Lazy: the command and reader stay open while the caller enumerates and are disposed when
        /// enumeration ends or the enumerator is disposed.
        /// </summary>
        private IEnumerable<DocumentSnapshot> QueryGetDocumentSnapshots(string query, params SQLiteParameterWrapper[] parameters)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = query;
                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
                using (var documentReader = command.ExecuteReader())
                {
                    while (documentReader.Read())
                    {
                        yield return DocumentSnapshotFromReader(documentReader);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one row into a snapshot; NULL ConnectionInfo and ActiveInstance become null.
        /// </summary>
        private DocumentSnapshot DocumentSnapshotFromReader(IDataReader documentReader)
        {
            var documentId = documentReader.GetInt32(documentReader.GetOrdinal("DocumentId"));
            var name = documentReader.GetString(documentReader.GetOrdinal("Name"));
            var path = documentReader.GetString(documentReader.GetOrdinal("Path"));
            var isUserChosenPath = documentReader.GetBoolean(documentReader.GetOrdinal("IsUserChosenPath"));
            var openState = documentReader.GetInt32(documentReader.GetOrdinal("OpenState"));
            var lastClosed = documentReader.GetInt64(documentReader.GetOrdinal("LastClosed"));
            // A stored LastClosed of 0, or a document in state 1, is reported as closed now; for
            // example an open document whose stored LastClosed is old still gets the current UTC
            // time.
            var lastClosedDateTime = lastClosed == 0 || DocumentSnapshot.RepresentsOpenState(openState) ? DateTime.UtcNow : DateTime.FromFileTimeUtc(lastClosed);
            var connectionString = documentReader.GetValue(documentReader.GetOrdinal("ConnectionInfo")) != DBNull.Value ? documentReader.GetString(documentReader.GetOrdinal("ConnectionInfo")) : null;
            var activeInstance = documentReader.GetValue(documentReader.GetOrdinal("ActiveInstance")) != DBNull.Value ? documentReader.GetString(documentReader.GetOrdinal("ActiveInstance")) : null;
            var starred = documentReader.GetBoolean(documentReader.GetOrdinal("Starred"));
            return new DocumentSnapshot(this, documentId, name, path, isUserChosenPath, lastClosedDateTime, connectionString, activeInstance, starred, openState);
        }

        /// <summary>
        /// Marks the document closed (0), stamps LastClosed and frees it from any instance; such
        /// rows are returned by FindDocuments but not by GetDocumentsToOpen.
        /// </summary>
        public void MarkDocumentClosed(long documentId)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Document SET OpenState=0, LastClosed=@LastClosed, ActiveInstance=NULL WHERE DocumentId=@DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                command.Parameters.Add("@LastClosed", DbType.Int64).Value = DateTime.UtcNow.ToFileTimeUtc();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same as MarkDocumentClosed except the state is 2, which GetDocumentsToOpen picks up so
        /// the tab is restored later.
        /// </summary>
        public void MarkDocumentToReopen(long documentId)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Document SET OpenState=2, LastClosed=@LastClosed, ActiveInstance=NULL WHERE DocumentId=@DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                command.Parameters.Add("@LastClosed", DbType.Int64).Value = DateTime.UtcNow.ToFileTimeUtc();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Claims the document for this instance; LastClosed is left unchanged.
        /// </summary>
        public void MarkDocumentOpen(long documentId)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Document SET OpenState=1, ActiveInstance=@ActiveInstance WHERE DocumentId=@DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                command.Parameters.Add("@ActiveInstance", DbType.String).Value = _instanceId;
                command.ExecuteNonQuery();
            }
        }

        private void SetStarredState(long documentId, bool starred)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Document SET Starred=@Starred WHERE DocumentId=@DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                command.Parameters.Add("@Starred", DbType.String).Value = starred ? 1 : 0;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Affects every document not already closed, including state 2 and documents of other
        /// instances; ActiveInstance is left as it was.
        /// </summary>
        public void MarkAllDocumentsClosed()
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Document SET OpenState=0, LastClosed=@LastClosed WHERE OpenState!=0";
                command.Parameters.Add("@LastClosed", DbType.Int64).Value = DateTime.UtcNow.ToFileTimeUtc();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Any exception while closing the connection is swallowed, so Dispose does not throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _databaseConnection.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns this instance's open documents plus closed or to-reopen documents with real
        /// contents, optionally filtered. An empty or null toFind adds no filter; otherwise the
        /// text is matched anywhere in contents or name. Open documents come first, newest save
        /// first, then the rest by most recent LastClosed.
        /// </summary>
        public IEnumerable<DocumentSnapshot> FindDocuments(string toFind = "")
        {
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat(@"SELECT d.DocumentId,
       d.Name,
       d.Path,
       d.IsUserchosenPath,
       d.OpenState,
       d.LastClosed,
       d.ActiveInstance,
       d.Starred,
       dv.ConnectionInfo
FROM document d
JOIN documentversion dv ON d.documentId = dv.documentId
WHERE ((d.OpenState = 1
        AND d.ActiveInstance=@ActiveInstance)
       OR ((d.OpenState = 0
            OR d.OpenState = 2)
           AND (dv.Contents IS NOT NULL
                AND dv.Contents != ''
                AND dv.Contents != '{0}')))",
                DocumentSnapshot.LargeDocumentContents);

            var parameters = new List<SQLiteParameterWrapper> { new SQLiteParameterWrapper("@ActiveInstance", _instanceId) };
            if (!string.IsNullOrEmpty(toFind))
            {
                // The doubled backslash in C# gives a single backslash as the LIKE escape
                // character.
                queryBuilder.Append(" AND (dv.contents LIKE @ToFind ESCAPE '\\' OR d.Name LIKE @ToFind ESCAPE '\\')");
                parameters.Add(new SQLiteParameterWrapper("@ToFind", "%" + SanetizeStringForLIKE(toFind) + "%"));
            }

            queryBuilder.Append(" ORDER BY OpenState = 1 DESC, CASE OpenState WHEN 1 THEN DateSaved ELSE LastClosed END DESC");
            return QueryGetDocumentSnapshots(queryBuilder.ToString(), parameters.ToArray());
        }

        /// <summary>
        /// Escapes LIKE wildcards with backslashes. Backslash is replaced first so the escapes
        /// added afterwards are not doubled; for example 50%_x becomes 50\%\_x.
        /// </summary>
        private string SanetizeStringForLIKE(string toFind)
        {
            return toFind.Replace("\\", "\\\\")
                         .Replace("%", "\\%")
                         .Replace("_", "\\_");
        }

        /// <summary>
        /// Returns null when the document has no version row or its contents are NULL.
        /// </summary>
        public string GetContents(long documentId)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT Contents FROM DocumentVersion WHERE DocumentId = @DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Returns null when there is no version row or no connection info saved.
        /// </summary>
        public string GetConnectionString(long documentId)
        {
            using (var command = _databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT ConnectionInfo FROM DocumentVersion WHERE documentId = @DocumentId";
                command.Parameters.Add("@DocumentId", DbType.Int64).Value = documentId;
                return command.ExecuteScalar() as string;
            }
        }
    }
}
