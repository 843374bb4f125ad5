/*
 * Brings the tab history SQLite database from a stored schema version up to version 4 inside one
 * serializable transaction. The migrations needed for the starting version run in order on one
 * shared command, then older document versions are pruned and the stored version number is set,
 * and only after all three steps is the transaction committed. When the starting version already
 * equals 4, nothing runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZalriLio.SQLiteWrapper;
using ZalriLio.SQLQueryKeeper.Database.Upgrades;

namespace ZalriLio.SQLQueryKeeper.Database
{
    internal sealed class SchemaUpgrader
    {
        private static readonly log4net.ILog s_Logger = ZalriLio.SqlPrompt.Core.Logging.LogService.GetLogger(typeof (SchemaUpgrader));
        private readonly SQLiteConnectionWrapper _connection;

        private const int CurrentSchemaVersion = 4;

        public SchemaUpgrader(SQLiteConnectionWrapper connection)
        {
            _connection = connection;
        }

        public void UpgradeToLatestVersionFrom(long fromVersion)
        {
            if (fromVersion == CurrentSchemaVersion)
                return;

            using (var transaction = _connection.BeginTransaction(IsolationLevel.Serializable))
            {
                RunSchemaMigration(fromVersion);
                // A failure here is logged and swallowed, so the migrations and the version update
                // still commit.
                RemoveDuplicateEntries();
                UpdateVersionNumber();
                transaction.Commit();
            }
        }

        private void RunSchemaMigration(long fromVersion)
        {
            var requiredMigrations = GetRequiredMigrations(fromVersion);
            using(var command = _connection.CreateCommand())
            {
                foreach (var migration in requiredMigrations)
                {
                    migration.Run(command);
                }
            }
        }

        private static IEnumerable<Migration> GetRequiredMigrations(long fromVersion)
        {
            // Each check falls through to the next, so migrations run oldest first: from 0 all
            // four run, from 2 only Version3 and Version4, and from 4 or more none.
            if (fromVersion == 0) yield return new Upgrades.Version1();
            if (fromVersion <= 1) yield return new Upgrades.Version2();
            if (fromVersion <= 2) yield return new Upgrades.Version3();
            if (fromVersion <= 3) yield return new Upgrades.Version4();
        }

        private void RemoveDuplicateEntries()
        {
            try
            {
                using (var command = _connection.CreateCommand())
                {
                    // The subquery keeps the row with the highest DocumentVersionId for each
                    // document and deletes every other version; versions whose DocumentId has no
                    // Document row drop out of the join and are kept.
                    command.CommandText = @"
DELETE
FROM DocumentVersion
WHERE DocumentVersionID IN
(SELECT dv.DocumentVersionId
    FROM DocumentVersion dv
    INNER JOIN document d ON d.DocumentId = dv.DocumentId
    WHERE dv.DocumentVersionID !=
        (SELECT max(dv2.DocumentVersionID)
        FROM DocumentVersion dv2
        WHERE dv2.DocumentId = dv.DocumentId))";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                s_Logger.Warn("Failed cleaning up duplicate entries in the tab history database", ex);
            }
        }

        private void UpdateVersionNumber()
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = String.Format("UPDATE DatabaseVersion SET Version = {0}", CurrentSchemaVersion);
                command.ExecuteNonQuery();
            }
        }
    }
}
