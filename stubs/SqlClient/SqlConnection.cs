// Stand-in for SQL Server's client SqlConnection: SQL Server cannot run here, so every call is handed
// on to MySqlConnector's MySqlConnection against MariaDB. The session runs in sql_mode MSSQL so that
// the given SQL's [bracket] names parse.
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection : DbConnection
    {
        private const string MssqlMode = "SET SESSION sql_mode = CONCAT(@@SESSION.sql_mode, ',MSSQL')";

        internal readonly MySqlConnection Inner;

        public SqlConnection(string connectionString)
        {
            // Parsed here so that a malformed string throws from the constructor, as SQL Server's does.
            new MySqlConnectionStringBuilder(connectionString);
            Inner = new MySqlConnection(connectionString);
        }

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            Inner.Open();
            using (var cmd = new MySqlCommand(MssqlMode, Inner)) { cmd.ExecuteNonQuery(); }
        }

        public override void Close() { Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Inner.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
