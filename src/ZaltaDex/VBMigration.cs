// Helpers that stand in for VB6 behaviour the migrated code still relies on.
using System;


namespace ZaltaDex
{
    static class VBMigration
    {
        //***********************************************************************
        // Name: InitializeStringArray
        //***********************************************************************
        public static void InitializeStringArray(string[] arr)
        {
            // A new VB6 string array holds "" in every slot; a new C# one holds null.
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = "";
            }
        }
        //***********************************************************************
        // Name: NzDate_
        //***********************************************************************
        public static DateTime NzDate_(object value)
        {
            // Null, Empty, DBNull, blank or unconvertible values give the empty date
            // (DateTime.MinValue, as VB6Helpers.EmptyDate); a date is returned as it is.
            return UtilityFunctions.ConvertDynamicToNullableDateTime(value) ?? DateTime.MinValue;
        }
    }
}
