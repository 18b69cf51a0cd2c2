// Reads a data point interval type as a step for VB6 DateAdd/DateDiff.
using System.Globalization;


namespace ZaltaDex
{
    static class IntervalFunctions
    {
        //***********************************************************************
        // Name: ParseIntervalTypeForVB6DateAdd
        //***********************************************************************
        /// <summary>
        /// An interval type (at most 4 characters in the tables) is a count followed by a VB6
        /// DateAdd interval: S seconds, N minutes, H hours, D days, WW weeks, M months, Q quarters,
        /// YYYY years, in any letter case; no count means 1. "15N" gives 15 and "n", "4H" gives 4
        /// and "h", "D" gives 1 and "d". Anything else (a raw interval such as "RAW", a count of 0,
        /// an unknown letter) is not a fixed step and returns false, leaving the outputs unchanged.
        /// </summary>
        public static bool ParseIntervalTypeForVB6DateAdd(string strIntervalType, ref int lngMultiplier, ref string strDateAddInterval)
        {
            string strType = (strIntervalType ?? "").Trim().ToLowerInvariant();
            int lngDigits = 0;
            int lngCount = 1;

            while (lngDigits < strType.Length && char.IsAsciiDigit(strType[lngDigits])) {lngDigits++;}
            if (lngDigits > 0 && !int.TryParse(strType.Substring(0, lngDigits), NumberStyles.None, CultureInfo.InvariantCulture, out lngCount)) {return false;}

            string strUnit = strType.Substring(lngDigits);
            if (lngCount < 1) {return false;}
            if (strUnit != "s" && strUnit != "n" && strUnit != "h" && strUnit != "d" && strUnit != "ww" &&
                strUnit != "m" && strUnit != "q" && strUnit != "yyyy") {return false;}

            lngMultiplier = lngCount;
            strDateAddInterval = strUnit;
            return true;
        }
    }
}
