namespace TalvaRo;

// A constant record of the class "C5HGTRAP" (a mercury sorbent trap), as GetConstantClasses hands it out.
public partial class ConstantHgTrap
{
    // The record this trap was loaded from: what the caller of GetConstantClasses reads.
    private ConstantRecord mobjRecord;

    public ConstantRecord Record => mobjRecord;

    public void LoadFromConstantRecord(ConstantRecord objRecord, Main objMain)
    {
        mobjRecord = objRecord;
    }
}
