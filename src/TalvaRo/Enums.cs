/*
 * Empty class whose protected internal constructor limits creation to this assembly or subclasses.
 */
using CodeArchitects.VB6Library;
using System.Data.SqlClient;
using C7mMsgs;
using TalvaRo;
using ZaltaDex;

namespace TalvaRo
{
    [VB6Object("TalvaRo.Enums")]
    public class Enums
    {
		protected internal Enums()
		{
		}

	}
}
