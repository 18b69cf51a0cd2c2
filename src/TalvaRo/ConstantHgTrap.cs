namespace TalvaRo;

// A constant record of the class "C5HGTRAP" (a mercury sorbent trap), as GetConstantClasses hands it out.
public partial class ConstantHgTrap
{
    private ConstantRecord mobjRecord;

    // The record this trap was loaded from.
    public ConstantRecord Record => mobjRecord;

    public void LoadFromConstantRecord(ConstantRecord objRecord, Main objMain)
    {
        mobjRecord = objRecord;
    }
}
