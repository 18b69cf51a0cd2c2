using System;
using System.Data.SqlClient;
using CodeArchitects.VB6Library;
using C7mMsgs;

namespace TalvaRo
{
    public partial class CedarDBData : System.IDisposable, ICedarDB
    {
    }
}
