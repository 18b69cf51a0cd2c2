/*
 * Holds one current value for a tag in plain properties, along with an XML fragment kept as a
 * string in XValue. The get_TextValue and set_TextValue pair reads and replaces the TextValue
 * element inside that fragment. Their exceptions are caught, recorded through VB6Helpers.SetError,
 * and reported to the optional message sink with their own codes, and they are never rethrown.
 */
using C7mMsgs;
using ZaltaDex;
using System;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.RealtimeCurrentDataBasic")]
    public class RealtimeCurrentDataBasic
    {
        private int mTagID;
        private string mIntervalType = "";
        private DateTime mTStamp = default;
        /// <summary>
        /// NValue and MC are object-typed and are stored and returned exactly as given.
        /// </summary>
        private object mNValue;
        private object mMC;
        private string mXValue = "";

        public int TagID
        {
            get
            {
                return mTagID;
            }
            set
            {
                mTagID = value;
            }
        }

        public string IntervalType
        {
            get
            {
                return mIntervalType;
            }
            set
            {
                mIntervalType = value;
            }
        }

        public DateTime TStamp
        {
            get
            {
                return mTStamp;
            }
            set
            {
                mTStamp = value;
            }
        }

        public object NValue
        {
            get
            {
                return mNValue;
            }
            set
            {
                mNValue = value;
            }
        }

        public object MC
        {
            get
            {
                return mMC;
            }
            set
            {
                mMC = value;
            }
        }

        public string XValue
        {
            get
            {
                return mXValue;
            }
            set
            {
                mXValue = value;
            }
        }

        // Convenience Methods


        public string get_TextValue(C7mMsgs.IRaiseMsg irm)
        {
            // Returns the text value stored in the <TextValue> element, if any.
            string funcRet = "";
            try
            {
                // An empty XValue skips parsing and returns "".
                if (VB6Helpers.Len(this.XValue) > 0)
                {
                    funcRet = UtilityXMLDOMFunctions.GetNodeText(UtilityXMLDOMFunctions.ParseXmlFragment(null, this.XValue).DocumentElement, "//TextValue");
                }
            }
            catch (Exception ex)
            {
                // SetError is called first so that Err.Number and Err.Description describe this
                // exception.
                VB6Helpers.SetError(ex);
                // With no message sink the error is dropped, and the caller gets "" or whatever
                // was read before the failure.
                if (irm is object)
                {
                    irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0305: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                }
            }
            return funcRet;
        }

        public void set_TextValue(IRaiseMsg irm, string value)
        {
            // Sets the value of the <TextValue> element, replacing any existing value.
            System.Xml.XmlDocument xmldocParsed = null;
            try
            {
                // Unlike the getter, this parses even when XValue is empty.
                xmldocParsed = UtilityXMLDOMFunctions.ParseXmlFragment(null, this.XValue);
                UtilityXMLDOMFunctions.SetElementText(xmldocParsed.DocumentElement, "//TextValue", value);
                // XValue is replaced only in this last step, so any failure earlier in the block
                // leaves it unchanged.
                this.XValue = UtilityXMLDOMFunctions.StripBogusRootElementFromXml(xmldocParsed.DocumentElement.OuterXml);
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                if (irm is object)
                {
                    irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0306: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                }
            }
        }
    }
}
