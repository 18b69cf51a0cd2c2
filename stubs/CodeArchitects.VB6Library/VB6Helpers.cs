// Stand-in for the VB6 migration tool's runtime library, written from its callers in this project:
// the VB6 functions, the Err object and the Null/Empty values, with VB6's semantics.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace CodeArchitects.VB6Library
{
    public static class VB6Helpers
    {
        // VB6 Null is the database null; Empty (an unassigned Variant) is C# null; the empty date
        // is DateTime.MinValue, which is also VB6 day zero here (see TimeSerial).
        public static readonly object Null = DBNull.Value;
        public static readonly object Empty = null;
        public static readonly DateTime EmptyDate = DateTime.MinValue;

        [ThreadStatic] private static VB6ErrObject err;
        public static VB6ErrObject Err => err ??= new VB6ErrObject();

        public static void SetError(Exception ex)
        {
            // Each mapped number is VB6's own for that failure, but CStr's "Invalid use of Null"
            // arrives as an InvalidCastException and so reads as 13 here, where VB6 raises it as
            // error 94.
            Err.Number = ex switch
            {
                NullReferenceException => 91,
                ArgumentException => 5,
                IndexOutOfRangeException => 9,
                OverflowException => 6,
                DivideByZeroException => 11,
                InvalidCastException or FormatException => 13,
                OutOfMemoryException => 7,
                _ => ex.HResult
            };
            Err.Description = ex.Message;
        }

        // Conversions
        public static string CStr(object Expression) => Expression switch
        {
            null => "",
            DBNull => throw new InvalidCastException("Invalid use of Null"),
            Enum e => e.ToString("D"),
            double d => d.ToString("G15", CultureInfo.CurrentCulture),
            float f => f.ToString("G7", CultureInfo.CurrentCulture),
            _ => Convert.ToString(Expression, CultureInfo.CurrentCulture)
        };

        // Integer results are 32-bit here (VB6 Integer is 16-bit); half rounds to even, True is -1.
        public static int CInt(object Expression) => Conversions.ToInteger(Expression);
        public static double CDbl(object Expression) => Conversions.ToDouble(Expression);
        public static decimal CDec(object Expression) => Conversions.ToDecimal(Expression);
        public static bool CBool(object Expression) => Conversions.ToBoolean(Expression);
        public static DateTime CDate(object Expression) => Conversions.ToDate(Expression);

        // Tests
        public static bool IsNumeric(object Expression) => Information.IsNumeric(Expression);
        public static bool IsEmpty(object Expression) => Expression == null;
        public static bool IsNull(object Expression) => Expression is DBNull;
        public static bool IsArray(object VarName) => VarName is Array;
        public static bool IsArray<T>(object VarName) =>
            VarName is Array a && typeof(T).IsAssignableFrom(a.GetType().GetElementType());

        // Arrays: Dimension is 1-based; an empty array has UBound -1.
        public static int LBound(Array ArrayName, int Dimension = 1) => ArrayName.GetLowerBound(Dimension - 1);
        public static int UBound(Array ArrayName, int Dimension = 1) => ArrayName.GetUpperBound(Dimension - 1);

        // Strings: a null string behaves as "", positions are 1-based and 0 means not found.
        public static int Len(string Expression) => Expression?.Length ?? 0;
        public static string UCase(string Str) => (Str ?? "").ToUpperInvariant();
        public static string Trim(string Str) => (Str ?? "").Trim(' ');

        public static string Left(string Str, int Length)
        {
            if (Length < 0) throw new ArgumentException("Invalid procedure call or argument");
            Str ??= "";
            return Length >= Str.Length ? Str : Str.Substring(0, Length);
        }

        public static string Right(string Str, int Length)
        {
            if (Length < 0) throw new ArgumentException("Invalid procedure call or argument");
            Str ??= "";
            return Length >= Str.Length ? Str : Str.Substring(Str.Length - Length);
        }

        public static string Mid(string Str, int Start, int Length = -1)
        {
            if (Start < 1) throw new ArgumentException("Invalid procedure call or argument");
            Str ??= "";
            if (Start > Str.Length) return "";
            int rest = Str.Length - Start + 1;
            return Str.Substring(Start - 1, Length < 0 || Length > rest ? rest : Length);
        }

        public static int Asc(string Str)
        {
            if (string.IsNullOrEmpty(Str)) throw new ArgumentException("Invalid procedure call or argument");
            // Gives the UTF-16 code of the first character, as VB6 AscW does; VB6 Asc gives the
            // ANSI code page value instead, so the two can differ for characters outside ASCII.
            return Str[0];
        }

        public static int Instr(string String1, string String2, CompareMethod Compare = CompareMethod.Binary) =>
            Instr(1, String1, String2, Compare);

        public static int Instr(int Start, string String1, string String2, CompareMethod Compare = CompareMethod.Binary)
        {
            if (Start < 1) throw new ArgumentException("Invalid procedure call or argument");
            String1 ??= "";
            if (Start > String1.Length) return 0;
            if (string.IsNullOrEmpty(String2)) return Start;
            return String1.IndexOf(String2, Start - 1, Comparison(Compare)) + 1;
        }

        public static int InstrRev(string StringCheck, string StringMatch, int Start = -1, CompareMethod Compare = CompareMethod.Binary)
        {
            if (Start == 0 || Start < -1) throw new ArgumentException("Invalid procedure call or argument");
            StringCheck ??= "";
            if (Start == -1) Start = StringCheck.Length;
            if (StringCheck.Length == 0 || Start > StringCheck.Length) return 0;
            if (string.IsNullOrEmpty(StringMatch)) return Start;
            return StringCheck.LastIndexOf(StringMatch, Start - 1, Start, Comparison(Compare)) + 1;
        }

        public static int StrComp(string String1, string String2, CompareMethod Compare = CompareMethod.Binary) =>
            Math.Sign(string.Compare(String1 ?? "", String2 ?? "", Comparison(Compare)));

        public static bool Like(string Str, string Pattern, bool TextCompare) =>
            LikeOperator.LikeString(Str ?? "", Pattern ?? "", TextCompare ? CompareMethod.Text : CompareMethod.Binary);

        // Split of an empty string gives an empty array (UBound -1); Limit -1 means no limit.
        public static string[] Split(string Expression, string Delimiter = " ", int Limit = -1, CompareMethod Compare = CompareMethod.Binary)
        {
            if (string.IsNullOrEmpty(Expression) || Limit == 0) return new string[0];
            if (string.IsNullOrEmpty(Delimiter) || Limit == 1) return new[] { Expression };
            var parts = new List<string>();
            int start = 0, pos;
            while ((Limit < 0 || parts.Count < Limit - 1)
                   && (pos = Expression.IndexOf(Delimiter, start, Comparison(Compare))) >= 0)
            {
                parts.Add(Expression.Substring(start, pos - start));
                start = pos + Delimiter.Length;
            }
            parts.Add(Expression.Substring(start));
            return parts.ToArray();
        }

        public static string Join(string[] SourceArray, string Delimiter = " ") => string.Join(Delimiter, SourceArray);

        public static int Abs(int Number) => Math.Abs(Number);

        // Dates. Format takes .NET custom date patterns (MM month, mm minutes, HH 24-hour clock).
        public static string Format(DateTime Expression, string Style) => Expression.ToString(Style, CultureInfo.InvariantCulture);

        public static int Year(DateTime Date) => Date.Year;
        public static int Month(DateTime Date) => Date.Month;
        public static int Day(DateTime Date) => Date.Day;
        public static int Hour(DateTime Time) => Time.Hour;
        public static int Minute(DateTime Time) => Time.Minute;
        public static int Second(DateTime Time) => Time.Second;

        /// <summary>
        /// The year is used as given, so DateSerial(24, 1, 1) falls in the year 24 and a year of 0
        /// throws; VB6 reads years 0 to 99 as two-digit years, by default 0–29 as 2000–2029 and
        /// 30–99 as 1930–1999. Month and day overflow roll over through AddMonths and AddDays, as
        /// in VB6.
        /// </summary>
        public static DateTime DateSerial(int Year, int Month, int Day) =>
            new DateTime(Year, 1, 1).AddMonths(Month - 1).AddDays(Day - 1);

        // A VB6 time value lies on day zero, which is EmptyDate here; ToOADate makes it a pure day fraction.
        public static DateTime TimeSerial(int Hour, int Minute, int Second) =>
            EmptyDate.AddHours(Hour).AddMinutes(Minute).AddSeconds(Second);

        public static double DateToDouble(DateTime Date) => Date.ToOADate();
        public static DateTime DoubleToDate(double Value) => DateTime.FromOADate(Value);

        // Counts the interval boundaries crossed from Date1 to Date2, as VB6 does.
        public static long DateDiff(string Interval, DateTime Date1, DateTime Date2)
        {
            switch ((Interval ?? "").ToLowerInvariant())
            {
                case "yyyy": return Date2.Year - Date1.Year;
                case "q": return (Date2.Year - Date1.Year) * 4L + (Date2.Month - 1) / 3 - (Date1.Month - 1) / 3;
                case "m": return (Date2.Year - Date1.Year) * 12L + Date2.Month - Date1.Month;
                case "d":
                case "y": return (Date2.Date - Date1.Date).Days;
                case "w": return (Date2.Date - Date1.Date).Days / 7;
                case "ww": return (Date2.Date.AddDays(-(int)Date2.DayOfWeek) - Date1.Date.AddDays(-(int)Date1.DayOfWeek)).Days / 7;
                case "h": return Date2.Ticks / TimeSpan.TicksPerHour - Date1.Ticks / TimeSpan.TicksPerHour;
                case "n": return Date2.Ticks / TimeSpan.TicksPerMinute - Date1.Ticks / TimeSpan.TicksPerMinute;
                case "s": return Date2.Ticks / TimeSpan.TicksPerSecond - Date1.Ticks / TimeSpan.TicksPerSecond;
                default: throw new ArgumentException("Invalid procedure call or argument");
            }
        }

        private static StringComparison Comparison(CompareMethod Compare) =>
            Compare == CompareMethod.Text ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal;
    }

    // Extension forms. They live apart from VB6Helpers because `using static` does not bring
    // extension methods in as plain methods, and bare SetError(ex) needs the plain one there.
    public static class VB6Extensions
    {
        public static void SetError(this Exception ex) => VB6Helpers.SetError(ex);
        public static string CStr(this int Expression) => VB6Helpers.CStr(Expression);
        public static List<T> ConvertCollection6ToListOfT<T>(this Collection6 col) => col.ToList<T>();
    }

    // The VB6 Err object: the error last loaded by SetError.
    public sealed class VB6ErrObject
    {
        public int Number { get; internal set; }
        public string Description { get; internal set; } = "";

        public void Clear()
        {
            Number = 0;
            Description = "";
        }
    }
}
