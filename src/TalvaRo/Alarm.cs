/*
 * Defines the alarm record that CedarDBAlarms creates, loads and acknowledges. AlarmClass
 * implements it, deriving IsActive from InactiveDate and IsAcknowledged from the acknowledgement
 * XML in XAckData.
 */
using System;

namespace TalvaRo
{
    // One alarm record of the Alarms database, as CedarDBAlarms creates, loads and acknowledges it.
    public interface Alarm
    {
        string RecordGUID { get; set; }
        string SiteID { get; set; }
        string Category { get; set; }
        AlarmSeverityEnum Severity { get; set; }
        string AlarmMsg { get; set; }
        DateTime ActiveDate { get; set; }
        DateTime InactiveDate { get; set; }
        string XAckData { get; set; }
        string XValue { get; set; }
        string AlarmGroup { get; set; }
        string AlarmSource { get; set; }
        AckHandlingMethodEnum AckHandlingMethod { get; set; }
        bool IsActive { get; }
        bool IsAckRequired { get; }
        bool IsAcknowledged(string strUser);
        /// <summary>
        /// AlarmClass refreshes the record from the database only when AckAlarm succeeds, so a
        /// failed acknowledgement leaves its fields unchanged.
        /// </summary>
        bool Acknowledge(string strUser, CedarDBAlarms objCedarDBAlarms, string strOptionalUserComment);
    }
}
