/*
 * Masks credential values in a connection string. GetSanitizedConnStr chains four
 * SanitizeSpecificConnStrKey calls, for "user id", "uid", "password" and "pwd", and each call
 * takes the previous result. Each call keeps the first case-insensitive match of its key, the
 * equals sign and everything from the next semicolon on, and puts "***" in place of the value.
 */
using Microsoft.VisualBasic;
using ZaltaDex;
using VB6 = CodeArchitects.VB6Library.VB6Helpers;

namespace ZaltaDex
{
	internal static class ConnectionStringFunctions
	{
		public static string GetSanitizedConnStr(string strConnStr)
		{
			return SanitizeSpecificConnStrKey(SanitizeSpecificConnStrKey(SanitizeSpecificConnStrKey(SanitizeSpecificConnStrKey(strConnStr, "user id"), "uid"), "password"), "pwd");
		}

		private static string SanitizeSpecificConnStrKey(string strConnStr, string keyName)
		{
			// pattern is <keyName> = <value> [;..]; replaces value with '***'
			int lngKeyPosition = 0;
			int lngEqualsSignPosition = 0;
			int lngNextSemiColonPosition = 0;
			string strSanitizedConnStr = strConnStr;

			lngKeyPosition = VB6.Instr(1, strConnStr, keyName, CompareMethod.Text);
			if (lngKeyPosition > 0) {
				lngEqualsSignPosition = VB6.Instr(lngKeyPosition, strConnStr, "=", CompareMethod.Text);
				lngNextSemiColonPosition = VB6.Instr(lngKeyPosition, strConnStr, ";", CompareMethod.Text);
				if (lngNextSemiColonPosition > 0) {
					// Example "uid=sa;x=1": key at 1, '=' at 4, ';' at 7, length 10, so Right
					// takes 4 characters, giving "uid=***;x=1".
					strSanitizedConnStr = VB6.Left(strConnStr, lngEqualsSignPosition) + "***" + VB6.Right(strConnStr, (VB6.Len(strConnStr) - (lngNextSemiColonPosition - 1)));
				} else {
					strSanitizedConnStr = VB6.Left(strConnStr, lngEqualsSignPosition) + "***";
				}
			}

			return strSanitizedConnStr;
		}
	}
}
