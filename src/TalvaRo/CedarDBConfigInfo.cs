/*
 * Holds a flag and a date as plain read-write properties with no checks or logic, so callers set
 * and read them directly.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
	[VB6ObjectAttribute("TalvaRo.CedarDBConfigInfo")]
	public class CedarDBConfigInfo
	{
		bool mblnAcctTableExists;
		/// <summary>
		/// Stays DateTime.MinValue until a caller sets it.
		/// </summary>
		DateTime mdtConfigDataLatestModDate;

		public bool AcctTableExists {
			get { return mblnAcctTableExists; }
			set { mblnAcctTableExists = value; } }
		public DateTime ConfigDataLatestModDate {
			get { return mdtConfigDataLatestModDate; }
			set { mdtConfigDataLatestModDate = value; } }
	}
}
