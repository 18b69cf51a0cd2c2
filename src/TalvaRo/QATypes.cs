using System;

namespace TalvaRo
{
    // The QA record types that the QA record classes and CedarDBData share.

    public enum QATableEnum
    {
        QADaily = 1,
        QATests = 2
    }

    public enum TimeStatusEnum
    {
        OtherTimeStatus = 0,
        LatestRecord = 1,
        EarliestRecord = 2
    }

    // Sent to csp_GetQADaily2 as @orderBy.
    public enum CECalSortEnum
    {
        CECalSort_TStamp = 0,
        CECalSort_PID = 1
    }

    public enum CalGasLevel
    {
        CalGasLevel_Blank = 0,
        CalGasLevel_Zero = 1,
        CalGasLevel_Mid = 2,
        CalGasLevel_High = 3
    }

    public enum CalOnlineStatus
    {
        CalOnlineStatus_Unknown = 0,
        CalOnlineStatus_Online = 1,
        CalOnlineStatus_Offline = 2
    }

    public enum LinearityGasLevel
    {
        LinearityGasLevel_Blank = 0,
        LinearityGasLevel_Zero = 1,
        LinearityGasLevel_Low = 2,
        LinearityGasLevel_Mid = 3,
        LinearityGasLevel_High = 4,
        LinearityGasLevel_Span = 5
    }

    // One row of QADaily or QATests, whichever class holds it.
    public interface IQARecord
    {
        string RecordGUID { get; set; }
        string SiteID { get; set; }
        int TagID { get; set; }
        int SourceTagID { get; set; }
        string Parameter { get; set; }
        string SpanScale { get; set; }
        string TestType { get; set; }
        DateTime QAStartDate { get; set; }
        DateTime QAEndDate { get; set; }
        string Result { get; set; }
        string XValue { get; set; }
    }

    // A protocol gas cylinder as a QA record's XValue describes it.
    public interface IQAProtocolGas
    {
        DateTime CylinderExpDate { get; }
        object CylinderGasValue { get; }
        string CylinderID { get; }
        string CylinderVendorID { get; }
        string GasLevelText { get; }
        string GasTypeCode { get; }
    }
}
