using System.Collections.Generic;
using System.Data;
using EnvDTE;
using ZalriLio.SQLQueryKeeper.Interfaces;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// <inheritdoc cref="ITabConnectionHelper"/>
    /// - Isolates the necessary functionality for reconnecting tabs to databases from the other classes/interfaces/static classes
    /// - Exposes an additional method to perform the connection bit when we need to do it after the intitial connection to the tab has been made
    /// </summary>
    public sealed class TabConnectionHelper : ITabConnectionHelper
    {
        private readonly IDocumentStore _store;
        private readonly IDatabaseConnectionCreator _databaseConnectionCreator;
        private readonly IConnectionInfoUtils _uiConnectionInfoUtils;
        private readonly IWindowConnector _windowConnector;
        private readonly HashSet<ZalrilioUIConnectionGroupInfo> _failedConnections;

        /// <summary>
        /// Initializes a new tab connection instance with the provided dependencies
        /// </summary> 
        /// <param name="store">Interface to the settings storage that stores the connection string of the tab being this instance is connecting</param>
        /// <param name="databaseConnectionCreator">Inteface through which we can create a database connection from the connection information</param>
        /// <param name="uiConnectionInfoUtils">IConnectionInfoUtils used to convert a previously saved connection information string, back into a ZalrilioUIConnection object</param>
        /// <param name="windowConnector">Interface to the VS Code object that gives us a way of connecting SSMS's window object to an open ADO.Net database connection</param>
        public TabConnectionHelper(IDocumentStore store, IDatabaseConnectionCreator databaseConnectionCreator, IConnectionInfoUtils uiConnectionInfoUtils, IWindowConnector windowConnector)
        {
            _store = store;
            _databaseConnectionCreator = databaseConnectionCreator;
            _uiConnectionInfoUtils = uiConnectionInfoUtils;
            _windowConnector = windowConnector;
            _failedConnections = new HashSet<ZalrilioUIConnectionGroupInfo>(new UIConnectionGroupInfoComparer());
        }

        /// <summary>
        /// Attempts to restore a previously saved database connection, using the saved connection string
        /// </summary>
        /// <param name="documentId">The ID of the document we want to restore the database connection for</param>
        /// <param name="document">The SSMS document representation of the document to restore a database connection to</param>
        /// <param name="maximumNumberOfConnectionsToRestore">The largest number of connections in a group that will be restored</param>
        /// <returns>Whether the tab was reconnected, and an error message if it was not</returns>
        public (bool Success, string Message) TryReconnectTab(long documentId, Document document, int maximumNumberOfConnectionsToRestore)
        {
            var connectionString = _store.GetConnectionString(documentId);

            var uiConnectionInfo = _uiConnectionInfoUtils.FromConnectionString(connectionString);
            if (uiConnectionInfo == null || _failedConnections.Contains(uiConnectionInfo))
            //   ^ info will be null when there was a connection to open but that other Ssms window had a connection to something else 
            //     -> we don't even try to connect in this case, let the user decide

            // ^Second part: 
            // Microsoft.Sql.DacFx.RIPFramework.ConnectionException: An exception has been raised that is likely due to a transient failure. Connection '908eb681-2e07-454e-9200-001b3e1c270e' is in a failed state.
            // -> will be thrown if this tab is among the tabs being restored after a crash, and our connection info is empty (likely as the object explorer connection closed as well)
            {
                return (false, "Skipping connection attempt due to previous failure");
            }

            if (uiConnectionInfo.Count > maximumNumberOfConnectionsToRestore)
            {   // largest multi-server query was 109 GB's and restoring this made Ssms hang for minutes
                return (false, "Skipping connection attempt due to maximum reconnection limit reached");
            }

            IDbConnection databaseConnection = null;
            if (uiConnectionInfo.Count == 1)
            {
                var connectionInfo = uiConnectionInfo[0];
                databaseConnection = _databaseConnectionCreator.GetConnectionFrom(connectionInfo);
                try
                {
                    // if we don't have a username in Azure or Agent or SQLAuth, there was a transient error that caused us to lose our connection info
                    if (string.IsNullOrEmpty(connectionInfo.UserName) && connectionInfo.AuthenticationType != 0)
                    {
                        databaseConnection.Dispose();
                        return (false, "Skipping connection attempt due to lack of username");
                    }
                    databaseConnection.Open();
                }
                catch
                {
                    try
                    {
                        // it's downright unlikely we'll ever be able to connect to the same thing without the user making any changes, so add it to the blacklist
                        _failedConnections.Add(uiConnectionInfo);
                        databaseConnection.Dispose();
                    }

                    catch { }
                    return (false, "Failed to open connection");
                }
            }

            var result = _windowConnector.Connect(document.ActiveWindow, uiConnectionInfo, databaseConnection);
            if (!result.Success)
                _failedConnections.Add(uiConnectionInfo);

            return result;
        }
    }
}
