/*
 * Tests run CedarDBData jobs through a TestSite's Main: cylinder results saved from XML and JSON,
 * read back with their state and checksum, orphaned cert images removed, ranged deletes counted,
 * modified days listed, and user name and database info read. The read methods fill objects made
 * by the factory passed in, and Cylinders builds the XML lists the save methods take. Clear, taken
 * from DataTests, runs SQL with @first and @last parameters for setup that bypasses CedarDBData.
 * Each test clears its own rows before seeding, so results do not depend on earlier runs.
 */
using CodeArchitects.VB6Library;
using System.Data.SqlTypes;
using System.Xml;
using static TalvaRo.Tests.DataTests;

namespace TalvaRo.Tests;

// Data database: cylinders, range purges, changed days, user name and DB info, each job through
// Main's CedarDBData. The cylinder tests own site S1's cylinders and cert images and clear them first;
// the others work on 2032 and 2033.
public class DataCylinderTests
{
    private const string SITE = TestSite.SITE;

    // The calling program's cylinder and factory; the factory makes none when told so.
    private sealed class Cylinder : IDBCylinder
    {
        public string RecordId {get; set;}
        public string SiteId {get; set;}
        public string CylId {get; set;}
        public string CylExpDate {get; set;}
        public string CylVendorId {get; set;}
        public string CylEpaGasTypeCode {get; set;}
        public string CylComponentGases {get; set;}
        public bool UsedForQA {get; set;}
        public bool CreatedByHmiEdit {get; set;}
        public string CylState {get; set;}
    }

    private sealed class CylinderFactory : IDBCylinderFactory
    {
        /// <summary>
        /// When true, CreateNew returns null, and the readers then return an empty list instead of
        /// null.
        /// </summary>
        public bool MakesNone;
        public IDBCylinder CreateNew() => MakesNone ? null : new Cylinder();
    }

    /// <summary>
    /// Shared by the tests and never set to make none.
    /// </summary>
    private static readonly CylinderFactory Factory = new CylinderFactory();

    // A cylinder list in the XML form the procedures read, one string of elements a cylinder.
    private static SqlXml Cylinders(params string[] arrCylinders) =>
        new SqlXml(XmlReader.Create(new StringReader("<Cylinders><Cylinder>" + string.Join("</Cylinder><Cylinder>", arrCylinders) + "</Cylinder></Cylinders>")));

    private static CedarDBData NewCylinders(TestSite site)
    {
        Clear(site, "DELETE FROM Cylinders WHERE SiteID = @first", SITE, null);
        // Cert images are cleared for every site, not just S1.
        Clear(site, "DELETE FROM CylinderCertImages", null, null);
        return site.Main.CedarDBData;
    }

    /// <summary>
    /// Writes "CylId:CylState" for each cylinder, joined by commas in list order.
    /// </summary>
    private static string States(List<IDBCylinder> lstCylinders) => string.Join(",", lstCylinders.Select(c => c.CylId + ":" + c.CylState));

