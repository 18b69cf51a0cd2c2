/*
 * Holds two yes/no flags and two DateTime values as plain settable state with no logic, validation
 * or cross-checks, so callers fill it in and read it back in any order.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6ObjectAttribute("TalvaRo.CedarDBDataInfo")]
    public class CedarDBDataInfo
    {
        #region Database Data structures
        // class table information structure
        private bool mblnCylindersTableExists;


        private bool mblnCylinderCertImageTableExists;


        /// <summary>
        /// Until a caller assigns it, this field stays at DateTime.MinValue, the language default,
        /// so readers cannot tell "unset" from a real value.
        /// </summary>
        private DateTime mdtCylindersLatestModDate;


        private DateTime mdtCylinderCertImageLatestModDate;

        #endregion

        #region Property Procedures
        /// <summary>
        /// Each property reads and writes its backing field directly; the flags default to false
        /// when never set.
        /// </summary>
        public bool CylindersTableExists { get => mblnCylindersTableExists; set => mblnCylindersTableExists = value; }
        public bool CylinderCertImageTableExists { get => mblnCylinderCertImageTableExists; set => mblnCylinderCertImageTableExists = value; }
        public DateTime CylindersTableLatestModDate { get => mdtCylindersLatestModDate; set => mdtCylindersLatestModDate = value; }
        public DateTime CylinderCertImageTableLatestModDate { get => mdtCylinderCertImageLatestModDate; set => mdtCylinderCertImageLatestModDate = value; }
        #endregion
    }
}
