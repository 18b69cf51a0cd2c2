using System.Data.Common;

namespace TalvaRo
{
    // What Main asks of each of the five database classes it hands out.
    public interface ICedarDB
    {
        void Setup(Main objMain);
        void Teardown();
        string GetConnectionString(string strSiteID);
        DbConnection GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg);
        DbConnection GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg);
    }
}
