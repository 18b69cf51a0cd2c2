/*
 * Holds one QA record in memory as plain fields behind properties. Only SiteID is normalised on
 * assignment; every other value is stored exactly as given. Save and Delete hand the record to a
 * CedarDBData instance along with a table selector and return its boolean result.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.QARecord")]
    public class QARecord : IQARecord
    {

        // Private record properties
        private string mRecordGUID = "";

        /// <summary>
        /// Kept trimmed and uppercased by the SiteID setter.
        /// </summary>
        private string mSiteID = "";
        private int mTagID;
        private int mSourceTagID;
        private string mParameter = "";
        private string mSpanScale = "";
        private string mTestType = "";
        /// <summary>
        /// Both dates hold DateTime.MinValue until they are assigned.
        /// </summary>
        private global::System.DateTime mQAStartDate = default;
        private global::System.DateTime mQAEndDate = default;
        private string mResult = "";
        private string mXValue = "";

        public string RecordGUID
        {
            get
            {
                return mRecordGUID;
            }
            set
            {
                mRecordGUID = value;
            }
        }

        public string SiteID
        {
            get
            {
                return mSiteID;
            }
            set
            {
                // Uppercases and then trims, e.g. "  ab1 " is stored as "AB1".
                mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value));
            }
        }

        public int TagID
        {
            get
            {
                return mTagID;
            }
            set
            {
                mTagID = value;
            }
        }

        public int SourceTagID
        {
            get
            {
                return mSourceTagID;
            }
            set
            {
                mSourceTagID = value;
            }
        }

        public string Parameter
        {
            get
            {
                return mParameter;
            }
            set
            {
                mParameter = value;
            }
        }

        public string SpanScale
        {
            get
            {
                return mSpanScale;
            }
            set
            {
                mSpanScale = value;
            }
        }

        public string TestType
        {
            get
            {
                return mTestType;
            }
            set
            {
                mTestType = value;
            }
        }

        public System.DateTime QAStartDate
        {
            get
            {
                return mQAStartDate;
            }
            set
            {
                mQAStartDate = value;
            }
        }

        public System.DateTime QAEndDate
        {
            get
            {
                return mQAEndDate;
            }
            set
            {
                mQAEndDate = value;
            }
        }

        public string Result
        {
            get
            {
                return mResult;
            }
            set
            {
                mResult = value;
            }
        }

        public string XValue
        {
            get
            {
                return mXValue;
            }
            set
            {
                mXValue = value;
            }
        }

        public bool Save(CedarDBData objDB, QATableEnum lngTable)
        {
            // The whole object is passed, so what gets written is decided by SaveQARecord2.
            return objDB.SaveQARecord2(this, lngTable);
        }

        public bool Delete(CedarDBData objDB, QATableEnum lngTable)
        {
            // Only SiteID and RecordGUID identify the row to delete, so both must be set; the
            // other fields are ignored here.
            return objDB.DeleteQARecord(SiteID, RecordGUID, lngTable);
        }
    }
}
