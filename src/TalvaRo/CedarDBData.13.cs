using System;
using System.Data.SqlClient;
using CodeArchitects.VB6Library;
using C7mDataLib;
using C7IDataIL;
using C7mIODAL;
using C7mMsgs;
using C7mUtilityLib;
using static CodeArchitects.VB6Library.Information;
using static CodeArchitects.VB6Library.Strings;
using static CodeArchitects.VB6Library.VB6File;
using static C7mIDataIL.IDataILConstants;
using static C7mDataLib.DBConstants;
using static C7mIODAL.IODALConstants;
using static C7mMsgs.Msgs;
using static C7mUtilityLib.UtilityLibConstants;

namespace TalvaRo
{
    [VB6ObjectAttribute("TalvaRo.CedarDBData")]
    public partial class CedarDBData : System.IDisposable, ICedarDB
    {
    }
}
