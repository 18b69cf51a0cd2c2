using System.Data.Common;
using ZaltaDex;

namespace TalvaRo
{
    /// <summary>
    /// Hands out connections to one database class. Every GetConnection call returns a new open
    /// connection, or null after the failure has reached objMain, and the caller disposes it. The
    /// timeout given to Setup bounds how long opening one may take.
    /// </summary>
    internal class ConnectionWrapper
    {
        private int mlngTimeoutMs;

        internal void Setup(int lngTimeoutMs)
        {
            mlngTimeoutMs = lngTimeoutMs;
        }

        internal void Teardown()
        {
            mlngTimeoutMs = 0;
        }

        internal DbConnection GetConnection(Main objMain, string strConnectionString, bool blnReadWrite = false, bool bolAttemptReconnect = true)
        {
            return UtilityDbFunctions.GetNewConnection(objMain, WithConnectTimeout(strConnectionString), blnReadWrite);
        }

        // A blank or malformed string is passed on unchanged, so that its own message reaches the caller.
        private string WithConnectTimeout(string strConnectionString)
        {
            if (mlngTimeoutMs <= 0 || string.IsNullOrWhiteSpace(strConnectionString)) {return strConnectionString;}
            try
            {
                DbConnectionStringBuilder objBuilder = new DbConnectionStringBuilder {ConnectionString = strConnectionString};
                objBuilder["Connect Timeout"] = (mlngTimeoutMs + 999) / 1000;
                return objBuilder.ConnectionString;
            }
            catch (System.ArgumentException)
            {
                return strConnectionString;
            }
        }
    }
}
