/*
 * Checks that all five connection strings Main builds for the sample site open a connection, and
 * that GetNewConnection gives null and raises a message when the site or the database is unknown.
 */
using System.Data;
using ZaltaDex;

namespace TalvaRo.Tests;

public class MainTests
{
    [Fact]
    public void EachDatabaseOfTheSampleSiteOpensFromTheSettings()
    {
        using var site = new TestSite();
        string[] arrConnections =
        {
            site.Main.GetConnectionString_ConfigDB(TestSite.SITE), site.Main.GetConnectionString_DataDB(TestSite.SITE),
            site.Main.GetConnectionString_DataShortTermDB(TestSite.SITE), site.Main.GetConnectionString_RealtimeDB(TestSite.SITE),
            site.Main.GetConnectionString_AlarmsDB(TestSite.SITE)
        };
        foreach (string strConnection in arrConnections)
        {
            using var cn = UtilityDbFunctions.GetNewConnection(site.Main, strConnection, false);
            Assert.NotNull(cn);
            Assert.Equal(ConnectionState.Open, cn.State);
        }
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void FailedConnectionsReachTheCallerAndGiveNull()
    {
        using var site = new TestSite();
        // An unknown site raises ZZ-0222.
        Assert.Null(UtilityDbFunctions.GetNewConnection(site.Main, site.Main.GetConnectionString_ConfigDB("NOSUCHSITE"), false));
        Assert.True(site.Raised("ZZ-0222"));

        // Swapping in a database name that does not exist gives a different code, ZZ-0221.
        string strMissingDB = site.Main.GetConnectionString_DataDB(TestSite.SITE).Replace("TalvaRoData", "TalvaRoNoSuchDB");
        Assert.Null(UtilityDbFunctions.GetNewConnection(site.Main, strMissingDB, false));
        Assert.True(site.Raised("ZZ-0221"));
    }
}
