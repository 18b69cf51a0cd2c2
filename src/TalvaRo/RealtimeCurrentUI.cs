/*
 * Holds one UI item record for a site as plain fields behind properties. SiteID is the only value
 * normalised on assignment, and the others, including the XML kept as a string in XValue, are
 * stored exactly as given.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.RealtimeCurrentUI")]
    public class RealtimeCurrentUI
    {
        private string mSiteID = "";
        private string mUIClass = "";
        private string mItemID = "";
        private string mItemName = "";
        private string mXValue = "";
        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        private DateTime mModDate = default;
        private string mRecordGUID = "";

        public string SiteID
        {
            get
            {
                return mSiteID;
            }
            set
            {
                // Uppercases and then trims, e.g. "  ab1 " becomes "AB1".
                mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value));
            }
        }

        public string UIClass
        {
            get
            {
                return mUIClass;
            }
            set
            {
                mUIClass = value;
            }
        }

        public string ItemID
        {
            get
            {
                return mItemID;
            }
            set
            {
                mItemID = value;
            }
        }

        public string ItemName
        {
            get
            {
                return mItemName;
            }
            set
            {
                mItemName = value;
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

        public DateTime ModDate
        {
            get
            {
                return mModDate;
            }
            set
            {
                mModDate = value;
            }
        }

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
    }
}
