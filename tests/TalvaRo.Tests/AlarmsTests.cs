/*
 * Tests CedarDBAlarms against a live TestSite database. Each test opens a disposable site, empties
 * the site's alarm table through Alarms, creates alarms at minute offsets from T0, and reads them
 * back through the class's own queries. Creation, acknowledgement, inactivation, emailing and
 * range deletes are checked through what later queries return. Most tests end by asserting that
 * site.Msgs is empty, while a few assert that a particular message code was raised.
 */
using CodeArchitects.VB6Library;

namespace TalvaRo.Tests;

public class AlarmsTests
{
    private const string SITE = TestSite.SITE;
    /// <summary>
    /// Alarms are created 1 to 30 minutes after T0, so a query from T0 to T0 + 1 hour covers every
    /// alarm a test makes.
    /// </summary>
    private static readonly DateTime T0 = new DateTime(2020, 1, 2, 8, 0, 0);

    // The site's alarms cleared through the class's own range delete (open at both ends).
    private static CedarDBAlarms Alarms(TestSite site)
    {
        CedarDBAlarms db = site.Main.CedarDBAlarms;
        db.DeleteAlarmRecords(SITE, DateTime.MinValue, DateTime.MinValue);
        return db;
    }

    private static Alarm Create(CedarDBAlarms db, AlarmSeverityEnum lngSeverity, int lngMinutes, string strCategory = "PROCESS", DateTime dtmInactive = default)
    {
        // A default dtmInactive (DateTime.MinValue) leaves the alarm active, and the message is
        // "msg " plus the severity name, e.g. "msg Serious", which the ordering checks below rely
        // on.
        return db.CreateNewAlarmRecord(SITE, strCategory, lngSeverity, "msg " + lngSeverity, T0.AddMinutes(lngMinutes), dtmInactive, "<V>1</V>", "GRP", "SRC");
    }

    [Fact]
    public void AlarmsAreReadBackWithSeverityCategoryAndDates()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        Alarm objSerious = Create(db, AlarmSeverityEnum.Serious, 10);
        Create(db, AlarmSeverityEnum.Warning, 5, "STACK", T0.AddMinutes(20));
        Create(db, AlarmSeverityEnum.Info, 1);

        List<Alarm> lst = db.GetAlarms(SITE, T0, T0.AddHours(1)).ToList<Alarm>();
        // With the default flags the Info alarm at minute 1 is left out, and the rest come back in
        // active-date order: the Warning at minute 5 comes before the Serious at minute 10.
        Assert.Equal(new[] {AlarmSeverityEnum.Warning, AlarmSeverityEnum.Serious}, lst.Select(a => a.Severity));
        Assert.Equal(objSerious.RecordGUID, lst[1].RecordGUID);
        Assert.Equal(("STACK", T0.AddMinutes(5), T0.AddMinutes(20), "<V>1</V>"), (lst[0].Category, lst[0].ActiveDate, lst[0].InactiveDate, lst[0].XValue));
        Assert.True(lst[1].IsActive && !lst[0].IsActive);

