/*
 * Defines schema migrations as ordered lists of SQL statements that Run executes one after another
 * on a command supplied by the caller. Each subclass sets its statements in its constructor:
 * Version1 creates the document and version tables, and the later classes add columns, tables and
 * indexes in the order SchemaUpgrader applies them.
 */
using System.Collections.Generic;
using ZalriLio.SQLiteWrapper;

namespace ZalriLio.SQLQueryKeeper.Database.Upgrades
{
    internal abstract class Migration
    {
        protected IEnumerable<string> Queries;

        public void Run(SQLiteCommandWrapper command)
        {
            // A migration whose constructor left Queries null runs no statements.
            if (Queries != null)
            {
                foreach (var query in Queries)
                {
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    internal sealed class Version1 : Migration
    {
        public Version1()
        {
            Queries = new[]
            {
                "CREATE TABLE Document ( DocumentId INTEGER PRIMARY KEY, Name TEXT, Path TEXT, IsUserChosenPath BOOLEAN,  IsOpen BOOLEAN, LastClosed INTEGER );",

                "CREATE TABLE DocumentVersion ( DocumentVersionId INTEGER PRIMARY KEY, DocumentId INTEGER REFERENCES Document(DocumentId), DateSaved INTEGER, SaveReason TEXT, Contents TEXT )",
            };
        }
    }

    internal sealed class Version2 : Migration
    {
        public Version2()
        {
            // Each INSERT with EXCEPT adds a row of 0 only when the table holds no such row, so
            // each new single-row table starts with one value; DatabaseVersion starts at 0 and is
            // overwritten by the upgrader afterwards.
            Queries = new[]
            {
                "ALTER TABLE DocumentVersion ADD COLUMN ConnectionInfo TEXT",

                "CREATE TABLE VacuumLog ( LastVacuum integer )",
                "INSERT INTO vacuumlog (LastVacuum) SELECT 0 EXCEPT SELECT 0 FROM VacuumLog",

                "CREATE TABLE Configuration (name nvarchar(255) primary key, value nvarchar(255) )",

                "CREATE INDEX RecentlyClosed ON Document (IsOpen, LastClosed)",
                "CREATE INDEX MostRecentVersion ON DocumentVersion (DocumentId, DocumentVersionId)",

                "CREATE TABLE DatabaseVersion ( Version integer )",
                "INSERT INTO DatabaseVersion (Version) SELECT 0 EXCEPT SELECT 0 FROM DatabaseVersion",
            };
        }
    }

    internal sealed class Version3 : Migration
    {
        public Version3()
        {
            // OpenState is filled from IsOpen so existing documents carry their open state into
            // the new column.
            Queries = new[]
                          {
                              @"ALTER TABLE Document ADD COLUMN ActiveInstance VARCHAR(40);",
                              @"ALTER TABLE Document ADD COLUMN OpenState INTEGER",
                              @"UPDATE Document SET OpenState = IsOpen"
                          };
        }
    }
    
    internal sealed class Version4 : Migration
    {
        public Version4()
        {
            Queries = new []
            {
                @"ALTER TABLE Document ADD COLUMN Starred BOOLEAN DEFAULT 0"
            };
        }
    }
}
