using System.Data.Common;
using ZaltaDex;

namespace TalvaRo
{
    /// <summary>
    /// Hands out connections to one database class. Every GetConnection call returns a new open
    /// connection, or null after the failure has reached objMain, and the caller disposes it.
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
            return UtilityDbFunctions.GetNewConnection(objMain, strConnectionString, blnReadWrite);
        }
    }
}
