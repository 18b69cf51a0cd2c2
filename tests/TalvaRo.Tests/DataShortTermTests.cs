/*
 * Checks the CedarDBDataShortTerm taken from Main: reading, updating, locking and batch-writing
 * data points with their history, counting and purging points, IO audit groups and their points,
 * and user-name caching. Each test uses its own day in early 2001 and its own tag, and calls Clear
 * first to delete that day's data points and IO audit rows. Points reads one tag's points for one
 * day with the fixed type IT, and the assertions then trace each write through those reads.
 */
using CodeArchitects.VB6Library;

namespace TalvaRo.Tests;

// CedarDBDataShortTerm taken from Main; each test clears its own day and writes its own points first.
public class DataShortTermTests
{
    /// <summary>
    /// IT is the point type for every read and write; "RAW" is refused further down.
    /// </summary>
    private const string S = TestSite.SITE, IT = "15N";

    private static CedarDBDataShortTerm Clear(TestSite site, DateTime day)
    {
        CedarDBDataShortTerm db = site.Main.CedarDBDataShortTerm;
        // The end is one second before the next midnight, so only this day's rows are deleted.
        db.DeleteDataPointsSTRecords(S, day, day.AddDays(1).AddSeconds(-1));
        db.DeleteIOAuditDataSTRecords2(S, day, day.AddDays(1).AddSeconds(-1));
        return db;
    }

    private static List<DataPointBasic> Points(CedarDBDataShortTerm db, int lngTag, DateTime day) =>
        db.GetDataPoints(S, lngTag, IT, day, day.AddDays(1)).ToList<DataPointBasic>();

