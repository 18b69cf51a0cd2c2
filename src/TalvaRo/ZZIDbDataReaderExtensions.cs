/*
 * Reads columns of the reader's current row. Each reader checks IsDBNull first and then converts
 * with Convert, so a column of a compatible but different type still converts. GetRows instead
 * drains the remaining rows into a two-dimensional array, null when none are left.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TalvaRo
{
    /// <summary>
    /// Column readers by 0-based ordinal; each gives null for a NULL column.
    /// </summary>
    internal static class ZZIDbDataReaderExtensions
    {
        public static string GetStringSafe(this IDataReader dr, int i)
        {
            return dr.IsDBNull(i) ? null : Convert.ToString(dr.GetValue(i));
        }

        public static Guid? GetGuidSafe(this IDataReader dr, int i)
        {
            if (dr.IsDBNull(i)) {return null;}
            object varValue = dr.GetValue(i);
            // A Guid column is returned as it is; any other value is parsed from its text, and
            // Guid.Parse throws on text that is not a GUID.
            return varValue is Guid gValue ? gValue : Guid.Parse(Convert.ToString(varValue));
        }

        public static string GetGuidSafeAsString(this IDataReader dr, int i)
        {
            // Gives the standard hyphenated lowercase form, or null for NULL.
            return GetGuidSafe(dr, i)?.ToString();
        }

        public static DateTime? GetDateTimeSafe(this IDataReader dr, int i)
        {
            return dr.IsDBNull(i) ? null : Convert.ToDateTime(dr.GetValue(i));
        }

        public static int? GetInt32Safe(this IDataReader dr, int i)
        {
            return dr.IsDBNull(i) ? null : Convert.ToInt32(dr.GetValue(i));
        }

        public static decimal? GetDecimalSafe(this IDataReader dr, int i)
        {
            return dr.IsDBNull(i) ? null : Convert.ToDecimal(dr.GetValue(i));
        }

        public static bool? GetBooleanSafe(this IDataReader dr, int i)
        {
            return dr.IsDBNull(i) ? null : Convert.ToBoolean(dr.GetValue(i));
        }

        // The rest of the result set as [row, column], DBNull cells kept; null when there are no rows.
        public static object[,] GetRows(this IDataReader dr)
        {
            List<object[]> colRows = new List<object[]>();
            // Starts at the reader's current position and leaves it exhausted, so rows read
            // earlier are not included.
            while (dr.Read())
            {
                object[] arrRow = new object[dr.FieldCount];
                dr.GetValues(arrRow);
                colRows.Add(arrRow);
            }
            if (colRows.Count == 0) {return null;}

            // The width comes from the first row; all rows of one result set share the same
            // FieldCount.
            object[,] arrRows = new object[colRows.Count, colRows[0].Length];
            for (int i = 0; i < colRows.Count; i++)
            {
                for (int j = 0; j < colRows[i].Length; j++) {arrRows[i, j] = colRows[i][j];}
            }
            return arrRows;
        }
    }
}
