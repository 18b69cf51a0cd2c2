/*
 * Checks the QA record calls of the CedarDBData taken from a TestSite's Main: saving, reading
 * back, updating and deleting records, filtering and ordering them, combining a day's zero and
 * upscale calibrations, and reporting bad tables or duplicate GUIDs. Each test first calls NewQA
 * to empty both QA tables for its tag range. It then writes its own records through Save, which
 * fills the shared columns and calls SaveQARecord2, and reads them back through the query methods.
 * WriteDailyRecords lays down one fixed set of four daily records that three of the tests query.
 * Most tests end by asserting that site.Msgs is empty, so any raised message fails them, while the
 * error-path tests check site.Raised for given codes instead.
 */
using CodeArchitects.VB6Library;
using ZaltaDex;

namespace TalvaRo.Tests;

// Data database: QA records, each job through Main's CedarDBData on records first saved
// through it. The tests use tags 5500100 to 5500199, which each clears first, and days of 2031.
public class DataQATests
{
    /// <summary>
    /// Taken from TestSite so that the records saved here carry the same site that every query
    /// below asks for.
    /// </summary>
    private const string SITE = TestSite.SITE;
    /// <summary>
    /// All four lie inside the 5500100 to 5500199 range that NewQA clears; two record tags and two
    /// source tags let the tag and source filters pick records apart.
    /// </summary>
    private const int TAG = 5500101, TAG2 = 5500102, SRC = 5500150, SRC2 = 5500151;
    /// <summary>
    /// D0 to D3 spans 2031-01-10 to 2031-01-13, which holds every WriteDailyRecords row, the last
    /// starting at 2031-01-12 08:00.
    /// </summary>
    private static readonly DateTime D0 = new DateTime(2031, 1, 10), D3 = D0.AddDays(3);

    /// <summary>
    /// Deletes rows from both QADaily and QATests before returning the database, so a rerun starts
    /// with no leftover records for these tags.
    /// </summary>
    private static CedarDBData NewQA(TestSite site)
    {
        // The two trailing arguments fill @first and @last, as they do in the INSERT near the end
        // of this class.
        DataTests.Clear(site, "DELETE FROM QADaily WHERE TagID BETWEEN @first AND @last; "
                              + "DELETE FROM QATests WHERE TagID BETWEEN @first AND @last", 5500100, 5500199);
        return site.Main.CedarDBData;
    }

    // Fills the record's columns (the parameter names it in the tests) and saves it through SaveQARecord2.
    private static T Save<T>(CedarDBData db, QATableEnum lngTable, T rec, string strName, int lngTag, int lngSrc, string strType,
                             DateTime dtmStart, string strResult = "OK") where T : IQARecord
    {
        (rec.SiteID, rec.TagID, rec.SourceTagID, rec.Parameter, rec.SpanScale, rec.TestType) = (SITE, lngTag, lngSrc, strName, "HIGH", strType);
        (rec.QAStartDate, rec.QAEndDate, rec.Result) = (dtmStart, dtmStart.AddMinutes(30), strResult);
        // Asserting here makes a failed write stop the test at the save, rather than showing up
        // later as a missing read.
        Assert.True(db.SaveQARecord2(rec, lngTable));
        // Returns the same instance so callers can read the RecordGUID that the save filled in, as
        // the calibration and combined tests do.
        return rec;
    }

    /// <summary>
    /// Save stores each name in Parameter, and the array keeps the collection's order, so name
    /// assertions check the sort order as well as membership.
    /// </summary>
    private static string[] Names(System.Collections.IEnumerable col) => col.Cast<IQARecord>().Select(r => r.Parameter).ToArray();

