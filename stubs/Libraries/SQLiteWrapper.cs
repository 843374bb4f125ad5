// Stand-in for the maker's SQLite wrapper: hands every call on to Mono.Data.Sqlite.
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace ZalriLio.SQLiteWrapper
{
    public sealed class SQLiteConnectionWrapper : IDisposable
    {
        private readonly SqliteConnection _connection;

        public SQLiteConnectionWrapper(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
        }

        public int DefaultTimeout
        {
            get => _connection.DefaultTimeout;
            set => _connection.DefaultTimeout = value;
        }

        public void Open() => _connection.Open();

        public SQLiteCommandWrapper CreateCommand() => new SQLiteCommandWrapper(_connection.CreateCommand());

        public IDbTransaction BeginTransaction() => _connection.BeginTransaction();

        public IDbTransaction BeginTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);

        public void Dispose() => _connection.Dispose();
    }

    public sealed class SQLiteCommandWrapper : IDisposable
    {
        private readonly SqliteCommand _command;

        internal SQLiteCommandWrapper(SqliteCommand command)
        {
            _command = command;
            Parameters = new SQLiteParameterCollectionWrapper(command.Parameters);
        }

        public string CommandText
        {
            get => _command.CommandText;
            set => _command.CommandText = value;
        }

        public SQLiteParameterCollectionWrapper Parameters { get; }

        public object ExecuteScalar() => _command.ExecuteScalar();

        public int ExecuteNonQuery() => _command.ExecuteNonQuery();

        public IDataReader ExecuteReader() => _command.ExecuteReader();

        public void Dispose() => _command.Dispose();
    }

    public sealed class SQLiteParameterCollectionWrapper
    {
        private readonly SqliteParameterCollection _parameters;

        internal SQLiteParameterCollectionWrapper(SqliteParameterCollection parameters)
        {
            _parameters = parameters;
        }

        public IDbDataParameter Add(string name, DbType type) => _parameters.Add(name, type);

        public void Add(SQLiteParameterWrapper parameter) => _parameters.Add(parameter.Parameter);

        public void Clear() => _parameters.Clear();
    }

    public sealed class SQLiteParameterWrapper
    {
        public SQLiteParameterWrapper(string name, object value)
        {
            Parameter = new SqliteParameter(name, value);
        }

        internal SqliteParameter Parameter { get; }
    }
}
