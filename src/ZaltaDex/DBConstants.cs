/*
 * Holds database limits: column lengths, decimal precision and scale, stored procedure names and
 * the range of decimal values.
 */
using TalvaRo;
using ZaltaDex;

namespace ZaltaDex
{
	internal static class DBConstants
	{
		public const int clngSiteIDMaxLength = 10;

		public const int clngDBFieldLength_DataPoints_IntervalType = 4;
		public const int clngDBFieldLength_DataPoints_Flags = 20;
		public const byte clngDBField_DataPoint_NValue_DecimalPrecision = 19;
		public const byte clngDBField_DataPoint_NValue_DecimalScale = 7;
		public const int clngDBFieldLength_DataPoints_HistoryDescAttribute = 30;
		public const int clngDBFieldLength_DataPoints_DasRole = 20;

		public const int clngDBFieldLength_Realtime_UIClass = 50;
		public const int clngDBFieldLength_Realtime_UIItemID = 40;
		public const int clngDBFieldLength_Realtime_UIItemName = 100;

		public const string cstrDBStoredProc_GetUserName = "csp_GetUserName";
		public const string cstrDBStoredProc_GetDBInfo = "csp_GetDBInfo";
		public const string cstrDBStoredProc_GetDBBackupStatus = "csp_GetDBBackupStatus";

		public static decimal MaxCedarDecimalValue()
		{
			// Twelve integer digits and seven fraction digits, matching precision 19 less scale 7
			// for the integer part and scale 7 for the fraction.
			return 999999999999.9999999M;
		}
		public static decimal MinCedarDecimalValue()
		{
			// The range is symmetric around zero.
			return -MaxCedarDecimalValue();
		}
	}
}