    [Fact]
    public void AQARecordIsSavedReadBackUpdatedAndDeleted()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        // The 250 milliseconds make the exact comparison further down also prove that the start
        // time keeps its milliseconds.
        DateTime dtmStart = new DateTime(2031, 1, 1, 8, 0, 0, 250);
        // Passed by ref as empty; SaveQARecord fills in a new GUID of 36 lowercase hex digits and
        // dashes.
        string strGUID = "";
        // The null end date comes back as DateTime.MinValue, and the last argument is stored as
        // the record's XValue.
        Assert.True(db.SaveQARecord(ref strGUID, SITE, QATableEnum.QATests, TAG, SRC, "NOX", "LOW", "C5RATA", dtmStart, null, "FAIL", "<Note>n</Note>"));
        Assert.Matches("^[0-9a-f-]{36}$", strGUID);

        // With no test type passed, the lookup returns a plain QARecord.
        var rec = (QARecord)db.GetQARecord(SITE, QATableEnum.QATests, strGUID);
        Assert.Equal((strGUID, SITE, TAG, SRC, "NOX", "LOW", "C5RATA"), (rec.RecordGUID, rec.SiteID, rec.TagID, rec.SourceTagID, rec.Parameter, rec.SpanScale, rec.TestType));
        Assert.Equal((dtmStart, DateTime.MinValue, "FAIL", "<Note>n</Note>"), (rec.QAStartDate, rec.QAEndDate, rec.Result, rec.XValue));
        // The same GUID looked up in the other table gives null, so lookups never cross tables.
        Assert.Null(db.GetQARecord(SITE, QATableEnum.QADaily, strGUID));

        rec.Result = "OK";
        // Saving an existing record updates it in place: the GUID is unchanged and the new result
        // is read back.
        Assert.True(rec.Save(db, QATableEnum.QATests));
        Assert.Equal((strGUID, "OK"), (rec.RecordGUID, db.GetQARecord(SITE, QATableEnum.QATests, strGUID).Result));
        Assert.Empty(site.Msgs);

