namespace TalvaRo
{
    // The alarm enums CedarDBAlarms uses; the values are those the Alarms database stores and sorts by.
    public enum AlarmSeverityEnum
    {
        Serious = 1,
        Warning = 2,
        Info = 3,
        LogOnly = 4
    }

    public enum AEAlarmSortEnum
    {
        AEAlarmSort_ActiveDate = 0
    }

    // Whether one acknowledgement clears an alarm for every user, or each user has to acknowledge it.
    public enum AckHandlingMethodEnum
    {
        AckHandlingMethod_AnyUser = 0,
        AckHandlingMethod_EachUser = 1
    }
}