    [Fact]
    public void CoordinatorResultsReadBackWithTheirState()
    {
        using var site = new TestSite();
        CedarDBData db = NewCylinders(site);
        // A site with no cylinders has checksum 0.
        Assert.Equal(0, db.GetDBCylinderCheckSum(SITE));
        Assert.True(db.SaveCylinderCoordinatorXmlResults(SITE,
            Cylinders("<CylId>CYL1</CylId><ExpDate>2031-05-01</ExpDate><VendorId>V1</VendorId><EpaGasTypeCode>SO2</EpaGasTypeCode>"
                      + "<ComponentGases>[{&quot;Gas&quot;:&quot;NO &amp; NO2 &lt;5%&quot;}]</ComponentGases><UsedForQA>1</UsedForQA><CreatedByHmiEdit>0</CreatedByHmiEdit>"),
            Cylinders("<CylId>CYL2</CylId><CreatedByHmiEdit>1</CreatedByHmiEdit>"), Cylinders("<CylId>CYL3</CylId>")));

        List<IDBCylinder> lstCylinders = db.GetDBCylinderRecords(SITE, Factory);
        // The cylinder from the first list reads back INUSE, the one from the second NEWINUSE and
        // the one from the third SPARE.
        Assert.Equal("CYL1:INUSE,CYL2:NEWINUSE,CYL3:SPARE", States(lstCylinders));
        IDBCylinder c = lstCylinders[0];
        // The escaped entities in ComponentGases come back as plain JSON text.
        Assert.Equal((SITE, "2031-05-01", "V1", "SO2", "[{\"Gas\":\"NO & NO2 <5%\"}]", true, false),
            (c.SiteId, c.CylExpDate, c.CylVendorId, c.CylEpaGasTypeCode, c.CylComponentGases, c.UsedForQA, c.CreatedByHmiEdit));
        Assert.Matches("^[0-9a-f-]{36}$", c.RecordId);
        // A cylinder saved without ExpDate reads back with an empty string for it.
        Assert.Equal(("", false, true), (lstCylinders[1].CylExpDate, lstCylinders[1].UsedForQA, lstCylinders[1].CreatedByHmiEdit));
        Assert.NotEqual(0, db.GetDBCylinderCheckSum(SITE));
        Assert.Empty(db.GetDBCylinderRecords(SITE, new CylinderFactory {MakesNone = true}));
        Assert.Empty(site.Msgs);

        // A null factory makes the reader return null and raise DBIL-0772.
        Assert.Null(db.GetDBCylinderRecords(SITE, null));
        Assert.True(site.Raised("DBIL-0772"));
    }