        // After Delete, the same lookup returns null.
        Assert.True(rec.Delete(db, QATableEnum.QATests));
        Assert.Null(db.GetQARecord(SITE, QATableEnum.QATests, strGUID));
    }

    [Fact]
    public void ACalibrationComesBackAsQACalRecordWithItsXValue()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        DateTime dtmStart = new DateTime(2031, 1, 2, 2, 0, 0);
        // Regs is given in lower case and read back in upper case; FailBelow is left unset and
        // reads back false.
        var cal = new QACalRecord {GasLevel = CalGasLevel.CalGasLevel_High, RefValue = 50m, MeasValue = 51.5m, AllowableDrift = 2.5m,
            InstrumentSpan = 100m, Regs = "40cfr75", FailAbove = true, OnlineStatus = CalOnlineStatus.CalOnlineStatus_Offline,
            CylinderExpDate = new DateTime(2032, 5, 6), InjectionEndTStamp = dtmStart.AddMinutes(9), DasRole = "Primary"};
        Save(db, QATableEnum.QADaily, cal, "SO2", TAG, SRC, "C5CAL", dtmStart);

        // Passing the test type makes the lookup return a QACalRecord with the calibration fields
        // filled.
        var rec = (QACalRecord)db.GetQARecord(SITE, QATableEnum.QADaily, cal.RecordGUID, "C5CAL");
        Assert.Equal((CalGasLevel.CalGasLevel_High, 50m, 51.5m, 2.5m, 100m, "40CFR75"),
            (rec.GasLevel, (decimal)rec.RefValue, (decimal)rec.MeasValue, (decimal)rec.AllowableDrift, (decimal)rec.InstrumentSpan, rec.Regs));
        Assert.Equal((true, false, CalOnlineStatus.CalOnlineStatus_Offline, new DateTime(2032, 5, 6), dtmStart.AddMinutes(9), "Primary"),
            ((bool)rec.FailAbove, (bool)rec.FailBelow, rec.OnlineStatus, rec.CylinderExpDate, rec.InjectionEndTStamp, rec.DasRole));
        Assert.Equal((dtmStart, dtmStart.AddMinutes(30), "OK", cal.XValue), (rec.QAStartDate, rec.QAEndDate, rec.Result, rec.XValue));
        // Every field this test type needs was set, so VitalFieldsAreNull is false.
        Assert.False(rec.VitalFieldsAreNull);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void VitalFieldsDependOnTheTestTypeAndTheRecordValueTypeIsACalibration()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        string strRecordValue = DBDataQAConstants.cstrQADailyTestType_RecordValue;
        // Only Regs, RefValue and MeasValue are set; GasLevel, AllowableDrift and InstrumentSpan
        // stay unset for the checks below.
        Save(db, QATableEnum.QADaily, new QACalRecord {Regs = "40CFR60", RefValue = 3m, MeasValue = 3m}, "O2", TAG, SRC, strRecordValue, new DateTime(2031, 1, 4));
        // The collection is indexed from 1, as Item(1) is elsewhere, so [1] is its first record.
        var rec = (QACalRecord)db.GetQARecords(SITE, QATableEnum.QADaily, new DateTime(2031, 1, 4), new DateTime(2031, 1, 5),
                                               strExpectedQATestType: DBDataQAConstants.cstrQADailyTestTypeList_AllDailyQA)[1];
        // Sets each test type in turn on the one record and reads VitalFieldsAreNull, so every
        // check sees the record's current fields; the last type passed stays set afterwards.
        bool[] Vital(params string[] arrTypes) => arrTypes.Select(t => {rec.TestType = t; return rec.VitalFieldsAreNull;}).ToArray();

        // With drift, gas level and span unset, C5CAL and C5SIMPLECHK report missing fields, while
        // the record-value type, the beam intensity check and C5OTHER do not.
        Assert.Equal(new[] {false, true, true, false, false}, Vital(strRecordValue, "C5CAL", "C5SIMPLECHK", "C5BEAMINTENSITYCHK", "C5OTHER"));
        rec.AllowableDrift = 1m;
        // Setting AllowableDrift satisfies C5SIMPLECHK only; C5CAL and the single-injection check
        // still lack fields.
        Assert.Equal(new[] {true, false, true}, Vital("C5CAL", "C5SIMPLECHK", "C5PS9SINGLEINJCALCHK"));
        (rec.GasLevel, rec.InstrumentSpan) = (CalGasLevel.CalGasLevel_Zero, 10m);
        // Adding a gas level and an instrument span completes both C5CAL and the triple-injection
        // check.
        Assert.Equal(new[] {false, false}, Vital("C5CAL", "C5PS9TRIPLEINJCALCHK"));
        rec.MeasValue = null;
        // Without MeasValue, both the record-value type and the beam intensity check report
        // missing fields.
        Assert.Equal(new[] {true, true}, Vital(strRecordValue, "C5BEAMINTENSITYCHK"));
        (rec.MeasValue, rec.SourceTagID) = (3m, 0);
        // With MeasValue restored, a SourceTagID of 0 still counts as missing for the record-value
        // type and for C5INTFCHK.
        Assert.Equal(new[] {true, true}, Vital(strRecordValue, "C5INTFCHK"));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void ALinearityComesBackWithItsInjectionsProtocolGasesKeyAndLimits()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        DateTime dtmStart = new DateTime(2031, 1, 3, 7, 0, 0);
        // The low-max limit is set to -99, and the high-max limit, never set, also reads back as
        // -99; Reasons comes back upper-cased as "LATE".
        var lin = new QALinearityRecord {QAStartDate = dtmStart, IsAborted = true, Reasons = "late", CustomAllowableRefPctOfSpanLowMin = 5, CustomAllowableRefPctOfSpanLowMax = -99};
        // CreateNew adds the injection to the record's collection and returns it for filling.
        QALinearityInjection inj = lin.Injections.CreateNew();
        (inj.RunNumber, inj.GasLevel, inj.RefValue, inj.MeasValue, inj.InjectionStartTStamp) = ("1", LinearityGasLevel.LinearityGasLevel_Low, 40m, 41m, VB6Helpers.TimeSerial(8, 15, 42));
        // This run number "?" reads back as "", the "N/A" reference value is kept as text, and the
        // unset MeasValue reads back null.
        inj = lin.Injections.CreateNew();
        (inj.RunNumber, inj.GasLevel, inj.RefValue, inj.InjectionStartTStamp) = ("?", LinearityGasLevel.LinearityGasLevel_Span, "N/A", dtmStart.AddMinutes(50).AddSeconds(10));
        // The lowercase gas type and cylinder ID come back upper-cased, as the copy check below
        // shows.
        QAProtocolGas gas = lin.ProtocolGases.CreateNew();
        (gas.GasLevel, gas.GasTypeCode, gas.CylinderID, gas.CylinderExpDate, gas.CylinderGasValue) = (LinearityGasLevel.LinearityGasLevel_Mid, "so2", "cc1", new DateTime(2032, 1, 2), 99.5m);
        // Writes the sync key into XValue before the save; the key must already be present in the
        // record that is read back.
        lin.SetRedundantDasSyncKey();
        Save(db, QATableEnum.QATests, lin, "SO2", TAG, SRC, "C5LINEARITY", dtmStart);

        var rec = (QALinearityRecord)db.GetQARecord(SITE, QATableEnum.QATests, lin.RecordGUID, "C5LINEARITY");
        Assert.Equal((lin.XValue, true, "LATE", 5m, -99m, -99m), (rec.XValue, rec.IsAborted, rec.Reasons, rec.CustomAllowableRefPctOfSpanLowMin,
            rec.CustomAllowableRefPctOfSpanLowMax, rec.CustomAllowableRefPctOfSpanHighMax));
        QALinearityInjection[] arrInj = rec.Injections.ToArray();
        Assert.Equal(("1", LinearityGasLevel.LinearityGasLevel_Low, 40m, 41m), (arrInj[0].RunNumber, arrInj[0].GasLevel, arrInj[0].RefValue, arrInj[0].MeasValue));
        Assert.Equal(("", LinearityGasLevel.LinearityGasLevel_Span, "N/A", null), (arrInj[1].RunNumber, arrInj[1].GasLevel, arrInj[1].RefValue, arrInj[1].MeasValue));
        // The first injection was stored as a time of day only, 08:15:42; the method puts it on
        // the passed date, 2031-02-01, and drops the seconds, giving 08:15:00.
        Assert.Equal(new DateTime(2031, 2, 1, 8, 15, 0), arrInj[0].GetInjectionStartTStampForBreeze(new DateTime(2031, 2, 1, 23, 0, 0)));
        // A full timestamp comes back unchanged, whatever date is passed.
        Assert.Equal(dtmStart.AddMinutes(50).AddSeconds(10), arrInj[1].GetInjectionStartTStampForBreeze(new DateTime(2031, 2, 1)));
        Assert.Contains("<RedundantDasSyncKey>20310103T075000i</RedundantDasSyncKey>", rec.XValue);
        rec.QAStartDate = dtmStart.AddDays(1);
        // The start date was moved a day, yet XValue still equals the saved one, so a key already
        // present is not rewritten.
        rec.SetRedundantDasSyncKey();
        Assert.Equal(lin.XValue, rec.XValue);

        // The copy target comes from a fresh record's collection, so every field checked below
        // must come from CopyFrom.
        QAProtocolGas gasCopy = new QALinearityRecord().ProtocolGases.CreateNew();
        gasCopy.CopyFrom(rec.ProtocolGases.Item(1));
        Assert.Equal((LinearityGasLevel.LinearityGasLevel_Mid, "SO2", "CC1", new DateTime(2032, 1, 2), (object)99.5m),
            (gasCopy.GasLevel, gasCopy.GasTypeCode, gasCopy.CylinderID, gasCopy.CylinderExpDate, gasCopy.CylinderGasValue));
        QALinearityInjectionCollection colInj = rec.Injections;
        // Item is indexed from 1, so this removes the low injection and leaves the span one.
        colInj.Remove(colInj.Item(1));
        Assert.Equal(LinearityGasLevel.LinearityGasLevel_Span, Assert.Single(rec.Injections).GasLevel);
        QAProtocolGasCollection colGas = rec.ProtocolGases;
        colGas.Remove(colGas.Item(1));
        Assert.Empty(rec.ProtocolGases);
        Assert.Empty(site.Msgs);
    }

    // QADaily records of 2031-01-10 to 12, named A1 to A3 (TAG, C5CAL) and B1 (TAG2, C5SIMPLECHK).
    private static CedarDBData WriteDailyRecords(TestSite site)
    {
        // Start-time order is A1 (D0 08:00), B1 (D0 09:00), A2 (day 2, 08:00) and A3 (day 3,
        // 08:00); only A1 uses SRC2 and is a QACalRecord, and B1 and A2 are the two FAIL results.
        CedarDBData db = NewQA(site);
        Save(db, QATableEnum.QADaily, new QACalRecord(), "A1", TAG, SRC2, "C5CAL", D0.AddHours(8));
        Save(db, QATableEnum.QADaily, new QARecord(), "B1", TAG2, SRC, "C5SIMPLECHK", D0.AddHours(9), "FAIL");
        Save(db, QATableEnum.QADaily, new QARecord(), "A2", TAG, SRC, "C5CAL", D0.AddDays(1).AddHours(8), "FAIL");
        Save(db, QATableEnum.QADaily, new QARecord(), "A3", TAG, SRC, "C5CAL", D0.AddDays(2).AddHours(8));
        return db;
    }

    [Fact]
    public void TheLatestAndEarliestRecordsAreThoseOfTheWholeFilteredSet()
    {
        using var site = new TestSite();
        CedarDBData db = WriteDailyRecords(site);
        // Among TAG's C5CAL records in the window, A3 starts last.
        Assert.Equal("A3", db.GetQARecordLatest(SITE, QATableEnum.QADaily, D0, D3, "C5CAL", TAG).Parameter);
        Assert.Equal("A1", db.GetQARecordEarliest(SITE, QATableEnum.QADaily, D0, D3, "C5CAL").Parameter);
        // With no type or tag filter, the latest and earliest records are still A3 and A1, across
        // both tags.
        Assert.Equal(("A3", "A1"), (db.GetQARecordLatest(SITE, QATableEnum.QADaily, D0, D3).Parameter, db.GetQARecordEarliest(SITE, QATableEnum.QADaily, D0, D3).Parameter));
        Assert.Equal(new[] {"A3"}, Names(db.GetQARecordsLatest(SITE, QATableEnum.QADaily, D0, D3)));
        Assert.Equal(new[] {"A1"}, Names(db.GetQARecordsEarliest(SITE, QATableEnum.QADaily, D0, D3)));
        // The end bound equals A2's start time and A2 is still returned, so the end is inclusive;
        // SRC leaves out A1.
        Assert.Equal("A2", db.GetQARecordLatest(SITE, QATableEnum.QADaily, D0, D0.AddDays(1).AddHours(8), "C5CAL", lngSourceTagID: SRC).Parameter);
        // QATests holds no rows in this window, so the call returns null.
        Assert.Null(db.GetQARecordLatest(SITE, QATableEnum.QATests, D0, D3));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void QARecordsAreFilteredSortedCountedAndTyped()
    {
        using var site = new TestSite();
        CedarDBData db = WriteDailyRecords(site);
        // The type list may be separated by a comma and a space; results come in start-time order.
        Assert.Equal(new[] {"A1", "B1", "A2", "A3"}, Names(db.GetQARecords(SITE, QATableEnum.QADaily, D0, D3, "C5CAL, C5SIMPLECHK")));
        Assert.Equal(new[] {"B1", "A2"}, Names(db.GetQARecords(SITE, QATableEnum.QADaily, D0, D3, blnOnlyReturnNonOkRecords: true)));
        // Ordering by PID puts A2 before B1, unlike the start-time order used above.
        Assert.Equal(new[] {"A2", "B1"}, Names(db.GetQARecords(SITE, QATableEnum.QADaily, D0, D3, strResult: "FAIL", blnOrderByPID: true)));
        Assert.Equal(new[] {"A1"}, Names(db.GetQARecords(SITE, QATableEnum.QADaily, D0, D3, lngTagID: TAG, lngSourceTagID: SRC2, strSpanScale: "HIGH")));
        Assert.Equal(new[] {"A2"}, Names(db.GetQARecords(SITE, QATableEnum.QADaily, D0.AddDays(1), D0.AddDays(2), strParameter: "A2")));
        // An unset end is not open-ended: the count drops from 4 to 2.
        Assert.Equal((4, 2), (db.GetQADailyCount(SITE, D0, D3), db.GetQADailyCount(SITE, D0, DateTime.MinValue)));
        Assert.Equal(2, db.GetQADailyCount(SITE, DateTime.MinValue, D0.AddDays(2).AddHours(8)));
        Assert.Empty(site.Msgs);

        // Asking for C5CAL leaves out B1 and returns A2 and A3 as QACalRecord as well, although
        // they were saved as plain QARecord; the DBIL-0186 checked below is raised during this
        // call, after the empty-message check.
        IQARecord[] arrCal = db.GetQARecords(SITE, QATableEnum.QADaily, D0, D3, strExpectedQATestType: "C5CAL").Cast<IQARecord>().ToArray();
        Assert.Equal(new[] {"A1", "A2", "A3"}, Names(arrCal));
        Assert.All(arrCal, r => Assert.IsType<QACalRecord>(r));
        Assert.True(site.Raised("DBIL-0186"));
    }

    [Fact]
    public void TagListsAndSourceTagListsNarrowTheRecords()
    {
        using var site = new TestSite();
        CedarDBData db = WriteDailyRecords(site);
        // A null source list applies no source filter.
        Assert.Equal(new[] {"A1", "A2", "A3"}, Names(db.GetQARecordsForTagList(SITE, QATableEnum.QADaily, new[] {TAG}, null, D0, D3, "", false, false)));
        // The source list keeps B1, A2 and A3, and the first flag leaves out A3, the only OK one
        // of them.
        Assert.Equal(new[] {"B1", "A2"}, Names(db.GetQARecordsForTagList(SITE, QATableEnum.QADaily, new[] {TAG, TAG2}, new[] {SRC}, D0, D3, "", true, false)));
        // A null tag list returns all four, and with the second flag set they come in this order
        // rather than by start time.
        Assert.Equal(new[] {"B1", "A2", "A3", "A1"}, Names(db.GetQARecordsForTagList(SITE, QATableEnum.QADaily, null, null, D0, D3, "", false, true)));

        // With source SRC2 only A1 matches, and the trailing true makes it come back as a
        // QACalRecord.
        IList<IQARecord> lstRecords = db.GetQARecords2(SITE, QATableEnum.QADaily, D0, D3, "C5CAL", SRC2, true);
        Assert.Equal(new[] {"A1"}, Names(lstRecords));
        Assert.IsType<QACalRecord>(lstRecords[0]);
        Assert.Equal(new[] {"B1", "A2", "A3"}, Names(db.GetQARecords2(SITE, QATableEnum.QADaily, D0, D3, "C5CAL,C5SIMPLECHK", new[] {SRC})));
        Assert.Equal(new[] {"A1", "A2", "A3"}, Names(db.GetQARecords2(SITE, QATableEnum.QADaily, D0, D3, "C5CAL", sourceTagList: null)));
        Assert.Empty(site.Msgs);

        // A tag-list read from QATests returns null and raises DBIL-0180.
        Assert.Null(db.GetQARecordsForTagList(SITE, QATableEnum.QATests, new[] {TAG}, null, D0, D3, "", false, false));
        Assert.True(site.Raised("DBIL-0180"));
    }

    [Fact]
    public void ZeroAndUpscaleCalibrationsOfADayComeBackCombined()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        DateTime dtmDay = new DateTime(2031, 1, 20, 2, 0, 0);
        // The zero and upscale calibrations share a start time and parameter but have different
        // source tags and results, so the combined record shows which source and result belong to
        // each half.
        var zero = Save(db, QATableEnum.QADaily, new QACalRecord {GasLevel = CalGasLevel.CalGasLevel_Zero, MeasValue = 0.5m}, "SO2", TAG, SRC, "C5CAL", dtmDay);
        var upscale = Save(db, QATableEnum.QADaily, new QACalRecord {GasLevel = CalGasLevel.CalGasLevel_High}, "SO2", TAG, SRC2, "C5CAL", dtmDay, "FAIL");
        // The next day holds two zero calibrations and one mid, which the duplicate check below
        // relies on.
        foreach (CalGasLevel lngLevel in new[] {CalGasLevel.CalGasLevel_Zero, CalGasLevel.CalGasLevel_Mid, CalGasLevel.CalGasLevel_Zero})
        {
            Save(db, QATableEnum.QADaily, new QACalRecord {GasLevel = lngLevel}, "SO2", TAG, SRC2, "C5CAL", dtmDay.AddDays(1));
        }

        // Asked as of noon on the first day, up to five combined records come back, but there is
        // only one: the zero and upscale pair.
        QADailyCombined[] arrTop = db.GetQADailyCombinedTopCalRecords(SITE, TAG, "C5CAL", dtmDay.AddHours(12), 5).Cast<QADailyCombined>().ToArray();
        QADailyCombined c = Assert.Single(arrTop);
        Assert.Equal((SITE, TAG, "SO2", "HIGH", "C5CAL", dtmDay, false), (c.SiteID, c.TagID, c.Parameter, c.SpanScale, c.TestType, c.QAStartDate, c.IsDuplicate));
        Assert.Equal((zero.RecordGUID, "OK", SRC, 0.5m), (c.ZeroRecordGUID, c.ZeroResult, c.ZeroSourceTagID, (decimal)c.ZeroCalRecord.MeasValue));
        Assert.Equal((upscale.RecordGUID, "FAIL", SRC2, CalGasLevel.CalGasLevel_High), (c.UpscaleRecordGUID, c.UpscaleResult, c.UpscaleSourceTagID, c.UpscaleCalRecord.GasLevel));
        // The combined record for the next day, with its two zero calibrations, is flagged as a
        // duplicate.
        Assert.True(db.GetQADailyCombinedTopCalRecords(SITE, TAG, "C5CAL", dtmDay.AddDays(2), 1).Cast<QADailyCombined>().Single().IsDuplicate);

        // With no source filter, the tag list yields one combined record per day, in date order.
        Assert.Equal(new[] {dtmDay, dtmDay.AddDays(1)}, db.GetQADailyCombinedForTagList(SITE, new[] {TAG}, null, dtmDay, dtmDay.AddDays(2))
                                                           .Cast<QADailyCombined>().Select(r => r.QAStartDate));
        Assert.Equal(2, db.GetQADailyCombinedForTagList2(SITE, new[] {TAG, TAG2}, new[] {SRC2}, dtmDay, dtmDay.AddDays(2)).Count);
        // TAG2 has no calibrations in this range, so the result is empty.
        Assert.Empty(db.GetQADailyCombinedForTagList2(SITE, new[] {TAG2}, null, dtmDay, dtmDay.AddDays(2)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void CgaLinearityRecordsComeBackAsLinearityRecords()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        DateTime dtmDay = new DateTime(2031, 1, 25);
        foreach ((string strName, int lngSrc, string strType) in new[] {("G1", SRC, "C5CGA"), ("G2", SRC2, "C5CGA"), ("L1", SRC, "C5LINEARITY")})
        {
            var lin = new QALinearityRecord {Regs = "40cfr60"};
            lin.Injections.CreateNew().MeasValue = 7m;
            Save(db, QATableEnum.QATests, lin, strName, TAG, lngSrc, strType, dtmDay);
        }

        // Only the two C5CGA records match, and both come back as linearity records with their
        // injections.
        IList<QALinearityRecord> lstCga = db.GetCgaLinearityRecords(SITE, QATableEnum.QATests, dtmDay, dtmDay.AddDays(1), "C5CGA", strExpectedQATestType: "C5CGA");
        Assert.Equal(new[] {"G1", "G2"}, Names(lstCga));
        Assert.Equal(("40CFR60", 7m), (lstCga[0].Regs, lstCga[0].Injections.Item(1).MeasValue));
        // The upper-cased regs read back and the lowercase "sdapcd192" are both recognized.
        Assert.True(DBDataQAConstants.IsQARegsRecognized(lstCga[0].Regs) && DBDataQAConstants.IsQARegsRecognized("sdapcd192"));
        Assert.Equal(new[] {"G2"}, Names(db.GetCgaLinearityRecords(SITE, QATableEnum.QATests, dtmDay, dtmDay.AddDays(1), "C5CGA", sourceTagList: new[] {SRC2})));
        // Filtering by TAG and SRC with both types expected returns the CGA and the linearity
        // record from that source.
        Assert.Equal(new[] {"G1", "L1"}, Names(db.GetCgaLinearityRecords(SITE, QATableEnum.QATests, dtmDay, dtmDay.AddDays(1), lngTagID: TAG,
                                                                        sourceTagList: new[] {SRC}, strExpectedQATestType: "C5CGA,C5LINEARITY")));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void AnInvalidTableOrATwiceStoredGUIDIsReported()
    {
        using var site = new TestSite();
        CedarDBData db = NewQA(site);
        var rec = Save(db, QATableEnum.QADaily, new QARecord(), "D1", TAG, SRC, "C5CAL", new DateTime(2031, 1, 28));
        // Copies the saved row under the same RecordID with Result "COPY", so one GUID is stored
        // twice.
        DataTests.Clear(site, "INSERT INTO QADaily (RecordID, SiteID, TagID, TestType, Result) "
                              + "SELECT q.RecordID, q.SiteID, q.TagID, q.TestType, @last FROM QADaily q WHERE q.RecordID = @first", rec.RecordGUID, "COPY");
        // The lookup still returns a record with that GUID, while it reports the two rows it
        // found.
        Assert.Equal(rec.RecordGUID, db.GetQARecord(SITE, QATableEnum.QADaily, rec.RecordGUID).RecordGUID);
        Assert.True(site.Raised("DBIL-0172: Found 2 QA records"));

        // 0 is used as a table value that each call below rejects, returning null or false and
        // raising its own code.
        var lngBadTable = (QATableEnum)0;
        string strGUID = "";
        Assert.Null(db.GetQARecord(SITE, lngBadTable, rec.RecordGUID));
        Assert.Null(db.GetQARecords(SITE, lngBadTable, DateTime.MinValue, DateTime.MinValue));
        Assert.False(db.SaveQARecord(ref strGUID, SITE, lngBadTable, TAG, SRC, "", "", "C5CAL", DateTime.Now, null, "", ""));
        Assert.False(db.DeleteQARecord(SITE, rec.RecordGUID, lngBadTable));
        Assert.All(new[] {"DBIL-0170", "DBIL-0177", "DBIL-0188", "DBIL-0191"}, c => Assert.True(site.Raised(c)));
        // The lookup after the delete returns null, although a lookup returned a record while two
        // rows existed, so the delete removed both rows.
        Assert.True(db.DeleteQARecord(SITE, rec.RecordGUID, QATableEnum.QADaily));
        Assert.Null(db.GetQARecord(SITE, QATableEnum.QADaily, rec.RecordGUID));
    }
}