    [Fact]
    public void ReadsGiveBackPointsWithValueMCXValueAndHistory()
    {
        using var site = new TestSite();
        DateTime t = new DateTime(2001, 1, 1);
        CedarDBDataShortTerm db = Clear(site, t);
        Assert.True(db.InsertDataPoint(S, 701, IT, t, 1.5, 3, "<a/>"));
        Assert.True(db.InsertDataPoint(S, 701, IT, t.AddMinutes(15), 2.5, 4, ""));
        // Because a history description is given, the old value and MC, 1.5 and 3, are appended to
        // XValue as a History element, with the value written to seven decimals.
        Assert.True(db.UpdateDataPoint(S, 701, IT, t, 9, 8, strHistoryDesc: "Original"));

        List<DataPointBasic> pts = Points(db, 701, t);
        Assert.Equal((t, 9m, 8, false), (pts[0].StartDate, (decimal)pts[0].NValue, (int)pts[0].MC, pts[0].IsLocked));
        Assert.Equal("<a/><History Desc=\"Original\"><NValue>1.5000000</NValue><MC>3</MC></History>", pts[0].XValue);
        // The point at 00:15 is found in a range that starts at its own timestamp.
        Assert.Equal(2.5m, (decimal)db.GetDataPoint(S, 701, IT, t.AddMinutes(15), t.AddHours(1)).NValue);
        Assert.Null(db.GetDataPoint(S, 701, IT, t.AddHours(1), t.AddHours(2)));

        // The first row carries the old value 1.5 from the history; the second, for the 00:15
        // point that has no history, has a DBNull value.
        List<DataPointBasic> history = db.GetDataPointsHistory(S, 701, IT, t, t.AddDays(1), "Original").ToList<DataPointBasic>();
        Assert.Equal((1.5m, DBNull.Value), ((decimal)history[0].NValue, history[1].NValue));

        // With the flag true the row set includes XValue, and the point stored with "" reads back
        // ""; with false, XValue comes back "".
        DataPointRowSet rs = db.GetDataPointsRowSet(S, 701, IT, t, t.AddDays(1), true);
        Assert.Equal((2, pts[0].XValue, "", "", 4), (rs.RowCount, rs.GetXValue(0), rs.GetXValue(1), pts[1].XValue, Convert.ToInt32(rs.GetMC(1))));
        Assert.Equal("", db.GetDataPointsRowSet(S, 701, IT, t, t.AddDays(1), false).GetXValue(0));
        Assert.Equal(3, Convert.ToInt32(db.GetDataPointsHistoryRowSet(S, 701, IT, t, t.AddDays(1), "Original").GetMC(0)));
        Assert.Equal(0, db.GetDataPointsRowSet(S, 701, IT, t.AddHours(1), t.AddHours(2), true).RowCount);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void WritesUpdateAppendLockAndBatchWithItsFiveCounts()
    {
        using var site = new TestSite();
        DateTime t = new DateTime(2001, 1, 2);
        CedarDBDataShortTerm db = Clear(site, t);
        Assert.True(db.InsertDataPoint(S, 702, IT, t, 1, 1, "<a/>"));
        // NValue becomes 2, MC is left at 1 because its flag is false, and "<b/>" is appended to
        // the existing XValue.
        Assert.True(db.UpdateDataPoint(S, 702, IT, t, 2, 5, blnUpdateMC: false, strXValueToAppend: "<b/>"));
        Assert.Equal("<a/><b/>", Points(db, 702, t)[0].XValue);
        // UpdateXValue replaces XValue rather than appending to it.
        Assert.True(db.UpdateXValue(S, 702, IT, t, "<c/>"));
        // Only MC changes, to 7; the empty history description adds no History element.
        Assert.True(db.UpdateDataPoints(S, 702, IT, t, t, 3, 7, blnUpdateNValue: false, strHistoryDesc: ""));
        Assert.True(db.UpdateDataPointsRecordLockStatus(S, 702, IT, t, t, true));
        // Once the point is locked, neither this write nor the next one changes it, and their
        // results are not checked.
        db.UpdateDataPoint(S, 702, IT, t, 9, 9, strXValueToAppend: "<z/>");
        db.UpdateDataPoints(S, 702, IT, t, t, 9, 9);
        DataPointBasic p = Points(db, 702, t)[0];
        // NValue 2 comes from the first update, MC 7 from the range update, and "<c/>" from
        // UpdateXValue.
        Assert.Equal((2m, 7, "<c/>", true), ((decimal)p.NValue, (int)p.MC, p.XValue, p.IsLocked));

        // The locked point is kept; 00:15 is inserted then updated; 00:30 is inserted then deleted.
        string DP(int lngMin, string strRest) => $"<DP tag=\"702\" it=\"{IT}\" ts=\"{t.AddMinutes(lngMin):yyyy-MM-dd HH:mm:ss}\" {strRest}/>";
        // Five elements: an update of the locked 00:00 point, an insert and an update at 00:15,
        // and an insert and a delete at 00:30.
        string strXml = DP(0, "nv=\"8\"") + DP(15, "nv=\"4\" xv=\"&lt;d/&gt;\"") + DP(15, "nv=\"6\" mc=\"1\"") + DP(30, "nv=\"1\"") + DP(30, "del=\"1\"");
        int n = 0, u = 0, i = 0, d = 0, l = 0;
        Assert.True(db.UpdateDataPointMultiple(S, strXml, ref n, ref u, ref i, ref d, ref l));
        // These are 5 elements, 1 update, 2 inserts, 1 delete and 1 locked point, matching the
        // five elements above.
        Assert.Equal((5, 1, 2, 1, 1), (n, u, i, d, l));
        List<DataPointBasic> pts = Points(db, 702, t);
        // The 00:15 point keeps the xv of its first element, because the second element, which has
        // no xv, does not clear it.
        Assert.Equal((2, 2m, 6m, "<d/>"), (pts.Count, (decimal)pts[0].NValue, (decimal)pts[1].NValue, pts[1].XValue));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void UpdateDataPointsFillsTheRangeOneByOneWhenTheBulkCountDiffers()
    {
        using var site = new TestSite();
        DateTime t = new DateTime(2001, 1, 3);
        CedarDBDataShortTerm db = Clear(site, t);
        db.InsertDataPoint(S, 703, IT, t, 1, 1, "");
        db.InsertDataPoint(S, 703, IT, t.AddMinutes(30), 1, 1, "");

        // 00:00 to 01:00 every 15 minutes is 5 points; the bulk update finds 2.
        Assert.True(db.UpdateDataPoints(S, 703, IT, t, t.AddHours(1), 5, 2));
        List<DataPointBasic> pts = Points(db, 703, t);
        Assert.Equal(5, pts.Count);
        Assert.All(pts, p => Assert.Equal((5m, 2), ((decimal)p.NValue, (int)p.MC)));
        // pts[2] is the 00:30 point, which existed before; its old value is kept under the default
        // description "Edit".
        Assert.Contains("<History Desc=\"Edit\"><NValue>1.0000000</NValue>", pts[2].XValue);
        Assert.Empty(site.Msgs);

        // The same call with type "RAW" fails and raises DBIL-0252.
        Assert.False(db.UpdateDataPoints(S, 703, "RAW", t, t.AddHours(1), 5, 2));
        Assert.True(site.Raised("DBIL-0252"));
    }

    [Fact]
    public void HousekeepingCountsByTagListsModifiedDaysAndPurges()
    {
        using var site = new TestSite();
        DateTime t = new DateTime(2001, 1, 4);
        CedarDBDataShortTerm db = Clear(site, t);
        // The previous day is cleared too, because tag 705 gets a point there.
        Clear(site, t.AddDays(-1));
        db.InsertDataPoint(S, 704, IT, t, 1, 1, "");
        db.InsertDataPoint(S, 704, IT, t.AddMinutes(15), 1, 1, "");
        db.InsertDataPoint(S, 705, IT, t, 1, 1, "");
        db.InsertDataPoint(S, 705, IT, t.AddDays(-1), 1, 1, "");

        List<DataPointRecordCount> counts = db.GetRecordCount_DataPointsST_ByTag(S, t, t.AddDays(1)).ToList<DataPointRecordCount>();
        // Tag 705's point on the previous day lies outside the range, so it counts 1.
        Assert.Equal(new[] { (704, 2m), (705, 1m) }, counts.Select(c => (c.TagID, c.RecordCount)));
        // Days before the cut-off are left out, however recently they were written.
        Assert.StartsWith("2001-01-04", db.GetDaysWithModifiedData2(S, DateTime.Today.AddDays(-1), t));
        // Moving the cut-off back a day adds 2001-01-03, and the days are joined by commas.
        Assert.Contains("2001-01-03,2001-01-04", db.GetDaysWithModifiedData2(S, DateTime.Today.AddDays(-1), t.AddDays(-1)));
        // Returns the number of rows deleted: two for tag 704 and one for tag 705 on that day.
        Assert.Equal(3m, db.DeleteDataPointsSTRecords(S, t, t.AddDays(1).AddSeconds(-1)));
        Assert.Equal(0, db.GetRecordCount_DataPointsST_ByTag(S, t, t.AddDays(1)).Count);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void IOAuditGroupsKeepTheirDescriptionAndAuditValuesPerIO()
    {
        using var site = new TestSite();
        DateTime t = new DateTime(2001, 1, 5);
        CedarDBDataShortTerm db = Clear(site, t);
        // Returns the new group's GUID as a string.
        string strGroup = db.InsertNewIOAuditGroup(S, t, "<Desc>first</Desc>");
        Assert.True(Guid.TryParse(strGroup, out _));
        Assert.True(db.InsertIOAuditDataPoint(strGroup, S, "IO1", t, 1.5, "<x/>"));
        Assert.True(db.InsertIOAuditDataPoint2(new IOAuditDataPointClass { AuditGroupGUID = strGroup, SiteID = S, IOID = "IO2", TStamp = t.AddMinutes(1), NValue = 2 }));
        // XML entities in the batch are decoded ("IO&amp;3" becomes "IO&3"), and a point without
        // nv gets a DBNull value.
        Assert.True(db.InsertIOAuditDataPointMultiple(strGroup, S, "<IO id=\"IO&amp;3\" nv=\"3\"/><IO id=\"IO4\" xv=\"&lt;y/&gt;\"/>", t.AddMinutes(2).AddMilliseconds(250)));

        IOAuditGroup group = db.GetIOAuditGroup(S, strGroup);
        // The first and last timestamps span the group's points, down to the 250 milliseconds, and
        // the description is read from the Desc element in XValue.
        Assert.Equal((S, t, t.AddMinutes(2).AddMilliseconds(250), "first"), (group.SiteID, group.FirstTStamp, group.LastTStamp, group.get_Description(site.Main)));
        group.set_Description(site.Main, "second");
        // set_Description rewrites the Desc element in the group's XValue.
        Assert.Equal("<Desc>second</Desc>", group.XValue);
        Assert.Contains(db.GetIOAuditGroups(S).ToList<IOAuditGroup>(), g => g.AuditGroupGUID == strGroup);

        List<IOAuditDataPoint> data = db.GetIOAuditDataPoints(strGroup, S, "", t, t.AddDays(1)).ToList<IOAuditDataPoint>();
        Assert.Equal(new[] { "IO1", "IO2", "IO&3", "IO4" }, data.Select(p => p.IOID));
        Assert.Equal((1.5m, "<x/>", 3m, DBNull.Value, "<y/>"), ((decimal)data[0].NValue, data[0].XValue, (decimal)data[2].NValue, data[3].NValue, data[3].XValue));

        // Deleting the group returns its 4 points, and the group itself can no longer be read.
        Assert.Equal(4, db.DeleteIOAuditDataSTRecords(strGroup, S));
        Assert.Null(db.GetIOAuditGroup(S, strGroup));
        db.InsertIOAuditDataPoint(db.InsertNewIOAuditGroup(S, t, ""), S, "IO1", t, 1, "");
        // The range delete removes the one point of the new group.
        Assert.Equal(1m, db.DeleteIOAuditDataSTRecords2(S, t, t.AddHours(1)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void IOAuditReadsSelectByGroupAndByIOList()
    {
        using var site = new TestSite();
        DateTime t = new DateTime(2001, 1, 6);
        CedarDBDataShortTerm db = Clear(site, t);
        string strGroup = db.InsertNewIOAuditGroup(S, t, "");
        foreach (string strIO in new[] { "IO1", "IO2", "IO3" }) {db.InsertIOAuditDataPoint(strGroup, S, strIO, t, 1, "");}

        // The comma list selects only IO1 and IO3, and a range whose start and end are equal still
        // includes points at that instant.
        Assert.Equal(new[] { "IO1", "IO3" }, db.GetIOAuditDataPoints(strGroup, S, "IO1,IO3", t, t).ToList<IOAuditDataPoint>().Select(p => p.IOID));
        // An unknown group GUID gives an empty result.
        Assert.Equal(0, db.GetIOAuditDataPoints(Guid.NewGuid().ToString(), S, "", t, t).Count);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void UserNameIsCachedOnceFoundAndDBInfoNamesTheDatabase()
    {
        using var site = new TestSite();
        CedarDBDataShortTerm db = site.Main.CedarDBDataShortTerm;
        // An unknown site gives "" while nothing is cached yet; once a name has been found, the
        // same unknown site returns the cached name.
        Assert.Equal("", db.GetUserName("NOSITE"));
        Assert.Equal("talvaro", db.GetUserName(S));
        Assert.Equal("talvaro", db.GetUserName("NOSITE"));
        Assert.Equal("talvaro", db.GetUserNameNonCached(S));
        // GetDBInfo returns values keyed by name, here the database name.
        Assert.Equal("TalvaRoDataShortTerm", db.GetDBInfo(S)["DatabaseName"]);
    }
}