    [Fact]
    public void InUseUpdatesChangeTheChecksumAndReadBackAsUpdated()
    {
        using var site = new TestSite();
        CedarDBData db = NewCylinders(site);
        db.SaveCylinderCoordinatorXmlResults(SITE, Cylinders("<CylId>CYL1</CylId><ExpDate>2031-05-01</ExpDate>", "<CylId>CYL2</CylId>"), SqlXml.Null, SqlXml.Null);
        int lngChecksum = db.GetDBCylinderCheckSum(SITE);
        // Before any in-use update there are no updated records.
        Assert.Empty(db.GetDBUpdatedCylinderRecords(SITE, Factory));

        Assert.True(db.SaveCylinderUpdateInUseCylinderResults(SITE, Cylinders("<CylId>CYL1</CylId><ExpDate>2032-06-30</ExpDate>")));
        Assert.NotEqual(lngChecksum, db.GetDBCylinderCheckSum(SITE));
        IDBCylinder c = db.GetDBUpdatedCylinderRecords(SITE, Factory).Single();
        Assert.Equal(("CYL1", "2032-06-30", "UPDATED"), (c.CylId, c.CylExpDate, c.CylState));
        // The update changes CYL1's ExpDate and sets its state to UPDATED, while CYL2 stays INUSE.
        Assert.Equal("CYL1:UPDATED,CYL2:INUSE", States(db.GetDBCylinderRecords(SITE, Factory)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void JsonResultsUseByQAAndErrorsAreSaved()
    {
        using var site = new TestSite();
        CedarDBData db = NewCylinders(site);
        Assert.True(db.SaveCylinderCoordinatorJsonResults(SITE, "[{\"CylId\":\"CYL1\",\"ExpDate\":\"2031-05-01\",\"VendorId\":\"V1\",\"UsedForQA\":false}]",
            "", "[{\"CylId\":\"CYL2\",\"CreatedByHmiEdit\":true}]"));
        // An empty string in place of a JSON array is accepted, and the first and third arrays
        // give INUSE and SPARE.
        Assert.Equal("CYL1:INUSE,CYL2:SPARE", States(db.GetDBCylinderRecords(SITE, Factory)));

        Assert.True(db.SaveCylinderUsedByQAResults(SITE, Cylinders("<SiteId>S1</SiteId><CylId>CYL2</CylId><UsedForQA>1</UsedForQA>")));
        Assert.True(db.SaveCylinderErrorResults(SITE, Cylinders("<SiteId>S1</SiteId><CylId>CYL1</CylId><ErrorInfo>Expired</ErrorInfo>")));
        List<IDBCylinder> lstCylinders = db.GetDBCylinderRecords(SITE, Factory);
        // The error result sets CYL1 to ERROR but keeps its vendor and ExpDate, while the
        // used-by-QA result sets CYL2's UsedForQA without changing its SPARE state.
        Assert.Equal("CYL1:ERROR,CYL2:SPARE", States(lstCylinders));
        Assert.Equal(("V1", "2031-05-01", true, true),
            (lstCylinders[0].CylVendorId, lstCylinders[0].CylExpDate, lstCylinders[1].UsedForQA, lstCylinders[1].CreatedByHmiEdit));
        Assert.Empty(site.Msgs);

        // JSON that cannot be parsed makes the save return false and raise ZZ-0230.
        Assert.False(db.SaveCylinderCoordinatorJsonResults(SITE, "[{", "", ""));
        Assert.True(site.Raised("ZZ-0230"));
    }

    [Fact]
    public void OrphanedCertImagesAreRemovedAndTheTablesReported()
    {
        using var site = new TestSite();
        CedarDBData db = NewCylinders(site);
        db.SaveCylinderCoordinatorXmlResults(SITE, Cylinders("<CylId>CYL1</CylId>"), SqlXml.Null, SqlXml.Null);
        // One image is linked to CYL1's RecordId and one to a fresh UUID that matches no cylinder.
        Clear(site, "INSERT INTO CylinderCertImages (CylRecordID, FilePath) VALUES (@first, @last), (UUID(), @last)",
            db.GetDBCylinderRecords(SITE, Factory)[0].RecordId, "cert.pdf");
        int lngChecksum = db.GetDBCylinderCheckSum(SITE);

        // Only the unlinked image is removed, so a second run finds nothing left to remove.
        Assert.Equal(1, db.ManageOrphanedCylinderCertImageRecords(SITE));
        Assert.Equal(0, db.ManageOrphanedCylinderCertImageRecords(SITE));
        // Removing the image changes the checksum, so the checksum covers cert images too.
        Assert.NotEqual(lngChecksum, db.GetDBCylinderCheckSum(SITE));
        CedarDBDataInfo objInfo = db.GetCedarDBDataInfo(SITE);
        Assert.Equal((true, true), (objInfo.CylindersTableExists, objInfo.CylinderCertImageTableExists));
        Assert.InRange(objInfo.CylindersTableLatestModDate, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
        Assert.InRange(objInfo.CylinderCertImageTableLatestModDate, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
        Clear(site, "RENAME TABLE CylinderCertImages TO ZZCertImagesAway", null, null);
        objInfo = db.GetCedarDBDataInfo(SITE);
        // The table is renamed back before any assertion, so a failure cannot leave it missing for
        // other tests.
        Clear(site, "RENAME TABLE ZZCertImagesAway TO CylinderCertImages", null, null);
        // When the cert image table is missing it is reported as absent, with DateTime.MinValue as
        // its latest date.
        Assert.Equal((true, false, DateTime.MinValue), (objInfo.CylindersTableExists, objInfo.CylinderCertImageTableExists, objInfo.CylinderCertImageTableLatestModDate));
        Assert.InRange(objInfo.CylindersTableLatestModDate, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
        Assert.Empty(site.Msgs);
    }

    /// <summary>
    /// Runs the four ranged deletes in a fixed order and returns their row counts: constants, data
    /// points, QA daily rows and QA tests.
    /// </summary>
    private static (decimal, decimal, decimal, decimal) Purge(CedarDBData db, DateTime dtmFirst, DateTime dtmLast) =>
        (db.DeleteConstantsRecords(SITE, dtmFirst, dtmLast), db.DeleteDataPointsRecords(SITE, dtmFirst, dtmLast),
         db.DeleteQADailyRecords(SITE, dtmFirst, dtmLast), db.DeleteQATestRecords(SITE, dtmFirst, dtmLast));

    [Fact]
    public void RangePurgesDeleteTheSitesRowsInTheRangeAndCountThem()
    {
        using var site = new TestSite();
        CedarDBData db = site.Main.CedarDBData;
        DateTime T1 = new DateTime(2032, 1, 1);
        // Clears the whole of 2032 first so that leftovers from earlier runs do not change the
        // counts.
        Purge(db, T1, T1.AddYears(1));
        Clear(site, "DELETE FROM QATests WHERE SiteID = @first", "ZZ6", null);
        string strGUID = "";
        db.SaveConstantRecord(ref strGUID, SITE, "ZZCLASS", "ZZPURGE", T1, T1.AddDays(1), 1, "");
        strGUID = "";
        db.SaveConstantRecord(ref strGUID, SITE, "ZZCLASS", "ZZPURGE", T1.AddMonths(1), VB6Helpers.EmptyDate, 2, "");
        foreach (DateTime dtmStart in new[] {T1, T1.AddHours(1), T1.AddMonths(1)}) {db.InsertDataPoint(SITE, 4000601, "1H", dtmStart, 1, 1, "");}
        foreach ((string strTable, string strSiteID, DateTime dtmStart) in new[] {("QADaily", SITE, T1), ("QADaily", SITE, T1.AddDays(1).AddMilliseconds(-500)),
                                                                                     ("QATests", SITE, T1.AddDays(1).AddMilliseconds(-500)), ("QATests", "ZZ6", T1)})
        {
            Clear(site, "INSERT INTO " + strTable + " (RecordID, SiteID, TagID, QAStartDate) VALUES (UUID(), @first, 4000601, @last)", strSiteID, dtmStart);
        }

        // A range ending 1 ms before the next day still includes the rows at 500 ms before it: one
        // constant, two hourly data points, both QA daily rows and S1's QA test, but not ZZ6's.
        Assert.Equal((1m, 2m, 2m, 1m), Purge(db, T1, T1.AddDays(1).AddMilliseconds(-1)));
        // Widening the range to the next midnight finds nothing more.
        Assert.Equal((0m, 0m, 0m, 0m), Purge(db, T1, T1.AddDays(1)));
        // Only the constant and the data point one month later remain in the year.
        Assert.Equal((1m, 1m, 0m, 0m), Purge(db, T1, T1.AddYears(1)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void ChangedDaysAreThoseWrittenSinceTheDateFromTheEarliestTimeStampOn()
    {
        using var site = new TestSite();
        CedarDBData db = site.Main.CedarDBData;
        DateTime T2 = new DateTime(2033, 3, 1, 10, 0, 0);
        db.DeleteDataPointsRecords(SITE, T2.AddDays(-1), T2.AddDays(5));
        for (int i = 0; i < 4; i++) {db.InsertDataPoint(SITE, 4000602, "1H", T2.AddDays(i), i, 1, "");}
        // The Mar 4 row's ModDate is moved back to 2000-01-01 00:00:00.500.
        Clear(site, "UPDATE DataPoints SET ModDate = @last WHERE StartDate = @first", T2.AddDays(3), new DateTime(2000, 1, 1, 0, 0, 0, 500));

        // The second date is Mar 2 10:00, so Mar 1 is left out; only March 2033 days are kept from
        // the comma-separated result.
        string[] Days(DateTime dtmModSince) => db.GetDaysWithModifiedData2(SITE, dtmModSince, T2.AddDays(1)).Split(',').Where(d => d.StartsWith("2033-03")).ToArray();
        // Mar 4 is left out because its ModDate is older than the given date.
        Assert.Equal(new[] {"2033-03-02", "2033-03-03"}, Days(DateTime.Now.AddDays(-1)));
        Assert.Equal(new[] {"2033-03-02", "2033-03-03", "2033-03-04"}, Days(new DateTime(1999, 1, 1)));
        // A ModDate of .500 s falls before .600 s, so Mar 4 is left out here, which shows that
        // milliseconds are compared.
        Assert.Equal(new[] {"2033-03-02", "2033-03-03"}, Days(new DateTime(2000, 1, 1, 0, 0, 0, 600)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void UserNameIsCachedOnceFoundAndDBInfoIsNeverNull()
    {
        using var site = new TestSite();
        CedarDBData db = site.Main.CedarDBData;
        Assert.Equal("talvaro", db.GetUserNameNonCached(SITE));
        Assert.Equal("TalvaRoData", db.GetDBInfo(SITE)["DatabaseName"]);
        // No messages are allowed before the unknown-site calls below.
        Assert.Empty(site.Msgs);

        Assert.Equal("", db.GetUserName("NOSITE"));
        Assert.Equal("talvaro", db.GetUserName(SITE));
        // After one successful lookup, the cached name is returned even for an unknown site.
        Assert.Equal("talvaro", db.GetUserName("NOSITE"));
        // Info for an unknown site is an object marked as not loaded, not null.
        Assert.False(db.GetDBInfo("NOSITE").IsLoaded);
    }
}
