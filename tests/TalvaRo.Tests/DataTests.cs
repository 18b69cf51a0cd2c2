/*
 * Exercises the data database layer through the site's CedarDBData object: data points and their
 * history, lookups by stored procedure, bulk and XML batch updates, record locks, the daily job,
 * occurrences and constants with their cache. Each test opens a TestSite, deletes its own tag
 * range or ZZTEST constants with Clear, writes through db, then reads back and compares against
 * literal values derived from T0. Most tests end by asserting that site.Msgs is empty, and failure
 * cases assert instead that a given message code was raised. The helpers share the SITE constant,
 * so every call addresses the same sample site.
 */
using CodeArchitects.VB6Library;
using ZaltaDex;
using Daily = TalvaRo.ElriraEnum;

namespace TalvaRo.Tests;

// Data database: data points, occurrences and constants, each job through Main's CedarDBData.
// Each test works on its own tags (4000100 to 4000199) and days, which it clears first.
public class DataTests
{
    /// <summary>
    /// Every call here passes this site, so the rows written and the rows cleared by Clear are in
    /// the same site's data database.
    /// </summary>
    private const string SITE = TestSite.SITE;
    /// <summary>
    /// Base time for the data tests; every timestamp is T0 plus hours, minutes or days, so expected
    /// values like T0.AddHours(1) match exactly what was inserted.
    /// </summary>
    private static readonly DateTime T0 = new DateTime(2030, 1, 1);

    // Deletes what a test wrote before, or reads back a value no call reads; the statement names two
    // parameters, @first and @last. Gives the first value the statement returns.
    internal static object Clear(TestSite site, string strSql, object varFirst, object varLast)
    {
        // A new connection to the site's data database, opened with the third argument true and
        // disposed when the method returns.
        using var cn = UtilityDbFunctions.GetNewConnection(site.Main, site.Main.GetConnectionString_DataDB(SITE), true);
        using var cmd = cn.CreateCommand();
        cmd.CommandText = strSql;
        // Both parameters are always bound, even for a statement that uses only @first, as the
        // DasRole query does with null for @last.
        foreach ((string strName, object varValue) in new[] {("@first", varFirst), ("@last", varLast)})
        {
            var p = cmd.CreateParameter();
            p.ParameterName = strName;
            p.Value = varValue;
            cmd.Parameters.Add(p);
        }
        // ExecuteScalar yields the first column of the first row, so a DELETE gives nothing useful
        // while a SELECT gives the one value asked for.
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Must run before a test inserts: stale rows from an earlier run would make the first insert
    /// fail as a duplicate. It returns Main's shared CedarDBData, not a new object.
    /// </summary>
    private static CedarDBData NewData(TestSite site, int lngFirstTag, int lngLastTag)
    {
        Clear(site, "DELETE FROM DataPoints WHERE TagID BETWEEN @first AND @last", lngFirstTag, lngLastTag);
        return site.Main.CedarDBData;
    }

    private static DataPointBasic[] Points(CedarDBData db, int lngTag, string strInterval, DateTime dtmFirst, DateTime dtmLast)
    {
        // GetDataPoints returns an untyped collection; Cast and ToArray give a 0-based array in
        // the order the collection holds.
        return db.GetDataPoints(SITE, lngTag, strInterval, dtmFirst, dtmLast).Cast<DataPointBasic>().ToArray();
    }

    [Fact]
    public void DataPointsReadBackAsWritten()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000101, 4000101);
        Assert.True(db.InsertDataPoint(SITE, 4000101, "1H", T0, 10.5m, 1, "<TextValue>first</TextValue>"));
        Assert.True(db.InsertDataPoint(SITE, 4000101, "1H", T0.AddHours(1), 20, 2, ""));
        // Same tag, interval and time as the first insert, so it is refused and returns false.
        Assert.False(db.InsertDataPoint(SITE, 4000101, "1H", T0, 1, 1, ""));
        // Drops whatever the refused insert left in Msgs, so the final Assert.Empty checks only
        // the reads and updates below.
        site.Msgs.Clear();

