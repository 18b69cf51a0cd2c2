/*
 * Reads every remaining row of a data reader into RealtimeCurrentHealthBasic objects and keys them
 * by ItemName in a collection, which it creates when the caller passes null. It then closes the
 * reader and returns true.
 */
using System;
using System.Data;
using CodeArchitects.VB6Library;
using TalvaRo;
using C7mMsgs;
using ZaltaDex;
using VB6 = CodeArchitects.VB6Library.VB6Helpers;

namespace ZaltaDex
{
	internal static class CurrentHealthRecordsetLoaderFunctions
	{
		public static bool LoadCurrentHealthBasicRecordsFromRecordset(IRaiseMsg irm, IDataReader dr, ref Collection6 col)
		{
			RealtimeCurrentHealthBasic chb = null;

			if (col == null) {
				col = new Collection6();
			}

			while(dr.Read()) {
				chb = new RealtimeCurrentHealthBasic();
				LoadCurrentHealthBasicObjectFromCurrentRecord(chb, dr);

				// A failed Add is reported as a DBIL-0737 error message, and the loop goes on with
				// the next row.
				try {
					col.Add(chb, chb.ItemName, null, null);
				} catch (Exception exc) {
					VB6.SetError(exc);
					irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0737: Cannot load CurrentHealth record; " + VB6.CStr(VB6.Err.Number) + ", " + VB6.Err.Description);
					VB6.Err.Clear();
				}
			}
			dr.Close();

			return true;
		}

		private static void LoadCurrentHealthBasicObjectFromCurrentRecord(RealtimeCurrentHealthBasic chb, IDataReader dr)
		{
			// Columns are read by position 0 to 2, and a null flag counts as not ok.
			chb.ItemName = dr.GetStringSafe(0);
			chb.IsOk = dr.GetBooleanSafe(1) ?? false;
			chb.ItemValue = dr.GetStringSafe(2);
		}
	}
}
