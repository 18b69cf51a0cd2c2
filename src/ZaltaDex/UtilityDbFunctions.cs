/*
 * Opens SQL Server connections, builds stored-procedure commands, runs them for a reader or for no
 * result set, and screens text values. Each method reports problems through the optional IRaiseMsg
 * as coded error messages and returns null, false or an empty string instead of throwing. Callers
 * get an open connection, then a command on it, then execute it. If execution fails, the helpers
 * dispose the command and close the connection themselves.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Threading.Tasks;
using C7mMsgs;


namespace ZaltaDex
{
    static class UtilityDbFunctions
    {
        //***********************************************************************
        // Name: GetNewConnection
        //***********************************************************************
        public static DbConnection GetNewConnection(IRaiseMsg irm, string strConnection, bool blnReadWrite)
        {
            string strErrorMsg = "";

            // Convenience overload for callers that do not want the error text; the out value is
            // discarded.
            return GetNewConnection(irm, strConnection, blnReadWrite, out strErrorMsg);
        }
        //***********************************************************************
        // Name: GetNewConnection
        //***********************************************************************
        public static DbConnection GetNewConnection(IRaiseMsg irm, string strConnection, bool blnReadWrite, out string strErrorMsg)
        {
            DbConnection rv;

            // A null here means the connection string was blank or rejected, and the reason has
            // already been raised, so there is nothing to open or dispose.
            rv = GetNewConnection_InstantiateConn(irm, strConnection, blnReadWrite, out strErrorMsg);
            if (rv == null) {return null;}


            try
            {
                // The connection object is disposed when Open fails, so only the message and a
                // null result reach the caller.
                rv.Open();
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0221: Cannot connect to database; " + q.Message);}
                rv.Dispose();
                rv = null;
            }

            return rv;
        }
        //***********************************************************************
        // Name: GetNewConnection_InstantiateConn
        //***********************************************************************
        private static DbConnection GetNewConnection_InstantiateConn(IRaiseMsg irm, string strConnection, bool blnReadWrite, out string strErrorMsg)
        {
            DbConnection rv;

            // The out value is assigned before any return so every path satisfies the compiler;
            // errors on this path are reported only through irm.
            strErrorMsg = "";
            // Blank includes null, empty and whitespace-only strings, which are rejected before
            // SqlConnection parses them.
            if (string.IsNullOrWhiteSpace(strConnection))
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0222: Cannot open connection for blank connection string");}
                return null;
            }

            try
            {
                // The constructor parses the connection string without contacting the server, so a
                // malformed keyword fails here with an exception while an unreachable server fails
                // later at Open.
                rv = new SqlConnection(strConnection);
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0223: Connection string is invalid; " + q.Message);}
                rv = null;
            }

            return rv;
        }
        //***********************************************************************
        // Name: GetNewConnectionAsync
        //***********************************************************************
        public static async Task<DbConnection> GetNewConnectionAsync(IRaiseMsg irm, string strConnection, bool blnReadWrite)
        {
            DbConnection rv;
            string strErrorMsg;

            // Same construction path and messages as the synchronous version; only the opening
            // step differs, and its failure is reported as ZZ-0224.
            rv = GetNewConnection_InstantiateConn(irm, strConnection, blnReadWrite, out strErrorMsg);
            if (rv == null) {return null;}


            try
            {
                // On failure the connection is disposed and null returned, so callers never
                // receive an unopened connection.
                await rv.OpenAsync();
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0224: Cannot connect to database; " + q.Message);}
                rv.Dispose();
                rv = null;
            }

            return rv;
        }
        //***********************************************************************
        // Name: ExecuteCommandAndReturnDataReader
        // Description: 
        //    Executes a command on the database and returns an IDataRader through
        //    the dr argument.  LocationCode is prefix to any error message.
        //***********************************************************************
        public static bool ExecuteCommandAndReturnDataReader(IRaiseMsg irm, DbCommand cmd, DbConnection cn, out IDataReader dr, string strLocationCode)
        {
            bool rv;

            try
            {
                // Because this check sits inside the try, a null cmd with a non-null cn throws on
                // the Connection assignment and is reported through the catch as ZZ-0226.
                if (cn == null)
                {
                    if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0225, " + strLocationCode + ": connection is null");}
                    dr = null;
                    return false;
                }
                cmd.Connection = cn;
                // CloseConnection ties the connection's lifetime to the reader: closing or
                // disposing dr closes cn, so the caller closes the reader rather than the
                // connection.
                dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                rv = true;
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0226, " + strLocationCode + ": " + q.Message);}
                dr = null;
                // On failure this method does the cleanup itself: the command is disposed and the
                // connection closed, so callers must not reuse either after a false result.
                if (cmd != null) {cmd.Dispose();}
                if (cn != null) {cn.Close();}
                rv = false;
            }

            return rv;
        }
        //***********************************************************************
        // Name: ExecuteCommandAndReturnDataReaderAsync
        // Description: 
        //    Executes a command on the database and returns an IDataReader, or
        //    null on failure.  LocationCode is prefix to any error message.
        //***********************************************************************
        public static async Task<IDataReader> ExecuteCommandAndReturnDataReaderAsync(IRaiseMsg irm, DbCommand cmd, DbConnection cn, string strLocationCode)
        {
            IDataReader dr;

            try
            {
                // Unlike the synchronous version, the reader is returned directly and null signals
                // failure, whether from a null connection or from an exception.
                if (cn == null)
                {
                    if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0227, " + strLocationCode + ": connection is null");}
                    dr = null;
                    return null;
                }
                cmd.Connection = cn;
                dr = await cmd.ExecuteReaderAsync(CommandBehavior.CloseConnection);
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0228, " + strLocationCode + ": " + q.Message);}
                // Cleanup matches the synchronous reader helper: the command is disposed and the
                // connection closed before null is returned.
                if (cmd != null) {cmd.Dispose();}
                if (cn != null) {cn.Close();}
                dr = null;
            }

            return dr;
        }
        //***********************************************************************
        // Name: ExecuteCommandNoRecordset
        //***********************************************************************
        public static bool ExecuteCommandNoRecordset(IRaiseMsg irm, DbCommand cmd, DbConnection cn, string strLocationCode, string strOperationDescription)
        {
            bool rv;

            try
            {
                if (cn == null)
                {
                    if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0229, " + strLocationCode + ": connection is null");}
                    // With a null connection nothing is disposed; the command is left to the
                    // caller.
                    return false;
                }

                cmd.Connection = cn;
                // The affected-row count is discarded, so a statement that matches no rows still
                // returns true. On success the command is not disposed and the connection stays
                // open for the caller.
                cmd.ExecuteNonQuery();
                rv = true;
            }
            catch (Exception q)
            {
                // strOperationDescription appears only in this failure message, after the
                // exception text.
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0230, " + strLocationCode + ": " + q.Message + "; " + strOperationDescription + " - failed");}
                if (cmd != null) {cmd.Dispose();}
                if (cn != null) {cn.Close();}
                rv = false;
            }

            return rv;
        }
        //***********************************************************************
        // Name: GetNewCommandForStoredProcedure
        //***********************************************************************
        public static DbCommand GetNewCommandForStoredProcedure(IRaiseMsg irm, DbConnection cn, string strSPName)
        {
            DbCommand rv;

            // The command is bound to cn here; the execute helpers set Connection again, which
            // changes nothing when the same connection is passed.
            try
            {
                rv = new SqlCommand();
                rv.Connection = cn;
                rv.CommandType = CommandType.StoredProcedure;
                // With CommandType.StoredProcedure, CommandText holds just the procedure name and
                // any arguments go in the command's Parameters collection.
                rv.CommandText = strSPName;
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0231: " + q.Message);}
                // If building the command fails, the connection passed in is closed as well, so
                // after a null result cn must be reopened before further use.
                if (cn != null) {cn.Close();}
                rv = null;
            }

            return rv;
        }
        //***********************************************************************
        // Name: GetNewCommandForStoredProcedure2
        //***********************************************************************
        public static DbCommand GetNewCommandForStoredProcedure2(IRaiseMsg irm, DbConnection cn, string strSPName)
        {
            DbCommand rv;

            try
            {
                rv = new SqlCommand();
                rv.Connection = cn;
                rv.CommandType = CommandType.StoredProcedure;
                rv.CommandText = strSPName;
            }
            catch (Exception q)
            {
                // Same construction as GetNewCommandForStoredProcedure, differing only in the
                // ZZ-0232 message code raised on failure.
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0232: " + q.Message);}
                if (cn != null) {cn.Close();}
                rv = null;
            }

            return rv;
        }
        //***********************************************************************
        // Name: CheckForInjection
        //***********************************************************************
        public static string CheckForInjection(IRaiseMsg irm, string strText)
        {
            // A maximum length of 0 disables the length check, and semicolons are rejected.
            return CheckForInjection(irm, strText, 0, false);
        }
        //***********************************************************************
        // Name: CheckForInjection
        //***********************************************************************
        public static string CheckForInjection(IRaiseMsg irm, string strText, int lngMaxLength)
        {
            return CheckForInjection(irm, strText, lngMaxLength, false);
        }
        //***********************************************************************
        // Name: CheckForInjection
        //***********************************************************************
        public static string CheckForInjection(IRaiseMsg irm, string strText, int lngMaxLength, bool blnAllowSemicolon)
        {
            // Null and empty input return an empty string without raising a message, so an empty
            // result alone does not show whether text was rejected.
            if (string.IsNullOrEmpty(strText)) {return "";}

            // Only a positive limit is enforced; zero or a negative value skips the check. For
            // example, with a limit of 5, "abcdef" (length 6) is rejected with ZZ-0233 while
            // "abcde" passes.
            if (lngMaxLength > 0)
            {
                if (strText.Length > lngMaxLength)
                {
                    if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0233: Invalid text: " + strText);}
                    return "";
                }
            }

            if (blnAllowSemicolon == false) // text containing a semicolon is rejected
            {
                if (strText.Contains(";"))
                {
                    if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0234: Invalid text: " + strText);}
                    return "";
                }
            }
            // The percent, single-quote and double-dash checks apply regardless of
            // blnAllowSemicolon, and the first failing check decides the code raised; for example
            // "it's--" fails on the quote with ZZ-0236 before the dash check runs.
            if (strText.Contains("%"))
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0235: Invalid text: " + strText);}
                return "";
            }
            if(strText.Contains("'"))
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0236: Invalid text: " + strText);}
                return "";
            }
            if (strText.Contains("--")) 
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0237: Invalid text: " + strText);}
                return "";
            }

            // Accepted text is returned unchanged; nothing is trimmed or escaped.
            return strText;
        }
        //********************************************************************************
        // Name: CvtConnectionStateToString
        // Description: 
        //    Converts ConnectionState enummeration to string
        //********************************************************************************
        public static string CvtConnectionStateToString(ConnectionState state)
        {
            // ConnectionState is a flags enum, so a combined value such as Open plus Fetching
            // yields "Open, Fetching".
            return state.ToString();
        }
    }
}