        DataPointBasic[] arrPoints = Points(db, 4000101, "1H", T0, T0.AddHours(5));
        Assert.Equal(new object[] {10.5m, 20m}, arrPoints.Select(p => p.NValue));
        Assert.Equal(new object[] {1, 2}, arrPoints.Select(p => p.MC));
        // The first point's text comes from the TextValue element of its XValue; the second was
        // written with an empty XValue and reads back as "".
        Assert.Equal(("first", ""), (arrPoints[0].get_TextValue(site.Main), arrPoints[1].XValue));
        // The range starts at 01:00, so the T0 point is skipped and the 20 at 01:00 is the one
        // returned.
        Assert.Equal(T0.AddHours(1), db.GetDataPoint(SITE, 4000101, "1H", T0.AddHours(1), T0.AddHours(5)).StartDate);
        Assert.Equal(T0, db.GetEarliestTStampDataPoints(SITE, 4000101, "1H"));
        // Without a tag the earliest time covers the whole site, which can be no later than the T0
        // written above.
        Assert.InRange(db.GetEarliestTStampDataPoints(SITE), new DateTime(1900, 1, 1), T0);

        // Row-set rows count from 0, so row 1 is the 01:00 point; an OccStatus of 0 is what a
        // point without occurrence data shows, against 2 for the excursion point in the occurrence
        // test.
        DataPointRowSet rs = db.GetDataPointsRowSet(SITE, 4000101, "1H", T0, T0.AddHours(5), true, true);
        Assert.Equal(2, rs.RowCount);
        Assert.Equal((T0.AddHours(1), 20m, "first", 0), (rs.GetTStamp(1), rs.GetNValue(1), rs.GetTextValue(site.Main, 0), rs.GetOccStatus(0)));