        // The web display counts all three alarms, including the Info and the inactive Warning.
        Assert.Equal(3, db.GetAlarmsForRealTimeWebDisplay(SITE, T0.AddHours(1)).Count);
        // The Warning at minute 5 is inactive, so the earliest active alarm is the Info at minute
        // 1.
        Assert.Equal(AlarmSeverityEnum.Info, db.GetEarliestActiveAlarm(SITE).Severity);
        Assert.True(db.DoUnackedAlarmsExist(SITE, T0, T0.AddHours(1)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void SeverityAndCategoryFiltersPickTheAlarms()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        Create(db, AlarmSeverityEnum.Serious, 1, "STACK");
        Create(db, AlarmSeverityEnum.Info, 2, "FLOW");
        Create(db, AlarmSeverityEnum.LogOnly, 3, "STATUS");
        Create(db, AlarmSeverityEnum.Warning, 4, "LOW FLOW");

        // The category list is comma-separated, and the spaces around its names do not matter.
        // Results follow date order, so STACK (minute 1) comes before LOW FLOW (minute 4),
        // whatever the list order.
        Assert.Equal(new[] {"STACK", "LOW FLOW"}, db.GetAlarms(SITE, T0, T0.AddHours(1), "LOW FLOW , STACK").ToList<Alarm>().Select(a => a.Category));
        // Clearing the first two severity flags and setting the last two returns only the Info and
        // LogOnly alarms.
        Assert.Equal(new[] {AlarmSeverityEnum.Info, AlarmSeverityEnum.LogOnly},
            db.GetAlarms(SITE, T0, T0.AddHours(1), "", false, false, true, true).ToList<Alarm>().Select(a => a.Severity));
        Assert.False(db.DoUnackedAlarmsExist(SITE, T0, T0.AddHours(1), false, false));
        Assert.True(db.DoUnackedAlarmsExist(SITE, T0, T0.AddHours(1), false, true));
    }

    [Fact]
    public void AlarmsAreCreatedAndLogLinesWritten()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        Alarm objNew = Create(db, AlarmSeverityEnum.Serious, 1);
        Assert.True(Guid.TryParse(objNew.RecordGUID, out _));
        db.CreateNewAlarmRecord2(SITE, "STACK", AlarmSeverityEnum.Warning, "two", T0.AddMinutes(2), default, "", "", "SRC");
        Alarm objX = db.CreateNewAlarmRecordWithXValue(SITE, "STACK", AlarmSeverityEnum.Info, "three", T0.AddMinutes(3), default, "GRP", "SRC", "<X>3</X>");
        Assert.Empty(site.Msgs);
        db.WriteStrToAlarmLog(SITE, T0.AddMinutes(4), "a log line");
        // The log line is still stored even though DBIL-0133 is raised; it comes back as a STATUS,
        // LogOnly record whose inactive date is its own time.
        Assert.True(site.Raised("DBIL-0133"));

        var lst = db.GetAlarms(SITE, T0, T0.AddHours(1), "", true, true, true, true).ToList<Alarm>();
        Assert.Equal(new[] {"msg Serious", "two", "three", "a log line"}, lst.Select(a => a.AlarmMsg));
        Assert.Equal((objX.RecordGUID, "<X>3</X>", "GRP"), (lst[2].RecordGUID, lst[2].XValue, lst[2].AlarmGroup));
        Assert.Equal(("STATUS", AlarmSeverityEnum.LogOnly, T0.AddMinutes(4)), (lst[3].Category, lst[3].Severity, lst[3].InactiveDate));
    }

    [Fact]
    public void AlarmsAreAcknowledgedByUsers()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        Alarm objA = Create(db, AlarmSeverityEnum.Serious, 1);
        Alarm objB = Create(db, AlarmSeverityEnum.Warning, 2);

        // The GUID list has empty entries at the front, in the middle and at the end; only objA is
        // acknowledged, so objB keeps unacknowledged alarms in the range.
        db.AckAlarms(SITE, "bob", "," + objA.RecordGUID + ",,", "");
        // The collection GetAlarms returns is keyed by RecordGUID.
        Assert.True(db.GetAlarms(SITE, T0, T0.AddHours(1))[objA.RecordGUID] is Alarm a && a.IsAcknowledged("bob"));
        Assert.True(db.DoUnackedAlarmsExist(SITE, T0, T0.AddHours(1)));

        Collection6 col = new Collection6();
        col.Add(objB, objB.RecordGUID);
        // The user name and comment hold XML special characters, which must come back escaped in
        // XAckData.
        db.AckAlarms2("ann & co", col, "seen <ok>");
        Assert.Contains("<By>ann &amp; co</By>", objB.XAckData);
        Assert.Contains("<Comment>seen &lt;ok&gt;</Comment>", objB.XAckData);
        Assert.False(db.DoUnackedAlarmsExist(SITE, T0, T0.AddHours(1)));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void AckRulesForEachUserAndEmptyGuids()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        db.DefaultAckHandlingMethod = AckHandlingMethodEnum.AckHandlingMethod_EachUser;
        Alarm objA = Create(db, AlarmSeverityEnum.Serious, 1);
        Assert.False(objA.IsAcknowledged("bob"));
        // Under EachUser an acknowledgement counts only for its own user, and "BOB" matches "bob"
        // ignoring case; ann stays unacknowledged.
        objA.Acknowledge("BOB", db, "");
        Assert.True(objA.IsAcknowledged("bob"));
        Assert.False(objA.IsAcknowledged("ann"));

        // An empty GUID gives false without raising any message.
        Assert.False(db.MarkAsEmailed(SITE, "", "ops@site"));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void AlarmsAreInactivatedMarkedAsEmailedAndDeletedByRange()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        Alarm objA = Create(db, AlarmSeverityEnum.Serious, 1);
        Create(db, AlarmSeverityEnum.Serious, 2);
        Create(db, AlarmSeverityEnum.Warning, 30);

