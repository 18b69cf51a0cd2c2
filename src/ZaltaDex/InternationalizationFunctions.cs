/*
 * Reads language and boolean hints from text that may carry a {{...}} key prefix, and strips such
 * keys from display text.
 */
using Microsoft.VisualBasic;
using TalvaRo;
using ZaltaDex;
using VB6 = CodeArchitects.VB6Library.VB6Helpers;

namespace ZaltaDex
{
	internal static class InternationalizationFunctions
	{
		/// <summary>
		/// The search runs over the fixed text "1", which holds no "{{", so this always returns
		/// true.
		/// </summary>
		public static bool IsOkToLocalizeText()
		{
			// expected pattern = {{<language setting>}}<text string to be translated>
			// if "{{" is present then do not attempt to localize
			return VB6.CBool(VB6.Instr("1", "{{", CompareMethod.Binary) == 0);
		}

		/// <summary>
		/// Passes the fixed "1", so this returns true, while IsNonEnglish passes "0" and returns
		/// false.
		/// </summary>
		public static bool IsEnglish()
		{
			return ConvertFirstDigitInStringToBool("1");
		}

		public static bool IsNonEnglish()
		{
			return ConvertFirstDigitInStringToBool("0");
		}

		// given either a standard numeric boolean string OR a {{}} language delimited string, return a boolean
		private static bool ConvertFirstDigitInStringToBool(string strInput)
		{
			int lngClosingBraces = 0;
			int lngTemp = 0;
			int i = 0;

			// An exact "1" or "0" answers directly, and other numbers go through CBool, where
			// nonzero is true. Otherwise the text after the last "}}" is scanned and its first
			// digit decides, with no digit giving true. Example: "{{en}}x0" leaves "x0", whose '0'
			// gives false.
			if (VB6.StrComp(strInput, "1", CompareMethod.Text) == 0)
			{
				return true;
			}
			else if (VB6.StrComp(strInput, "0", CompareMethod.Text) == 0)
			{
				return false;
			}
			else if (VB6.IsNumeric(strInput))
			{
				return VB6.CBool(strInput);
			}
			else
			{
				lngClosingBraces = VB6.InstrRev(strInput, "}}", -1, CompareMethod.Binary);
				if (lngClosingBraces != 0)
				{
					strInput = VB6.Mid(strInput, lngClosingBraces + 2);
				}
				i = 1;
				while (i <= VB6.Len(strInput))
				{
					lngTemp = VB6.Asc(VB6.Mid(strInput, i, 1));
					if (lngTemp == VB6.Asc("0"))
					{
						return false;
					}
					else if (lngTemp >= VB6.Asc("1") && lngTemp <= VB6.Asc("9"))
					{
						return true;
					}
					i = i + 1;
				}
				return true;
			}
		}

		public static string StripStringKey(string strText)
		{
			int lngOpeningBraces = 0;
			int lngClosingBraces = 0;

			// Removes each {{...}} key from the left until an opening has no closing after it.
			// Example: "a{{k}}b{{z" becomes "ab{{z", and then the loop stops.
			do
			{
				lngOpeningBraces = VB6.Instr(strText, "{{", CompareMethod.Binary); // never performed in human languages

				if (lngOpeningBraces != 0)
				{
					lngClosingBraces = VB6.Instr(lngOpeningBraces + 2, strText, "}}", CompareMethod.Binary);
					if (lngClosingBraces != 0 && lngClosingBraces > lngOpeningBraces)
					{
						strText = VB6.Left(strText, lngOpeningBraces - 1) + VB6.Mid(strText, lngClosingBraces + 2);
					}
					else
					{
						lngOpeningBraces = 0;
					}
				}
			}
			while (lngOpeningBraces != 0);
			
			return strText;
		}
	}
}
