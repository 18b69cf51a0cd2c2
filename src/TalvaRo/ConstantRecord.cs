/*
 * Holds one constant value for a site: its class, ID, validity dates, a numeric and a text value,
 * and an object the caller may attach. Save and Delete hand the record to a CedarDBData instance,
 * which does the storage work. The propagate flag can be changed only from inside the assembly.
 */
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo;

[VB6Object("TalvaRo.ConstantRecord")]
public class ConstantRecord
{
    string mRecordGUID = "";
    string mSiteID = "";
    string mConstClass = "";
    string mConstID = "";
    /// <summary>
    /// Start and end dates are DateTime.MinValue until set.
    /// </summary>
    DateTime mStartDate;
    DateTime mEndDate;
    /// <summary>
    /// Held as object, so it may be null or any type, with no conversion.
    /// </summary>
    object mNValue;
    string mXValue = "";
    bool mblnMustPropagateToOtherDas;
    object mobjClientObject;

    //==============================================================
    public string RecordGUID
    {
        get { return mRecordGUID; }
        set { mRecordGUID = value; }
    }//RecordGUID

    //==============================================================
    public string SiteID
    {
        get { return mSiteID; }
        // Uppercases and then trims, so " ab1 " is stored as "AB1".
        set { mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value)); }
    }//SiteID   

    //==============================================================
    public string ConstClass
    {
        get { return mConstClass; }
        set { mConstClass = value; }
    }//ConstClass

    //==============================================================
    public string ConstID
    {
        get { return mConstID; }
        set { mConstID = value; }
    }//ConstID

    //==============================================================
    public DateTime StartDate
    {
        get { return mStartDate; }
        set { mStartDate = value; }
    }//StartDate

    //==============================================================
    public DateTime EndDate
    {
        get { return mEndDate; }
        set { mEndDate = value; }
    }//EndDate

    //==============================================================
    public object NValue
    {
        get { return mNValue; }
        set { mNValue = value; }
    }//NValue

    //==============================================================
    public string XValue
    {
        get { return mXValue; }
        set { mXValue = value; }
    }//XValue

    //==============================================================
    public bool MustPropagateToOtherDas
    {
        // False until SetMustPropagateToOtherDas is called; clients can read it but not set it.
        get { return mblnMustPropagateToOtherDas; }
    }

    //==============================================================
    // Do not allow client to explicitly set the value
    internal void SetMustPropagateToOtherDas()
    {
        mblnMustPropagateToOtherDas = true;
    }
    internal void ClearMustPropagateToOtherDas()
    {
        mblnMustPropagateToOtherDas = false;
    }

    //==============================================================
    public object ClientObject
    {
        // Neither Save nor Delete in this class reads this value.
        get { return mobjClientObject; }
        set { mobjClientObject = value; }
    }//ClientObject

    //==============================================================
    public bool Save(CedarDBData objDB)
    {
        // Returns whatever SaveConstantRecord2 reports for this record.
        return objDB.SaveConstantRecord2(this);
    }//Save

    //==============================================================
    public bool Delete(CedarDBData objDB)
    {
        // Only SiteID and RecordGUID identify the row to delete, and SiteID is already uppercased
        // and trimmed by its setter.
        return objDB.DeleteConstantRecord(this.SiteID, this.RecordGUID);
    }//Delete
}
