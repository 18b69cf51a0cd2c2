using CodeArchitects.VB6Library;

namespace TalvaRo.Tests;

public class AlarmsTests
{
    private const string SITE = TestSite.SITE;
    private static readonly DateTime T0 = new DateTime(2030, 1, 2, 8, 0, 0);

    // The site's alarms cleared through the class's own range delete (open at both ends).
    private static CedarDBAlarms Alarms(TestSite site)
    {
        CedarDBAlarms db = site.Main.CedarDBAlarms;
        db.DeleteAlarmRecords(SITE, DateTime.MinValue, DateTime.MinValue);
        return db;
    }

    private static Alarm Create(CedarDBAlarms db, AlarmSeverityEnum lngSeverity, int lngMinutes, string strCategory = "PROCESS", DateTime dtmInactive = default)
    {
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
        Assert.Equal(new[] {AlarmSeverityEnum.Warning, AlarmSeverityEnum.Serious}, lst.Select(a => a.Severity));
        Assert.Equal(objSerious.RecordGUID, lst[1].RecordGUID);
        Assert.Equal(("STACK", T0.AddMinutes(5), T0.AddMinutes(20), "<V>1</V>"), (lst[0].Category, lst[0].ActiveDate, lst[0].InactiveDate, lst[0].XValue));
        Assert.True(lst[1].IsActive && !lst[0].IsActive);

        Assert.Equal(3, db.GetAlarmsForRealTimeWebDisplay(SITE, T0.AddHours(1)).Count);
        Assert.Equal(AlarmSeverityEnum.Info, db.GetEarliestActiveAlarm(SITE).Severity);
        Assert.True(db.DoUnackedAlarmsExist(SITE, T0, T0.AddHours(1)));
        Assert.Empty(site.Msgs);
    }
}
