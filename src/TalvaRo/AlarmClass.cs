using System;
using System.Xml;
using CodeArchitects.VB6Library;
using ZaltaDex;

namespace TalvaRo
{
    // The alarm record CedarDBAlarms creates and loads. XAckData holds the procedures' record of each
    // acknowledgement, <Ack><By>user</By><Date>..</Date><Comment>..</Comment></Ack>, and of each e-mail.
    [VB6Object("TalvaRo.AlarmClass")]
    public class AlarmClass : Alarm
    {
        private string mstrRecordGUID = "";
        private string mstrSiteID = "";
        private string mstrCategory = "";
        private AlarmSeverityEnum mlngSeverity;
        private string mstrAlarmMsg = "";
        private DateTime mdtmActiveDate;
        private DateTime mdtmInactiveDate;
        private string mstrXAckData = "";
        private string mstrXValue = "";
        private string mstrAlarmGroup = "";
        private string mstrAlarmSource = "";
        private AckHandlingMethodEnum mlngAckHandlingMethod;

        public string RecordGUID { get { return mstrRecordGUID; } set { mstrRecordGUID = value; } }
        public string SiteID { get { return mstrSiteID; } set { mstrSiteID = value; } }
        public string Category { get { return mstrCategory; } set { mstrCategory = value; } }
        public AlarmSeverityEnum Severity { get { return mlngSeverity; } set { mlngSeverity = value; } }
        public string AlarmMsg { get { return mstrAlarmMsg; } set { mstrAlarmMsg = value; } }
        public DateTime ActiveDate { get { return mdtmActiveDate; } set { mdtmActiveDate = value; } }
        public DateTime InactiveDate { get { return mdtmInactiveDate; } set { mdtmInactiveDate = value; } }
        public string XAckData { get { return mstrXAckData; } set { mstrXAckData = value; } }
        public string XValue { get { return mstrXValue; } set { mstrXValue = value; } }
        public string AlarmGroup { get { return mstrAlarmGroup; } set { mstrAlarmGroup = value; } }
        public string AlarmSource { get { return mstrAlarmSource; } set { mstrAlarmSource = value; } }
        public AckHandlingMethodEnum AckHandlingMethod { get { return mlngAckHandlingMethod; } set { mlngAckHandlingMethod = value; } }

        // An alarm without an inactive date (stored as NULL, loaded as the zero date) is still active.
        public bool IsActive
        {
            get { return UtilityFunctions.IsZeroDate(mdtmInactiveDate); }
        }

        // Serious and warning alarms need an acknowledgement; info and log-only entries do not.
        public bool IsAckRequired
        {
            get { return mlngSeverity == AlarmSeverityEnum.Serious || mlngSeverity == AlarmSeverityEnum.Warning; }
        }

        /// <summary>
        /// With AckHandlingMethod_AnyUser any acknowledgement counts; with AckHandlingMethod_EachUser
        /// only one by strUser (compared without case).
        /// </summary>
        public bool IsAcknowledged(string strUser)
        {
            if (VB6Helpers.Len(mstrXAckData) == 0) return false;

            foreach (XmlNode objNode in UtilityXMLDOMFunctions.ParseXmlFragment(null, mstrXAckData).SelectNodes("//Ack/By"))
            {
                if (mlngAckHandlingMethod != AckHandlingMethodEnum.AckHandlingMethod_EachUser || string.Equals(objNode.InnerText, strUser, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Acknowledges this alarm in the database for strUser, then reloads it from there.
        public bool Acknowledge(string strUser, CedarDBAlarms objCedarDBAlarms, string strOptionalUserComment)
        {
            bool blnReturn = objCedarDBAlarms.AckAlarm(mstrSiteID, mstrRecordGUID, strUser, strOptionalUserComment);
            if (blnReturn)
            {
                objCedarDBAlarms.RefreshAlarm(this);
            }
            return blnReturn;
        }
    }
}
