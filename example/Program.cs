// The library's example: a calling program creates Main from the settings file, prints every
// message the library raises, and makes a call or two through each database class.
using TalvaRo;

const string SITE = "S1";
using var objMain = new Main();
objMain.MsgRaised += (lngType, strMsg) => Console.WriteLine("[" + lngType + "] " + strMsg);

Console.WriteLine("Config DB of site " + SITE + ": " + objMain.GetConnectionString_ConfigDB(SITE));
