// Stand-in for Enterprise Library Data's Database (Microsoft.Practices.EnterpriseLibrary.Data), which NuGet
// does not serve: the members SmartMIS calls, working over the ADO.NET provider that the connection string names.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        /// <summary>
        /// The library's Database is abstract, and its constructor rejects an empty connection
        /// string or a null factory. This one is built directly and checks neither, so a null
        /// factory fails only at first use.
        /// </summary>
        public Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public DbConnection CreateConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(query, CommandType.Text);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(storedProcedureName, CommandType.StoredProcedure);
        }

        /// <summary>
        /// The library caches each procedure's derived parameters after the first call. Here they
        /// are derived again on every call, over a connection opened for just that step.
        /// </summary>
        public DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            DbCommand command = GetStoredProcCommand(storedProcedureName);
            DiscoverParameters(command);
            DbParameter[] valueParameters = command.Parameters.Cast<DbParameter>()
                .Where(p => p.Direction != ParameterDirection.ReturnValue).ToArray();
            if (valueParameters.Length != parameterValues.Length)
                throw new InvalidOperationException("The number of parameters does not match number of values for stored procedure.");
            for (int i = 0; i < valueParameters.Length; i++)
                valueParameters[i].Value = parameterValues[i] ?? DBNull.Value;
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = OpenConnection(command))
                return command.ExecuteScalar();
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = OpenConnection(command))
                return command.ExecuteNonQuery();
        }

        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            DataSet dataSet = new DataSet();
            using (DbConnection connection = OpenConnection(command))
            using (DbDataAdapter adapter = factory.CreateDataAdapter())
            {
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        private DbCommand CreateCommand(string text, CommandType type)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = text;
            command.CommandType = type;
            return command;
        }

        private DbConnection OpenConnection(DbCommand command)
        {
            DbConnection connection = CreateConnection();
            connection.Open();
            command.Connection = connection;
            return connection;
        }

        // As the real library does, the procedure's parameters come from the provider's command builder.
        private void DiscoverParameters(DbCommand command)
        {
            Type builderType = factory.CreateCommandBuilder().GetType();
            var derive = builderType.GetMethod("DeriveParameters", new[] { command.GetType() });
            if (derive == null)
                throw new NotSupportedException(builderType.Name + " cannot derive a procedure's parameters.");
            using (DbConnection connection = OpenConnection(command))
            {
                try { derive.Invoke(null, new object[] { command }); }
                catch (System.Reflection.TargetInvocationException ex) { throw ex.InnerException; }
            }
            command.Connection = null;
        }
    }
}
