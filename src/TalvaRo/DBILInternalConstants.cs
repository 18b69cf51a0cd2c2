using System;

using C7mMsgs;


using CodeArchitects.VB6Library;

namespace TalvaRo
{
    internal static class DBILInternalConstants
    {
        public const int clngError_NotImplementedInThisClass = 48221;

        public const string cstrWebUserName = "(web user)";

        public static IQARecord GetNewInstanceOfSpecificQARecord(string strQATestType)
        {
            // This little factory method lets us handle polymorphic QARecords.

            strQATestType = VB6Helpers.UCase(strQATestType);

            // Calibration-style checks get QACalRecord, linearity, gas-audit and opacity tests get
            // QALinearityRecord, and any other code, including null or an unknown one, gets a
            // plain QARecord.
            switch (strQATestType)
            {
                case "C5CAL":
                    return new QACalRecord();

                case "C5PMCAL":
                    return new QACalRecord();

                case "C5INTFCHK":
                    return new QACalRecord();

                case "C5SIMPLECHK":
                    return new QACalRecord();

                case "C7MRECORDVALUE":
                    return new QACalRecord();

                case "C5BEAMINTENSITYCHK":
                    return new QACalRecord();

                case "C5PS9SINGLEINJCALCHK":
                    return new QACalRecord();

                case "C5PS9TRIPLEINJCALCHK":
                    return new QACalRecord();

                case "C5CGA":
                    return new QALinearityRecord();

                case "C5CGA3X3":
                    return new QALinearityRecord();

                case "C5LINEARITY":
                    return new QALinearityRecord();

                case "C5LINEARITY3X5":
                    return new QALinearityRecord();

                case "C5CGT":
                    return new QALinearityRecord();

                case "C5SCAQMD218LINEARITY":
                    return new QALinearityRecord();

                case "C5SCAQMD218CGA":
                    return new QALinearityRecord();

                case "C5SDAPCD192CGA":
                    return new QALinearityRecord();

                case "C5PADEPLINEARITY":
                    return new QALinearityRecord();

                case "C5PADEPOPACITY":
                    return new QALinearityRecord();

                case "C5PS1OPACITY":
                    return new QALinearityRecord();

                case "C5PROCEDURE3OPACITY":
                    return new QALinearityRecord();

                case "C5ALBERTACGA":
                    return new QALinearityRecord();

                case "C5PROCEDURE6CGAHCLEXTRACTIVE":
                    return new QALinearityRecord();

                case "C5PS9PAT":
                    return new QALinearityRecord();

                case "C5CFR86CONVERTEREFFICIENCY":
                    return new QALinearityRecord();

                default:
                    return new QARecord();
            }
        }

        public static void AddObjectToCollection(IRaiseMsg irm, Collection6 col, object obj, string strMsg)
        {
            // This adds an object to a collection in a fashion similar to that of
            // the VB6 collection. However, this also takes a parameter irm. That's a
            // reference to a CRaiseMsg object, and if its not Nothing, it is used to 
            // record a message if an error occurs in which there is an error adding
            // the item to the collection.

            try
            {
                col.Add(obj);
            }
            catch (Exception ex)
            {
                // The exception is recorded in the VB6-style Err object first so the message below
                // can report its Err.Number and Err.Description.
                VB6Helpers.SetError(ex);
                // With no message sink the failure is dropped silently and the caller carries on
                // as if the add worked; the item is simply not in the collection.
                if (irm != null) irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0721: " + strMsg + "; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
        }

        public static string ConvertVariantToString(object v)
        {
            // Intended to produce almost the same results as CStr, BUT this will not raise
            // an error if v is Empty or Nothing; it will instead return
            // "(empty)" or "(null)" as appropriate.

            try
            {
                // The null test must come before CStr, which would fail on a null value.
                if (VB6Helpers.IsNull(v))
                {
                    return "(null)";
                }

                if (VB6Helpers.IsEmpty(v))
                {
                    return "(empty)";
                }

                return VB6Helpers.CStr(v);
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                // Any conversion failure gives this marker text rather than an exception, so
                // callers always get a string back.
                return "(?error?)";
            }
        }

        /// <summary>
        /// Null, empty or malformed text yields Guid.Empty, so a caller cannot tell bad input from
        /// a real all-zero identifier.
        /// </summary>
        public static Guid ConvertStringToGuid(string strGUID)
        {
            Guid rtnGuid;

            if (Guid.TryParse(strGUID, out rtnGuid) == false)
            {
                return Guid.Empty;
            }

            return rtnGuid;
        }
        /// <summary>
        /// Same parsing as ConvertStringToGuid, but an unparsable string gives null, keeping "no
        /// value" apart from Guid.Empty.
        /// </summary>
        public static Guid? ConvertStringToGuidZn(string strGUID)
        {
            Guid rtnGuid;

            if (Guid.TryParse(strGUID, out rtnGuid) == false)
            {
                return null;
            }

            return rtnGuid;
        }

    }  // internal static class DBILInternalConstants

}  // namespace TalvaRo
