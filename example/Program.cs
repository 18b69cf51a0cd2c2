// The library's example: a calling program creates Main from the settings file, prints every
// message the library raises, and makes a call or two through each database class.
using TalvaRo;

const string SITE = "S1";
using var objMain = new Main();
objMain.MsgRaised += (lngType, strMsg) => { if (lngType != C7mMsgs.MsgTypeEnum.Diag1Msg) Console.WriteLine("[" + lngType + "] " + strMsg); };

CedarDBConfig objConfig = objMain.CedarDBConfig;
Console.WriteLine("Config: user " + objConfig.GetUserName(SITE) + ", " + objConfig.GetLookupRecords(SITE, ConfigTableEnum.UserConfigTable, "C5LOOKUP").Count + " lookup items");

CedarDBData objData = objMain.CedarDBData;
objData.UpdateDataPoint(SITE, 4000001, "1H", DateTime.Today, 12.5m, 1);
Console.WriteLine("Data: " + objData.GetDataPoints(SITE, 4000001, "1H", DateTime.Today, DateTime.Today.AddDays(1)).Count + " points of tag 4000001 today");

CedarDBDataShortTerm objShortTerm = objMain.CedarDBDataShortTerm;
Console.WriteLine("DataShortTerm: " + objShortTerm.GetIOAuditGroups(SITE).Count + " IO audit groups");

CedarDBRealtime objRealtime = objMain.CedarDBRealtime;
Console.WriteLine("Realtime: clock " + objRealtime.GetClock(SITE) + ", " + objRealtime.GetCurrentIORecords(SITE, true).Count + " current IO values");

CedarDBAlarms objAlarms = objMain.CedarDBAlarms;
Console.WriteLine("Alarms: " + objAlarms.GetAlarms(SITE, DateTime.Today, DateTime.Now, "", true, true, true, true).Count + " today, unacknowledged: " + objAlarms.DoUnackedAlarmsExist(SITE, DateTime.Today, DateTime.Now));
