// Stand-in for SQL Server's ADO.NET provider: connection, command, transaction, data adapter and command builder
// over a SQLite file (Mono.Data.Sqlite); the connection string's Data Source names the file (|DataDirectory| allowed).
// Registered in Web.config under the invariant name SqlServerStandIn.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        public override DbCommandBuilder CreateCommandBuilder() { return new StandInCommandBuilder(); }
    }

    public sealed class StandInConnection : DbConnection
    {
        string connectionString = "";
        internal SqliteConnection Inner;

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        public string FilePath
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object source;
                if (!builder.TryGetValue("Data Source", out source)) throw new InvalidOperationException("The connection string names no Data Source.");
                string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                return Path.GetFullPath(((string)source).Replace("|DataDirectory|", dataDirectory.TrimEnd('/') + "/"));
            }
        }

        public override string Database { get { return Path.GetFileNameWithoutExtension(FilePath); } }
        public override string DataSource { get { return FilePath; } }
        /// <summary>
        /// A fixed version string, where SqlConnection.ServerVersion reports the server it is
        /// connected to.
        /// </summary>
        public override string ServerVersion { get { return "11.00.0000"; } }
        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

        /// <summary>
        /// Always throws, where SqlConnection.ChangeDatabase switches the open connection to the
        /// named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        /// <summary>
        /// Opening again just makes a new Inner, where SqlConnection.Open throws
        /// InvalidOperationException on a connection that is already open.
        /// </summary>
        public override void Open()
        {
            Engine.Register();
            Inner = new SqliteConnection("Data Source=" + FilePath + ";Default Timeout=30");
            Inner.Open();
        }

        public override void Close()
        {
            if (Inner != null) Inner.Dispose();
            Inner = null;
        }

        // A transaction that has run nothing holds no lock (BEGIN DEFERRED).
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The requested level is ignored and ReadCommitted always used, and a closed
            // connection is not checked for; SqlConnection.BeginTransaction applies the level it
            // is given and throws InvalidOperationException when closed.
            return new StandInTransaction(this, Inner.BeginTransaction(IsolationLevel.ReadCommitted));
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection connection;
        internal readonly SqliteTransaction Inner;

        public StandInTransaction(StandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return IsolationLevel.ReadCommitted; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public sealed class StandInCommand : DbCommand
    {
        readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        /// <summary>
        /// Defaults to 0 and is never applied, where SqlCommand's timeout defaults to 30 seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        public Engine Run()
        {
            var connection = Connection as StandInConnection;
            if (connection == null || connection.Inner == null)
                throw new InvalidOperationException("The command requires an open and available Connection.");
            var transaction = Transaction as StandInTransaction;
            var engine = new Engine(connection.Inner, transaction == null ? null : transaction.Inner);
            engine.Execute(CommandText ?? "", CommandType, Parameters);
            return engine;
        }

        public override int ExecuteNonQuery() { return Run().RowsAffected; }

        public override object ExecuteScalar()
        {
            DataTable first = Run().Results.FirstOrDefault();
            return first != null && first.Rows.Count > 0 && first.Columns.Count > 0 ? first.Rows[0][0] : null;
        }

        /// <summary>
        /// Behavior flags such as CloseConnection or SingleRow are ignored, where SqlCommand
        /// honours them.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var results = Run().Results;
            return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] { new DataTable() });
        }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    public sealed class StandInCommandBuilder : DbCommandBuilder
    {
        // A procedure's parameters from its definition, as SqlCommandBuilder.DeriveParameters lists them.
        public static void DeriveParameters(StandInCommand command)
        {
            if (command.CommandType != CommandType.StoredProcedure)
                throw new InvalidOperationException("DeriveParameters only supports CommandType.StoredProcedure.");
            var connection = (StandInConnection)command.Connection;
            Module m = new Engine(connection.Inner, null).LoadModule(command.CommandText.Trim(), "PROCEDURE");
            command.Parameters.Clear();
            command.Parameters.Add(new StandInParameter("@RETURN_VALUE", DbType.Int32, ParameterDirection.ReturnValue));
            foreach (Module.Param p in m.Params)
                command.Parameters.Add(new StandInParameter(p.Name, Engine.DbTypeOf(p.Type), p.Output ? ParameterDirection.InputOutput : ParameterDirection.Input));
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
