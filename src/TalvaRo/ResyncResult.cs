/*
 * Read-only result of a resync check, filled by internal code from the current row of a data
 * reader using columns 0, 1 and 2 by position, so the query must return them in that order.
 */
using System;
using System.Data;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.ResyncResult")]
    public class ResyncResult
    {
        private int mlngResultValue;
        private string mstrResultDesc = "";
        /// <summary>
        /// Starts as VB6Helpers.EmptyDate, but a load with a null column 2 stores default(DateTime)
        /// instead.
        /// </summary>
        private DateTime mdtmLatestDateWhereSyncAllowed = VB6Helpers.EmptyDate;

        protected internal ResyncResult()
        {
            Class_Initialize_VB6();
        }

        private void Class_Initialize_VB6()
        {
        }

        internal void LoadObjectFromCurrentRecord(IDataReader dr)
        {
            // A null column 0 becomes 0.
            mlngResultValue = ZZIDbDataReaderExtensions.GetInt32Safe(dr, 0) ?? 0;
            mstrResultDesc = ZZIDbDataReaderExtensions.GetStringSafe(dr, 1);
            mdtmLatestDateWhereSyncAllowed = ZZIDbDataReaderExtensions.GetDateTimeSafe(dr, 2) ?? default;
        }

        public int ResultValue
        {
            get
            {
                return mlngResultValue;
            }
        }

        public string ResultDesc
        {
            get
            {
                return mstrResultDesc;
            }
        }

        public DateTime LatestDateWhereSyncAllowed
        {
            get
            {
                return mdtmLatestDateWhereSyncAllowed;
            }
        }
    }
}
