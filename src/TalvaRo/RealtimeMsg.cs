/*
 * Holds one realtime message record as plain fields behind properties, with only SiteID
 * normalised. The update methods pass the whole object to a CedarDBRealtime instance with flags
 * choosing which columns to write: UpdateMsgState_Internal covers State and ResponseXValue, and
 * UpdateMsgState2_Internal covers State and ResponseValue. None of them writes ResponseXValue and
 * ResponseValue together. Delete identifies the row by SiteID and RecordGUID alone.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.RealtimeMsg")]
    public class RealtimeMsg : IRealtimeMsg
    {

        // Private record properties
        private string mRecordGUID = "";

        private string mSiteID = "";
        private string mMsgClass = "";
        private string mMsgXValue = "";
        private string mSource = "";
        private string mDestination = "";
        private string mState = "";
        private string mResponseXValue = "";
        private string mResponseValue = "";
        private string mRecordSource = "";
        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        private DateTime mRecordCreationTime = default;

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
                // Uppercases and then trims, e.g. " ab1 " becomes "AB1".
                mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value));
            }
        }

        public string MsgClass
        {
            get
            {
                return mMsgClass;
            }
            set
            {
                mMsgClass = value;
            }
        }

        public string MsgXValue
        {
            get
            {
                return mMsgXValue;
            }
            set
            {
                mMsgXValue = value;
            }
        }

        public string Source
        {
            get
            {
                return mSource;
            }
            set
            {
                mSource = value;
            }
        }

        public string Destination
        {
            get
            {
                return mDestination;
            }
            set
            {
                mDestination = value;
            }
        }

        public string State
        {
            get
            {
                return mState;
            }
            set
            {
                mState = value;
            }
        }

        public string ResponseXValue
        {
            get
            {
                return mResponseXValue;
            }
            set
            {
                mResponseXValue = value;
            }
        }

        public string ResponseValue
        {
            get
            {
                return mResponseValue;
            }
            set
            {
                mResponseValue = value;
            }
        }

        public string RecordSource
        {
            get
            {
                return mRecordSource;
            }
            set
            {
                mRecordSource = value;
            }
        }

        public DateTime RecordCreationTime
        {
            get
            {
                return mRecordCreationTime;
            }
            set
            {
                mRecordCreationTime = value;
            }
        }

        public bool UpdateResponseXValue(CedarDBRealtime objDB)
        {
            // Writes only ResponseXValue and leaves the stored State as it is.
            return objDB.UpdateMsgState_Internal(this, blnUpdateState: false, blnUpdateResponseXValue: true);
        }

        public bool UpdateResponseValue(CedarDBRealtime objDB)
        {
            // Goes through the second update routine, which takes the ResponseValue flag instead
            // of the ResponseXValue one.
            return objDB.UpdateMsgState2_Internal(this, blnUpdateState: false, blnUpdateResponseValue: true);
        }

        public bool UpdateState(CedarDBRealtime objDB)
        {
            // Writes only State; any change to ResponseXValue stays in memory.
            return objDB.UpdateMsgState_Internal(this, blnUpdateState: true, blnUpdateResponseXValue: false);
        }

        public bool UpdateStateAndResponseXValue(CedarDBRealtime objDB)
        {
            // Writes State and ResponseXValue in a single call.
            return objDB.UpdateMsgState_Internal(this, blnUpdateState: true, blnUpdateResponseXValue: true);
        }

        public bool UpdateStateAndResponseValue(CedarDBRealtime objDB)
        {
            // Writes State and ResponseValue in a single call.
            return objDB.UpdateMsgState2_Internal(this, blnUpdateState: true, blnUpdateResponseValue: true);
        }

        public bool Delete(CedarDBRealtime objDB)
        {
            // Only SiteID and RecordGUID are passed, so both must be set for the right row to be
            // deleted.
            return objDB.DeleteMsgRecord(SiteID, RecordGUID);
        }
    }
}
