/*
 * Holds one current I/O reading for a site as plain fields behind properties. Only SiteID is
 * normalised; the other values are stored exactly as given, and NValue stays object-typed.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.RealtimeCurrentIO")]
    public class RealtimeCurrentIO
    {
        private string mSiteID = "";
        private string mIOID = "";
        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        private DateTime mTStamp = default;
        private object mNValue;
        private string mXValue = "";
        private string mRecordGUID = "";

        public string SiteID
        {
            get
            {
                return mSiteID;
            }
            set
            {
                // Uppercases and then trims, so "  ab1 " is stored as "AB1" and lookups by SiteID
                // can compare normalised text.
                mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value));
            }
        }

        public string IOID
        {
            get
            {
                return mIOID;
            }
            set
            {
                mIOID = value;
            }
        }

        public DateTime TStamp
        {
            get
            {
                return mTStamp;
            }
            set
            {
                mTStamp = value;
            }
        }

        public object NValue
        {
            get
            {
                return mNValue;
            }
            set
            {
                mNValue = value;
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
