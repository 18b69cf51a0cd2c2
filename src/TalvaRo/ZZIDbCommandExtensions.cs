/*
 * Turns values into DbParameter objects on a DbCommand. Every AddNewParameter overload, and the
 * integer and decimal helpers, funnel into the seven-argument AddNewParameter. It sets the name,
 * type, optional size and direction, and swaps the value for DBNull.Value when IsReplacedWithNull
 * says so. It then adds the parameter to the command and returns it, so callers can still adjust
 * it or read an output value after execution.
 */
using System;
using System.Data;
using System.Data.Common;

namespace TalvaRo
{
    /// <summary>
    /// Appends parameters to a command in call order; output parameters are read back by that
    /// position. A null value, and a value the replacement option names, reach the database as NULL.
    /// </summary>
    internal static class ZZIDbCommandExtensions
    {
        /// <summary>
        /// Picks which zero-like value of one type is also sent as NULL; with None, only null and
        /// DBNull become NULL.
        /// </summary>
        internal enum ZeroValueReplacementOption
        {
            None,
            ReplaceEmptyStringWithNull,
            ReplaceMinDateWithNull,
            ReplaceZeroWithNull
        }

        public static DbParameter AddNewParameter(this DbCommand cmd, string strName, DbType lngType, int lngSize, object varValue, ParameterDirection lngDirection, ZeroValueReplacementOption lngOption)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = strName;
            p.DbType = lngType;
            // A size of 0 leaves Size unset; every overload without a size argument passes 0.
            if (lngSize != 0) {p.Size = lngSize;}
            p.Direction = lngDirection;
            // For example, "" with ReplaceEmptyStringWithNull is sent as DBNull.Value, while ""
            // with None is sent as an empty string.
            p.Value = IsReplacedWithNull(varValue, lngOption) ? DBNull.Value : varValue;
            cmd.Parameters.Add(p);
            return p;
        }

        public static DbParameter AddNewParameter(this DbCommand cmd, string strName, DbType lngType, int lngSize, object varValue)
        {
            return AddNewParameter(cmd, strName, lngType, lngSize, varValue, ParameterDirection.Input, ZeroValueReplacementOption.None);
        }

        public static DbParameter AddNewParameter(this DbCommand cmd, string strName, DbType lngType, object varValue, ParameterDirection lngDirection, ZeroValueReplacementOption lngOption)
        {
            return AddNewParameter(cmd, strName, lngType, 0, varValue, lngDirection, lngOption);
        }

        public static DbParameter AddNewParameter(this DbCommand cmd, string strName, DbType lngType, object varValue)
        {
            return AddNewParameter(cmd, strName, lngType, 0, varValue, ParameterDirection.Input, ZeroValueReplacementOption.None);
        }

        public static DbParameter AddNewParameter(this DbCommand cmd, string strName, DbType lngType, ParameterDirection lngDirection)
        {
            // Meant for output or return parameters: the null value becomes DBNull, and the result
            // is read back after execution.
            return AddNewParameter(cmd, strName, lngType, 0, null, lngDirection, ZeroValueReplacementOption.None);
        }

        /// <summary>
        /// A null int? is sent as NULL. A boxed int? that has a value boxes as a plain int, so
        /// ReplaceZeroWithNull still matches 0.
        /// </summary>
        public static DbParameter AddNewParameterInteger(this DbCommand cmd, string strName, DbType lngType, int? lngValue, ParameterDirection lngDirection = ParameterDirection.Input, ZeroValueReplacementOption lngOption = ZeroValueReplacementOption.None)
        {
            return AddNewParameter(cmd, strName, lngType, 0, lngValue, lngDirection, lngOption);
        }

        public static DbParameter AddNewParameterDecimal(this DbCommand cmd, string strName, DbType lngType, decimal? decValue, int lngPrecision, int lngScale, ParameterDirection lngDirection = ParameterDirection.Input)
        {
            // Rounds to the scale before sending, half to even: 12.345 with scale 2 gives 12.34. A
            // null value stays null and becomes NULL.
            DbParameter p = AddNewParameter(cmd, strName, lngType, 0, decValue.HasValue ? Math.Round(decValue.Value, lngScale) : null, lngDirection, ZeroValueReplacementOption.None);
            // The byte casts keep only the low byte, so precision and scale are expected to be in
            // 0..255.
            p.Precision = (byte)lngPrecision;
            p.Scale = (byte)lngScale;
            return p;
        }

        private static bool IsReplacedWithNull(object varValue, ZeroValueReplacementOption lngOption)
        {
            // Null and DBNull become NULL whatever the option.
            if (varValue == null || varValue is DBNull) {return true;}
            switch (lngOption)
            {
                case ZeroValueReplacementOption.ReplaceEmptyStringWithNull:
                    // Guid.Empty counts as empty under the same option as the empty string.
                    return (varValue is string strValue && strValue.Length == 0) || (varValue is Guid gValue && gValue == Guid.Empty);
                case ZeroValueReplacementOption.ReplaceMinDateWithNull:
                    return varValue is DateTime dtmValue && dtmValue == DateTime.MinValue;
                case ZeroValueReplacementOption.ReplaceZeroWithNull:
                    // Only a boxed int matches; a long or short 0 is sent as it is.
                    return varValue is int lngValue && lngValue == 0;
                default:
                    return false;
            }
        }
    }
}