        // set_TextValue changes only the in-memory XValue; UpdateXValue stores it, and the
        // read-back proves it reached the database.
        arrPoints[1].set_TextValue(site.Main, "second");
        Assert.True(db.UpdateXValue(SITE, 4000101, "1H", T0.AddHours(1), arrPoints[1].XValue));
        Assert.Equal("second", Points(db, 4000101, "1H", T0.AddHours(1), T0.AddHours(1))[0].get_TextValue(site.Main));
        // With an existing Data root holding TextValue, set_TextValue rewrites that element's text
        // in place.
        arrPoints[0].XValue = "<Data><TextValue>old</TextValue></Data>";
        arrPoints[0].set_TextValue(site.Main, "new");
        Assert.Equal("<Data><TextValue>new</TextValue></Data>", arrPoints[0].XValue);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void AnEditKeepsTheOriginalValueInTheHistory()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000102, 4000102);
        Assert.True(db.InsertDataPoint(SITE, 4000102, "1H", T0, 10.5m, 1, "<TextValue>t</TextValue>"));
        Assert.True(db.UpdateDataPoint(SITE, 4000102, "1H", T0, 12, 3, true, true, "<Note>n</Note>"));
        // The result asserted next is (14, 3): this call stores the value 14 but not its MC 4,
        // while the previous call with true stored MC 3.
        Assert.True(db.UpdateDataPoint(SITE, 4000102, "1H", T0, 14, 4, true, false));

        DataPointBasic dp = Points(db, 4000102, "1H", T0, T0)[0];
        Assert.Equal((14m, 3), (dp.NValue, dp.MC));
        object varNValue = null, varMC = null;
        // Both originals come back as strings, so they are parsed before comparison; they hold
        // 10.5 and 1 from the insert, not the later edits.
        dp.GetOriginalNValueAndMcFromXValue(site.Main, ref varNValue, ref varMC);
        Assert.Equal((10.5m, 1m), (decimal.Parse((string)varNValue), decimal.Parse((string)varMC)));
        Assert.Equal("t", dp.get_TextValue(site.Main));
        // The note passed to the first update stays in XValue next to the original values.
        Assert.Contains("<Note>n</Note>", dp.XValue);

        // Collections here start at 1, so [1] is the first "Original" history record, which holds
        // the inserted 10.5 and MC 1.
        DataPointBasic dpHistory = (DataPointBasic)db.GetDataPointsHistory(SITE, 4000102, "1H", T0, T0, "Original")[1];
        Assert.Equal((10.5m, 1), (dpHistory.NValue, Convert.ToInt32(dpHistory.MC)));
        // The row-set form of the same history counts from 0, so row 0 is that same record.
        Assert.Equal(10.5m, db.GetDataPointsHistoryRowSet(SITE, 4000102, "1H", T0, T0, "Original").GetNValue(0));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void DataPointByProcedureFindsThePercentileAndTheFirstMCMatch()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000103, 4000103);
        decimal[] arrValues = {5, 1, 4, 2, 3};
        // Values 5, 1, 4, 2, 3 land at hours 0 to 4 with MC 1, 2, 1, 2, 1 from i % 2 + 1.
        for (int i = 0; i < arrValues.Length; i++) {db.InsertDataPoint(SITE, 4000103, "1H", T0.AddHours(i), arrValues[i], i % 2 + 1, "");}

        // Sorted, the five points looked back on are 1, 2, 3, 4, 5, so the 50th percentile is 3.
        Assert.Equal(3m, db.GetDataPointByProcedure("csp_GetDataPoint_LookBackPercentileVMC", SITE, 4000103, "1H", T0.AddHours(4), 5, 50).NValue);
        // The expected 4 is the point at 02:00, the largest of the points from 02:00 to 04:00 (4,
        // 2 and 3), which is what a 100th percentile gives.
        Assert.Equal(4m, db.GetDataPointByProcedure("csp_GetDataPoint_LookBackPercentileVMC", SITE, 4000103, "1H", T0.AddHours(4), 3, 100, T0.AddHours(1), "1").NValue);
        // From 00:30 with MC "2", the match is the MC 2 point at 01:00, the first one after that
        // time.
        Assert.Equal(T0.AddHours(1), db.GetDataPointByProcedure("csp_GetDataPoint_FirstMCMatchVMC", SITE, 4000103, "1H", T0.AddMinutes(30), 0, "2").StartDate);
        // From 03:00 with MC "1", the match is the MC 1 point at 02:00, the one just before that
        // time.
        Assert.Equal(T0.AddHours(2), db.GetDataPointByProcedure("csp_GetDataPoint_FirstMCMatchVMC", SITE, 4000103, "1H", T0.AddHours(3), 1, "1").StartDate);
        Assert.Empty(site.Msgs);
        // Msgs is checked first because this call names a procedure that is not there; the
        // assertion is only that it gives null.
        Assert.Null(db.GetDataPointByProcedure("csp_NoSuchProcedure", SITE, 4000103, "1H", T0));
    }

    [Fact]
    public void UpdateDataPointsEditsARangeInBulkOrOneByOneWhenPointsAreMissing()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000104, 4000104);
        // Points exist only at 00:00 and 00:30 of the 15-minute interval; 00:15 and 00:45 are
        // missing.
        db.InsertDataPoint(SITE, 4000104, "15N", T0, 1, 1, "");
        db.InsertDataPoint(SITE, 4000104, "15N", T0.AddMinutes(30), 1, 1, "");

        Assert.True(db.UpdateDataPoints(SITE, 4000104, "15N", T0, T0.AddMinutes(45), 7, 2));
        // The update filled in the missing 00:15 and 00:45, so four points now cover the range.
        Assert.Equal(new[] {T0, T0.AddMinutes(15), T0.AddMinutes(30), T0.AddMinutes(45)}, Points(db, 4000104, "15N", T0, T0.AddHours(1)).Select(p => p.StartDate));
        // MC is null here, and all four points keep the MC 2 from the first update while taking
        // the value 8.
        Assert.True(db.UpdateDataPoints(SITE, 4000104, "15N", T0, T0.AddMinutes(45), 8, null, true, false));
        Assert.All(Points(db, 4000104, "15N", T0, T0.AddHours(1)), p => Assert.Equal((8m, 2), (p.NValue, p.MC)));
        Assert.Empty(site.Msgs);

        // The "RAW" interval is refused, returns false and raises DBIL-0162.
        Assert.False(db.UpdateDataPoints(SITE, 4000104, "RAW", T0, T0.AddMinutes(45), 7, 2));
        Assert.True(site.Raised("DBIL-0162"));
    }

    [Fact]
    public void LockedPointsKeepTheirValuesUntilUnlocked()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000105, 4000105);
        db.InsertDataPoint(SITE, 4000105, "1H", T0, 1, 1, "");
        Assert.True(db.UpdateDataPointsRecordLockStatus(SITE, 4000105, "1H", T0, T0.AddHours(1), true));
        // The point is locked, so this update leaves the value 1 in place.
        db.UpdateDataPoint(SITE, 4000105, "1H", T0, 2, 2);
        DataPointBasic dp = Points(db, 4000105, "1H", T0, T0)[0];
        Assert.Equal((1m, true), (dp.NValue, dp.IsLocked));

        Assert.True(db.UpdateDataPointsRecordLockStatus(SITE, 4000105, "1H", T0, T0.AddHours(1), false));
        // After unlocking, the same update is applied and the value becomes 2.
        db.UpdateDataPoint(SITE, 4000105, "1H", T0, 2, 2);
        dp = Points(db, 4000105, "1H", T0, T0)[0];
        Assert.Equal((2m, false), (dp.NValue, dp.IsLocked));
    }

    [Fact]
    public void UpdateDataPointMultipleAppliesTheBatchAndCountsIt()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000106, 4000106);
        for (int i = 0; i < 3; i++) {db.InsertDataPoint(SITE, 4000106, "1H", T0.AddHours(i), 1, 1, "");}
        // Locks the 02:00 point so the batch's node for it is counted as locked rather than
        // updated.
        db.UpdateDataPointsRecordLockStatus(SITE, 4000106, "1H", T0.AddHours(2), T0.AddHours(2), true);
        // The hour is written as "0" plus one digit, which is right for hours 0 to 9 and covers
        // the 0 to 3 used here.
        string Node(int lngHour, string strValues) =>
            "<DataPoint><TagID>4000106</TagID><IntervalType>1H</IntervalType><StartDate>2030-01-01T0" + lngHour + ":00:00</StartDate>" + strValues + "</DataPoint>";
        // Nodes: 00:00 with new values (update), 01:00 with none (delete), 02:00 locked, 03:00 not
        // yet stored (insert), and a last node with only a TagID.
        string strXml = Node(0, "<NValue>5</NValue><MC>3</MC>") + Node(1, "") + Node(2, "<NValue>5</NValue>") + Node(3, "<NValue>6</NValue>")
                        + "<DataPoint><TagID>4000106</TagID></DataPoint>";

        // Starting at -1 shows that the call sets every counter.
        int lngNodes = -1, lngUpdated = -1, lngInserted = -1, lngDeleted = -1, lngLocked = -1;
        Assert.True(db.UpdateDataPointMultiple(SITE, strXml, ref lngNodes, ref lngUpdated, ref lngInserted, ref lngDeleted, ref lngLocked));
        // Four nodes are counted, not five, so the node with only a TagID is left out; one each
        // was updated, inserted, deleted and locked.
        Assert.Equal((4, 1, 1, 1, 1), (lngNodes, lngUpdated, lngInserted, lngDeleted, lngLocked));
        // 01:00 is gone, 02:00 keeps its locked 1 and 03:00 holds the inserted 6, so the values
        // read 5, 1, 6.
        Assert.Equal(new object[] {5m, 1m, 6m}, Points(db, 4000106, "1H", T0, T0.AddHours(3)).Select(p => p.NValue));
    }

    // Runs the daily job on tag 4000107's day point with the given options; gives the value, MC and stored value.
    private static (object, object, object) DailyJob(CedarDBData db, Daily.QtrHrBckupBehavEnum lngQtrHr, Daily.DayTrailingIntRxPrecEnum lngTrailing)
    {
        // varNValue and varMC are what the job worked out; the third item is the day point's
        // stored value read back afterwards.
        Assert.True(db.UpdateDayNValueAndMCFromAllParamsForDailyTagXa(SITE, 4000107, "D", lngQtrHr, lngTrailing, out object varNValue, out object varMC));
        return (varNValue, varMC, Points(db, 4000107, "D", T0.AddDays(1), T0.AddDays(1))[0].NValue);
    }

    [Fact]
    public void TheDailyValueComesFromTheLatestReadingBeforeEightOClock()
    {
        using var site = new TestSite();
        CedarDBData db = NewData(site, 4000107, 4000107);
        DateTime dtmDay = T0.AddDays(1);
        // The day point of 2 January exists with no value, for the job to fill.
        db.InsertDataPoint(SITE, 4000107, "D", dtmDay, null, null, "");
        db.InsertDataPoint(SITE, 4000107, "15N", T0.AddHours(23), 4, 4, "");
        // Only a 15-minute reading at 23:00 on 1 January exists, so with quarter hours as backup
        // it supplies 4 and MC 4.
        Assert.Equal((4m, 4, 4m), DailyJob(db, Daily.QtrHrBckupBehavEnum.qhbbQtrHrAsBackup, Daily.DayTrailingIntRxPrecEnum.dtipUseDayTrailingReadings));
        // Ignoring quarter hours leaves no reading, so the job gives DBNull for both, and the day
        // point still holds the 4 from the run before.
        Assert.Equal((DBNull.Value, DBNull.Value, 4m), DailyJob(db, Daily.QtrHrBckupBehavEnum.qhbbIgnoreQtrHr, Daily.DayTrailingIntRxPrecEnum.dtipUseDayTrailingReadings));

        db.InsertDataPoint(SITE, 4000107, "1H", T0.AddHours(9), 5, 1, "");
        db.InsertDataPoint(SITE, 4000107, "1H", dtmDay.AddHours(7), 7, 2, "");
        db.InsertDataPoint(SITE, 4000107, "1H", dtmDay.AddHours(9), 9, 3, "");
        // With day-trailing readings used, the 07:00 reading on 2 January (7, MC 2) is taken;
        // 09:00 that day is not used.
        Assert.Equal((7m, 2, 7m), DailyJob(db, Daily.QtrHrBckupBehavEnum.qhbbQtrHrAsBackup, Daily.DayTrailingIntRxPrecEnum.dtipUseDayTrailingReadings));
        // With both options ignoring, the result falls back to 5 from 09:00 on 1 January.
        Assert.Equal((5m, 1, 5m), DailyJob(db, Daily.QtrHrBckupBehavEnum.qhbbIgnoreQtrHr, Daily.DayTrailingIntRxPrecEnum.dtipIgnoreDayTrailingReadings));
        Assert.Empty(site.Msgs);
    }

    // Points of 2030-02-01: at 01:00 one with an excursion caused by tag 5000150 (unit 5, not
    // excludable), at 03:00 one with a downtime caused by tag 4000150 (unit 4, excludable).
    private static CedarDBData WriteOccurrences(TestSite site)
    {
        CedarDBData db = NewData(site, 4000108, 4000109);
        DateTime dtmDay = new DateTime(2030, 2, 1);
        // 4000108 has one point at 03:00; 4000109 has points at 01:00 and 02:00, and only 01:00
        // gets occurrence data.
        db.InsertDataPoint(SITE, 4000108, "1H", dtmDay.AddHours(3), 1, 1, "");
        db.InsertDataPoint(SITE, 4000109, "1H", dtmDay.AddHours(1), 1, 1, "");
        db.InsertDataPoint(SITE, 4000109, "1H", dtmDay.AddHours(2), 1, 1, "");
        // Sets value 3, MC 9 and a DasRole of "Primary" along with the downtime data.
        Assert.True(db.UpdateOccurrenceData(SITE, 4000108, "1H", dtmDay.AddHours(3), 3, 9, true,
            "<Downtime><SourceTagID>4000150</SourceTagID><IsExcludable>true</IsExcludable></Downtime>", strDasRole: "Primary"));
        // Value and MC are null, and the point keeps its stored value 1.
        Assert.True(db.UpdateOccurrenceData(SITE, 4000109, "1H", dtmDay.AddHours(1), null, null, false,
            "<Excursion><SourceTagID>5000150</SourceTagID><IsExcludable>false</IsExcludable></Excursion>"));
        return db;
    }

    private static int[] OccurrenceTags(CedarDBData db, bool blnShowDown = true, bool blnShowExceed = true,
        OccurrenceExclusionFilter lngFilter = OccurrenceExclusionFilter.ShowAll, bool blnOrderByTag = false, object varList = null)
    {
        DateTime dtmDay = new DateTime(2030, 2, 1);
        // Covers all of 2 February and reduces each returned record to its TagID for easy
        // comparison.
        return db.GetOccurrenceDataPoints(SITE, dtmDay, dtmDay.AddDays(1), blnShowDown, blnShowExceed, lngFilter, blnOrderByTag, varList)
                 .Cast<DataPointRecord>().Select(r => r.TagID).ToArray();
    }

    [Fact]
    public void OccurrencesComeBackWithTheirData()
    {
        using var site = new TestSite();
        CedarDBData db = WriteOccurrences(site);
        DataPointRecord[] arrRecords = db.GetOccurrenceDataPoints(SITE, new DateTime(2030, 2, 1), new DateTime(2030, 2, 2)).Cast<DataPointRecord>().ToArray();

        // By default records come in time order, so the 01:00 excursion of 4000109 is ahead of the
        // 03:00 downtime of 4000108; the 02:00 point has no occurrence and is absent.
        Assert.Equal(new[] {4000109, 4000108}, arrRecords.Select(r => r.TagID));
        Assert.Equal((1m, false, true, 5000150), (arrRecords[0].NValue, arrRecords[0].OccData.HasDowntime, arrRecords[0].OccData.HasExcursion,
            arrRecords[0].OccData.ExcursionSourceTagID));
        Assert.Equal((SITE, "1H", 3m, 9, true, 4000150, true), (arrRecords[1].SiteID, arrRecords[1].IntervalType, arrRecords[1].NValue, arrRecords[1].MC,
            arrRecords[1].OccData.HasDowntime, arrRecords[1].OccData.DowntimeSourceTagID, arrRecords[1].OccData.DowntimeIsExcludable));
        Assert.Matches("^[0-9a-f-]{36}$", arrRecords[0].RecordGUID);
        // Ordering by tag reverses the two.
        Assert.Equal(new[] {4000108, 4000109}, OccurrenceTags(db, blnOrderByTag: true));
        // OccStatus 2 is what the excursion point at 01:00 shows, against 0 for a point without
        // occurrence data.
        Assert.Equal(2, db.GetDataPointsRowSet(SITE, 4000109, "1H", new DateTime(2030, 2, 1), new DateTime(2030, 2, 2), false, true).GetOccStatus(0));
        Assert.Equal("", arrRecords[0].get_TextValue(site.Main));
        arrRecords[0].XValue = "<Data><TextValue>old</TextValue></Data>";
        arrRecords[0].set_TextValue(site.Main, "new");
        Assert.Equal("<Data><TextValue>new</TextValue></Data>", arrRecords[0].XValue);
        // Clear is used here as a plain query to read back the DasRole passed to
        // UpdateOccurrenceData.
        Assert.Equal("Primary", Clear(site, "SELECT DasRole FROM DataPoints WHERE RecordID = @first", arrRecords[1].RecordGUID, null));
        Assert.Empty(site.Msgs);

        // 4000108 has no point at 04:00, so the update returns false and raises DBIL-0742.
        Assert.False(db.UpdateOccurrenceData(SITE, 4000108, "1H", new DateTime(2030, 2, 1, 4, 0, 0), 1, 1, true, ""));
        Assert.True(site.Raised("DBIL-0742"));
    }

    [Fact]
    public void OccurrencesAreNarrowedByTypeExclusionAndTagOrUnitList()
    {
        using var site = new TestSite();
        CedarDBData db = WriteOccurrences(site);

        // Hiding downtimes leaves only the excursion of 4000109.
        Assert.Equal(new[] {4000109}, OccurrenceTags(db, blnShowDown: false));
        Assert.Equal(new[] {4000108}, OccurrenceTags(db, lngFilter: OccurrenceExclusionFilter.ShowOnlyExcludable));
        Assert.Equal(new[] {4000109}, OccurrenceTags(db, lngFilter: OccurrenceExclusionFilter.DontShowExcludable));
        // A list holding the source tag 4000150 picks the downtime it caused.
        Assert.Equal(new[] {4000108}, OccurrenceTags(db, varList: new[] {4000150}));
        // A list holding the unit number 5 picks the excursion from tag 5000150.
        Assert.Equal(new[] {4000109}, OccurrenceTags(db, varList: new[] {5}));
        // A single number, not an array, works as a one-item list: unit 4 gives 4000108.
        Assert.Equal(new[] {4000108}, OccurrenceTags(db, varList: 4));
        // Tags and units can be mixed; both records return in time order.
        Assert.Equal(new[] {4000109, 4000108}, OccurrenceTags(db, varList: new[] {4000150, 5}));
        Assert.Empty(site.Msgs);

        // An empty site ID gives null and raises DBIL-0220.
        Assert.Null(db.GetOccurrenceDataPoints("", new DateTime(2030, 2, 1), new DateTime(2030, 2, 2)));
        Assert.True(site.Raised("DBIL-0220"));
    }

    private static CedarDBData NewConstants(TestSite site)
    {
        // Removes every constant of SITE whose ConstID starts with ZZTEST, so saves below make new
        // records.
        Clear(site, "DELETE FROM Constants WHERE SiteID = @first AND ConstID LIKE @last", SITE, "ZZTEST%");
        return site.Main.CedarDBData;
    }

    [Fact]
    public void ConstantRecordsAreSavedReadAndDeleted()
    {
        using var site = new TestSite();
        CedarDBData db = NewConstants(site);
        // An empty GUID is passed in, and the save fills it with the new record's GUID.
        string strGUID = "";
        Assert.True(db.SaveConstantRecord(ref strGUID, SITE, "C5HGTRAP", "ZZTEST1", T0, T0.AddDays(10), 2.5m, "<Trap>A</Trap>"));
        Assert.Matches("^[0-9a-f-]{36}$", strGUID);
        // Saved with SiteID "s1 ", yet this record shows up among SITE's traps read further down.
        var objRecord = new ConstantRecord {SiteID = "s1 ", ConstClass = "C5HGTRAP", ConstID = "ZZTEST2", StartDate = T0, NValue = 7};
        Assert.True(objRecord.Save(db));

        ConstantRecord[] arrRecords = db.GetConstantRecords(SITE, null, null, "C5HGTRAP", "ZZTEST1").Cast<ConstantRecord>().ToArray();
        Assert.Equal((strGUID, SITE, T0, T0.AddDays(10), 2.5m, "<Trap>A</Trap>"), (arrRecords[0].RecordGUID, arrRecords[0].SiteID,
            arrRecords[0].StartDate, arrRecords[0].EndDate, arrRecords[0].NValue, arrRecords[0].XValue));
        arrRecords[0].NValue = 3.5m;
        // The record already has a GUID, so the save keeps it rather than making a new one.
        Assert.True(db.SaveConstantRecord2(arrRecords[0]));
        Assert.Equal(strGUID, arrRecords[0].RecordGUID);

        ConstantHgTrap[] arrTraps = db.GetConstantClasses(SITE, "C5HGTRAP", T0, T0).Cast<ConstantHgTrap>().ToArray();
        // Other trap records can exist at the site, so only the ZZTEST ones are compared.
        Assert.Equal(new object[] {3.5m, 7m}, arrTraps.Where(t => t.Record.ConstID.StartsWith("ZZTEST")).Select(t => t.Record.NValue));
        Assert.Empty(site.Msgs);
        // An unknown class gives an empty result and raises DBIL-0484.
        Assert.Empty(db.GetConstantClasses(SITE, "C5OTHER"));
        Assert.True(site.Raised("DBIL-0484"));

        Assert.True(objRecord.Delete(db));
        Assert.True(db.DeleteConstantRecord(SITE, strGUID));
        Assert.Empty(db.GetConstantRecords(SITE, null, null, "C5HGTRAP", "ZZTEST1"));
        Assert.Empty(db.GetConstantRecords(SITE, null, null, "C5HGTRAP", "ZZTEST2"));
    }

    [Fact]
    public void TheConstantsCacheFindsTheRecordOfADateUntilRefreshed()
    {
        using var site = new TestSite();
        CedarDBData db = NewConstants(site);
        string strGUID = "";
        db.SaveConstantRecord(ref strGUID, SITE, "ZZCLASS", "ZZTEST3", T0, T0.AddDays(9), 1, "");
        strGUID = "";
        // The empty end date leaves the second record open, so it is also found fifty years later.
        db.SaveConstantRecord(ref strGUID, SITE, "ZZCLASS", "ZZTEST3", T0.AddDays(20), VB6Helpers.EmptyDate, 2, "");
        ConstantsCache objCache = db.ConstantsCache;

        // The first record ends on day 9 and still covers that day.
        Assert.Equal(1m, objCache.GetConstantRecord(SITE, "ZZCLASS", "ZZTEST3", T0.AddDays(9)).NValue);
        // Day 15 falls between the records, so nothing is found.
        Assert.Null(objCache.GetConstantRecord(SITE, "ZZCLASS", "ZZTEST3", T0.AddDays(15)));
        Assert.Equal(2m, objCache.GetConstantRecord(SITE, "ZZCLASS", "ZZTEST3", T0.AddYears(50)).NValue);

        strGUID = "";
        db.SaveConstantRecord(ref strGUID, SITE, "ZZCLASS", "ZZTEST3", T0.AddDays(10), T0.AddDays(19), 3, "");
        // The cache still holds two records: the third one saved above is not seen until the entry
        // is cleared.
        Assert.Equal(2, objCache.GetConstantRecords(SITE, "ZZCLASS", "ZZTEST3").Count);
        objCache.ClearCache(SITE, "ZZCLASS", "ZZTEST3");
        // After ClearCache for this key the cache reloads and finds the day 10 to 19 record.
        Assert.Equal(3m, objCache.GetConstantRecord(SITE, "ZZCLASS", "ZZTEST3", T0.AddDays(15)).NValue);
        db.DeleteConstantRecord(SITE, strGUID);
        objCache.RefreshAllCaches();
        // The record was deleted and every cache refreshed, so day 15 is empty again.
        Assert.Null(objCache.GetConstantRecord(SITE, "ZZCLASS", "ZZTEST3", T0.AddDays(15)));
        Assert.Empty(site.Msgs);
    }
}
