// The small types that CedarDBData's partial files name: the data point interface, the occurrence filter,
// the daily value options and the cylinder interfaces a caller supplies.
namespace TalvaRo
{
    // What DataPointBasic is known by to callers; the partial files call nothing through it.
    public interface IDataPointBasic
    {
    }

    // Which occurrences GetOccurrenceDataPoints keeps, by the Excludable flag of their downtime or
    // excursion (CedarDBData.OccurrenceLoading.cs).
    public enum OccurrenceExclusionFilter
    {
        ShowAll = 0,
        ShowOnlyExcludable = 1,
        DontShowExcludable = 2
    }

    // Options of UpdateDayNValueAndMCFromAllParamsForDailyTagXa, sent to its procedure as numbers.
    public static class ElriraEnum
    {
        // Whether quarter-hour ("15N") readings count: not at all, or only when the day window
        // holds no other reading of the tag.
        public enum QtrHrBckupBehavEnum
        {
            qhbbIgnoreQtrHr = 0,
            qhbbQtrHrAsBackup = 1
        }

        // Whether readings made from 00:00 to 07:59 on the day itself count, or only those of the
        // day before from 08:00 on.
        public enum DayTrailingIntRxPrecEnum
        {
            dtipUseDayTrailingReadings = 0,
            dtipIgnoreDayTrailingReadings = 1
        }
    }

    // A cylinder as GetDBCylinderRecords fills it from a row of the Cylinders table.
    public interface IDBCylinder
    {
        string RecordId { get; set; }
        string SiteId { get; set; }
        string CylId { get; set; }
        string CylExpDate { get; set; }
        string CylVendorId { get; set; }
        string CylEpaGasTypeCode { get; set; }
        string CylComponentGases { get; set; }
        bool UsedForQA { get; set; }
        bool CreatedByHmiEdit { get; set; }
        string CylState { get; set; }
    }

    // Makes the caller's cylinder objects; a null skips the row.
    public interface IDBCylinderFactory
    {
        IDBCylinder CreateNew();
    }
}
