using System;

namespace TalvaRo
{
    // One audited IO value: what IOAuditDataPointClass holds and IOAuditGroup also answers for.
    public interface IOAuditDataPoint
    {
        string AuditGroupGUID { get; set; }
        string SiteID { get; set; }
        string IOID { get; set; }
        DateTime TStamp { get; set; }
        object NValue { get; set; }
        string XValue { get; set; }
    }
}
