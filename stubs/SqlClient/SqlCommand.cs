// Stand-in for SQL Server's client SqlCommand: SQL Server cannot run here, so every call is handed on
// to MySqlConnector's MySqlCommand against MariaDB. On its way it rewrites the one T-SQL-only form,
// [Col].value('(Node)[1]','type'), to CAST(fn_XmlText(ExtractValue([Col],'/Node[1]')) AS <MariaDB type>)
// (fn_XmlText, in db/config.sql, decodes the text as .value( ) does), and
// sends SqlXml and DbType.Xml values as text, text cut to its parameter's size, and a declared
// procedure parameter that is not sent as NULL.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlCommand : DbCommand
    {
        private static readonly Regex XmlValue = new Regex(
            @"(\[[^\]]+\]|\w+)\.value\(\s*'\(([^']+)\)\[1\]'\s*,\s*'([^']+)'\s*\)", RegexOptions.IgnoreCase);

        private static readonly ConcurrentDictionary<string, List<string>> ProcedureInputs =
            new ConcurrentDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        private readonly MySqlCommand mInner = new MySqlCommand();
        private SqlConnection mConnection;

        public SqlCommand()
        {
        }

        public override string CommandText
        {
            get { return mInner.CommandText; }
            set { mInner.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return mInner.CommandTimeout; }
            set { mInner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return mInner.CommandType; }
            set { mInner.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return mInner.DesignTimeVisible; }
            set { mInner.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return mInner.UpdatedRowSource; }
            set { mInner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return mConnection; }
            set
            {
                mConnection = (SqlConnection)value;
                mInner.Connection = mConnection == null ? null : mConnection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return mInner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return mInner.Transaction; }
            set { mInner.Transaction = (MySqlTransaction)value; }
        }

        public override void Cancel() { mInner.Cancel(); }
        public override void Prepare() { Prepared().Prepare(); }
        protected override DbParameter CreateDbParameter() { return mInner.CreateParameter(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Prepared().ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery() { return Prepared().ExecuteNonQuery(); }

        public override object ExecuteScalar() { return Prepared().ExecuteScalar(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { mInner.Dispose(); }
            base.Dispose(disposing);
        }

        // Rewrites the T-SQL-only .value( ) form and turns XML values into text, then hands on the command.
        private MySqlCommand Prepared()
        {
            if (mInner.CommandType == CommandType.Text && mInner.CommandText != null)
            {
                mInner.CommandText = XmlValue.Replace(mInner.CommandText, m =>
                    "CAST(fn_XmlText(ExtractValue(" + m.Groups[1].Value + ",'" + (m.Groups[2].Value.StartsWith("/") ? "" : "/")
                    + m.Groups[2].Value + "[1]')) AS " + MariaDbType(m.Groups[3].Value) + ")");
            }
            else if (mInner.CommandType == CommandType.StoredProcedure && mInner.Connection != null)
            {
                AddMissingProcedureParameters();
            }
            foreach (MySqlParameter p in mInner.Parameters)
            {
                if (p.Value is SqlXml) { p.Value = ((SqlXml)p.Value).IsNull ? (object)DBNull.Value : ((SqlXml)p.Value).Value; }
                if (p.DbType == DbType.Xml) { p.DbType = DbType.String; }
                // As SQL Server's client does, text longer than the parameter's size is cut to it.
                if (p.Value is string && p.Size > 0 && ((string)p.Value).Length > p.Size) { p.Value = ((string)p.Value).Substring(0, p.Size); }
            }
            return mInner;
        }

        // The CAST target for a T-SQL type named in .value( ): 'int' -> SIGNED, 'varchar(200)' -> CHAR(200).
        private static string MariaDbType(string strType)
        {
            string t = strType.Trim().ToLowerInvariant();
            return t == "int" ? "SIGNED" : "CHAR" + (t.IndexOf('(') < 0 ? "" : t.Substring(t.IndexOf('(')));
        }

        // SQL Server gives a procedure parameter that the caller does not send its default, and the
        // procedures here take NULL for "not given": so each declared input parameter that the
        // command does not carry is sent as NULL. The declared names are read once per procedure.
        private void AddMissingProcedureParameters()
        {
            string strKey = mInner.Connection.DataSource + "/" + mInner.Connection.Database + "/" + mInner.CommandText;
            foreach (string strName in ProcedureInputs.GetOrAdd(strKey, _ => ReadProcedureInputs()))
            {
                if (!mInner.Parameters.Contains(strName)) { mInner.Parameters.AddWithValue(strName, DBNull.Value); }
            }
        }

        private List<string> ReadProcedureInputs()
        {
            List<string> colNames = new List<string>();
            using (MySqlCommand cmd = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND PARAMETER_MODE = 'IN'", mInner.Connection))
            {
                cmd.Parameters.AddWithValue("@name", mInner.CommandText);
                using (MySqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read()) { colNames.Add("@" + dr.GetString(0)); }
                }
            }
            return colNames;
        }
    }
}
