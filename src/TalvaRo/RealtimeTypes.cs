// The realtime database's own types that CedarDBRealtime and CurrentHealthFunctions name: the message
// record interface, the current IO row set and the health status of a health item.
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    /// <summary>
    /// A message of the realtime message queue, as CedarDBRealtime loads it from a Messages row and
    /// updates its state and responses.
    /// </summary>
    public interface IRealtimeMsg
    {
        string RecordGUID { get; set; }
        string SiteID { get; set; }
        string MsgClass { get; set; }
        string MsgXValue { get; set; }
        string Source { get; set; }
        string Destination { get; set; }
        string State { get; set; }
        string ResponseXValue { get; set; }
        string ResponseValue { get; set; }
        string RecordSource { get; set; }
        DateTime RecordCreationTime { get; set; }
    }

    /// <summary>
    /// The rows csp_GetCurrentIO2 returned, rows first, in the column order RecordID, SiteID, IOID,
    /// TStamp, NValue, XValue; row indices start at 0. A NULL record ID or XValue reads as "".
    /// </summary>
    [VB6Object("TalvaRo.CurrentIORowSet")]
    public class CurrentIORowSet
    {
        private object[,] mvarRowData = null;

        // Null means no rows.
        internal void Setup(object[,] varRowData)
        {
            mvarRowData = varRowData;
        }

        public int RowCount => mvarRowData == null ? 0 : mvarRowData.GetLength(0);
        public string GetRecordGUID(int lngRowIndex) => Convert.ToString(mvarRowData[lngRowIndex, 0]);
        public string GetIOID(int lngRowIndex) => Convert.ToString(mvarRowData[lngRowIndex, 2]);
        public DateTime GetTStamp(int lngRowIndex) => mvarRowData[lngRowIndex, 3] is DateTime dtmTStamp ? dtmTStamp : VB6Helpers.EmptyDate;
        public object GetNValue(int lngRowIndex) => mvarRowData[lngRowIndex, 4];
        public string GetXValue(int lngRowIndex) => Convert.ToString(mvarRowData[lngRowIndex, 5]);
    }

    /// <summary>
    /// A health item's state: UnHealthy and Healthy are its "ok" attribute's 0 and 1; Unknown leaves
    /// the attribute out.
    /// </summary>
    public enum HealthStatusEnum
    {
        UnHealthy = 0,
        Healthy = 1,
        Unknown = 2
    }
}