        Assert.True(db.InactivateAlarm(objA, "off"));
        Assert.False(((Alarm)db.GetAlarms(SITE, T0, T0.AddHours(1))[objA.RecordGUID]).IsActive);
        // With objA inactive, the earliest active alarm is the one at minute 2.
        Assert.Equal(T0.AddMinutes(2), db.GetEarliestActiveAlarm(SITE).ActiveDate);
        Assert.True(db.InactivateAllActiveAlarms(SITE));
        Assert.Null(db.GetEarliestActiveAlarm(SITE));

        Assert.True(db.MarkAsEmailed(SITE, objA.RecordGUID, "ops&<x>"));
        Assert.Contains("<To>ops&amp;&lt;x&gt;</To>", ((Alarm)db.GetAlarms(SITE, T0, T0.AddHours(1))[objA.RecordGUID]).XAckData);

        // The range T0 to T0 + 10 minutes holds the alarms at minutes 1 and 2; the Warning at
        // minute 30 survives.
        Assert.Equal(2, db.DeleteAlarmRecords(SITE, T0, T0.AddMinutes(10)));
        Assert.Equal(1, db.GetAlarms(SITE, T0, T0.AddHours(1)).Count);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void RealTimeDisplayKeepsActiveUnackedAndRecentlyInactiveAlarms()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        DateTime dtmNow = T0.AddMinutes(60);
        Create(db, AlarmSeverityEnum.Info, 1, "RECENT", dtmNow.AddMinutes(-5));
        Create(db, AlarmSeverityEnum.Info, 2, "OLD", dtmNow.AddMinutes(-30));
        Create(db, AlarmSeverityEnum.Serious, 3, "ACTIVE");
        Alarm objUnacked = Create(db, AlarmSeverityEnum.Warning, 4, "UNACKED", dtmNow.AddMinutes(-40));

        // Lists the categories shown to bob at dtmNow, keeping inactive alarms that ended within
        // lngMinutes. With 10, RECENT (ended 5 minutes ago) shows and OLD (30 minutes ago) does
        // not, while UNACKED (ended 40 minutes ago) shows because bob has not acknowledged it.
        // Results run newest active date first.
        string Shown(int lngMinutes) => string.Join(",", db.GetAlarmsForRealTimeDisplay(SITE, "bob", T0, dtmNow, "", true, true, true, false, lngMinutes, dtmNow).ToList<Alarm>().Select(a => a.Category));
        Assert.Equal("UNACKED,ACTIVE,RECENT", Shown(10));
        Assert.Equal("UNACKED,ACTIVE", Shown(0));
        objUnacked.Acknowledge("bob", db, "");
        // Once acknowledged, UNACKED drops out, and with a 30-minute window OLD, which ended
        // exactly 30 minutes ago, is kept.
        Assert.Equal("ACTIVE,OLD,RECENT", Shown(30));
    }

    [Fact]
    public void UserNameDBInfoAndTheDefaultAckHandlingMethod()
    {
        using var site = new TestSite();
        CedarDBAlarms db = Alarms(site);
        Assert.Equal("talvaro", db.GetUserNameNonCached(SITE));
        Assert.Equal("talvaro", db.GetUserName(SITE));
        Assert.Equal("TalvaRoAlarms", db.GetDBInfo(SITE)["DatabaseName"]);

        db.DefaultAckHandlingMethod = AckHandlingMethodEnum.AckHandlingMethod_EachUser;
        Create(db, AlarmSeverityEnum.Serious, 1);
        // A new alarm takes the database object's DefaultAckHandlingMethod.
        Assert.Equal(AckHandlingMethodEnum.AckHandlingMethod_EachUser, db.GetEarliestActiveAlarm(SITE).AckHandlingMethod);
    }

    [Fact]
    public void ASiteWithoutSettingsReportsAndGivesTheFailureValues()
    {
        using var site = new TestSite();
        // This test skips Alarms, because NOSITE has no settings and there is nothing to clear.
        CedarDBAlarms db = site.Main.CedarDBAlarms;
        Assert.Equal(0, db.GetAlarms("NOSITE", T0, T0.AddHours(1)).Count);
        Assert.True(site.Raised("DBIL-0299"));
        // Each call on the unknown site gives its failure value: -1 from the delete and null from
        // the create.
        Assert.Equal(-1, db.DeleteAlarmRecords("NOSITE", T0, T0));
        Assert.Null(db.CreateNewAlarmRecord("NOSITE", "X", AlarmSeverityEnum.Info, "m", T0, default, "", "", "S"));
        db.RefreshAlarm(new AlarmClass {SiteID = "NOSITE"});
        Assert.False(site.Raised("DBIL-0143"));
    }
}
