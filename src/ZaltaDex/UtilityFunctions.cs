// General helpers of the data layer: VB6-style value conversions, zero dates, DateAdd and small string helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;


namespace ZaltaDex
{
    static class UtilityFunctions
    {
        // The VB6 zero date: what a Date holding only a time of day has as its date part.
        private static readonly DateTime mdtmVB6ZeroDate = new DateTime(1899, 12, 30);

        //***********************************************************************
        // Name: ConvertDynamicToNullableDateTime
        //***********************************************************************
        public static DateTime? ConvertDynamicToNullableDateTime(object value)
        {
            // Null, Empty, DBNull and blank text become null; a DateTime passes through unchanged,
            // DateTime.MinValue included, so ReplaceMinDateWithNull can still act on it.
            if (value == null || value is DBNull) {return null;}
            if (value is DateTime dtm) {return dtm;}
            if (value is string s && s.Trim().Length == 0) {return null;}

            try
            {
                return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
        //***********************************************************************
        // Name: ConvertDynamicToNullableDecimal
        //***********************************************************************
        public static decimal? ConvertDynamicToNullableDecimal(object value)
        {
            // Null, Empty, DBNull, blank or non-numeric text and values out of decimal range all
            // become null, so they reach the procedure as a database null.
            if (value == null || value is DBNull) {return null;}

            if (value is string s)
            {
                decimal d;
                if (decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {return d;}
                return null;
            }

            try
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
        //***********************************************************************
        // Name: ConvertDynamicToNullableInt
        //***********************************************************************
        public static int? ConvertDynamicToNullableInt(object value)
        {
            // Same rules as ConvertDynamicToNullableDecimal; a fraction is rounded half to even as
            // VB6 CLng does (2.5 gives 2), and a value outside the int range becomes null.
            decimal? d = ConvertDynamicToNullableDecimal(value);

            if (d == null) {return null;}
            d = decimal.Round(d.Value, MidpointRounding.ToEven);
            if (d < int.MinValue || d > int.MaxValue) {return null;}
            return (int)d.Value;
        }
        //***********************************************************************
        // Name: IsZeroDate
        //***********************************************************************
        public static bool IsZeroDate(DateTime dtm)
        {
            // DateTime.MinValue (the empty date) and the VB6 zero date 1899-12-30 00:00:00 are both
            // zero; 1899-12-30 with a time of day is a time value, not a zero date.
            return dtm == DateTime.MinValue || dtm == mdtmVB6ZeroDate;
        }
        //***********************************************************************
        // Name: ConvertNumericArrayToCommaDelimitedList
        //***********************************************************************
        public static string ConvertNumericArrayToCommaDelimitedList(object varList)
        {
            // An array gives its items joined with "," (e.g. {1, 2, 3} gives "1,2,3"), skipping
            // null items. A string is taken as a list already made and is returned as it is; a
            // single number gives its text; null or an empty array gives "".
            if (varList == null || varList is DBNull) {return "";}
            if (varList is string s) {return s;}
            if (!(varList is IEnumerable items)) {return Convert.ToString(varList, CultureInfo.InvariantCulture);}

            List<string> parts = new List<string>();
            foreach (object item in items)
            {
                if (item != null && !(item is DBNull)) {parts.Add(Convert.ToString(item, CultureInfo.InvariantCulture));}
            }
            return string.Join(",", parts);
        }
        //***********************************************************************
        // Name: DateAdd
        //***********************************************************************
        public static DateTime DateAdd(string strInterval, decimal number, DateTime dtm)
        {
            // VB6 DateAdd: the interval is a VB6 interval spec ("s", "n", "h", "d", "ww", "m",
            // "q", "yyyy", ...). The number is decimal so both int and decimal callers bind.
            return Microsoft.VisualBasic.DateAndTime.DateAdd(strInterval, (double)number, dtm);
        }
        //***********************************************************************
        // Name: EscapeIllegalXMLChars
        //***********************************************************************
        public static string EscapeIllegalXMLChars(string s)
        {
            // Escapes & < > " and ', so the text can sit inside a double-quoted attribute value.
            return System.Security.SecurityElement.Escape(s) ?? "";
        }
        //***********************************************************************
        // Name: ExtractFirstFewCharsFromStringAndAddEllipsis
        //***********************************************************************
        public static string ExtractFirstFewCharsFromStringAndAddEllipsis(string s, int lngCharCount)
        {
            // Text longer than lngCharCount is cut to that many characters and "..." is added;
            // shorter text comes back unchanged, and null gives "".
            if (s == null) {return "";}
            if (s.Length <= lngCharCount) {return s;}
            return s.Substring(0, lngCharCount) + "...";
        }
        //***********************************************************************
        // Name: NowLocal
        //***********************************************************************
        public static DateTime NowLocal()
        {
            return DateTime.Now;
        }
        //***********************************************************************
        // Name: NullToZero
        //***********************************************************************
        public static object NullToZero(object value)
        {
            // Null or DBNull gives 0; anything else is returned unchanged.
            if (value == null || value is DBNull) {return 0;}
            return value;
        }
        //***********************************************************************
        // Name: Nz_
        //***********************************************************************
        public static object Nz_(object value)
        {
            // DBNull gives the VB6 Empty value (null, as VB6Helpers.Empty), which CInt reads as 0
            // and CStr as "", so an explicit null behaves like an omitted argument.
            if (value is DBNull) {return null;}
            return value;
        }
    }
}
