// PIDs (parameter IDs, the tag IDs of the data tables) and the unit numbers packed into them.
using System.Globalization;


namespace ZaltaDex
{
    // The parts a PID is made of.
    public enum PIDPartEnum
    {
        clngPIDPart_Unit = 1,
        clngPIDPart_Param = 2
    }

    /// <summary>
    /// A PID packs a unit number and a parameter number as unit * 1000000 + parameter, so unit 3,
    /// parameter 45 is PID 3000045. Units are numbers from 0 to 19, so a PID is any whole number
    /// above 19 (unit 0's parameters start at 20); -1 and other non-PIDs have no parts. A unit's own
    /// PID is the one with parameter 0.
    /// </summary>
    static class PIDFunctions
    {
        private const int clngPIDUnitFactor = 1000000;
        private const int clngMaxUnitNumber = 19;

        //***********************************************************************
        // Name: IsPID
        //***********************************************************************
        public static bool IsPID(object varValue)
        {
            // True for a number or numeric text holding a whole number above 19 that fits an int.
            int? lngValue = UtilityFunctions.ConvertDynamicToNullableInt(varValue);

            return lngValue > clngMaxUnitNumber && lngValue == UtilityFunctions.ConvertDynamicToNullableDecimal(varValue);
        }
        //***********************************************************************
        // Name: GetPIDPart
        //***********************************************************************
        public static int GetPIDPart(int lngPID, PIDPartEnum enumPart)
        {
            // A value that is not a PID has no parts and gives -1, which matches no unit.
            if (!IsPID(lngPID)) {return -1;}
            if (enumPart == PIDPartEnum.clngPIDPart_Unit) {return lngPID / clngPIDUnitFactor;}
            return lngPID % clngPIDUnitFactor;
        }
        //***********************************************************************
        // Name: AssembleUnitPID
        //***********************************************************************
        public static int AssembleUnitPID(int lngUnitNumber)
        {
            return lngUnitNumber * clngPIDUnitFactor;
        }
        //***********************************************************************
        // Name: PIDToShortStr
        //***********************************************************************
        public static string PIDToShortStr(int lngPID)
        {
            // "unit-parameter", e.g. 3000045 gives "3-45"; a value that is not a PID gives its
            // number as text.
            if (!IsPID(lngPID)) {return lngPID.ToString(CultureInfo.InvariantCulture);}
            return GetPIDPart(lngPID, PIDPartEnum.clngPIDPart_Unit).ToString(CultureInfo.InvariantCulture) + "-" +
                   GetPIDPart(lngPID, PIDPartEnum.clngPIDPart_Param).ToString(CultureInfo.InvariantCulture);
        }
    }
}
