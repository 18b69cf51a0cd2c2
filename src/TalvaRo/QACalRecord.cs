/*
 * Holds one QA calibration record: a fixed set of header fields kept in private fields, plus a
 * variable set of test values kept as child elements under the root of an in-memory XML document.
 * Nearly every typed property reads or writes one named element under that root through
 * UtilityXMLDOMFunctions, so the XML is the only store for those values. XValue turns the document
 * into a string and back. VitalFieldsAreNull checks the fields each test type needs, and Save and
 * Delete pass the record to the database object.
 */
using System;
using System.Xml;
using ZaltaDex;
using CodeArchitects.VB6Library;
using VB6 = CodeArchitects.VB6Library.VB6Helpers;

namespace TalvaRo
{
    [VB6Object("TalvaRo.QACalRecord")]
    public class QACalRecord : IQARecord
    {
        private string mRecordGUID = "";

        private string mSiteID = "";
        private int mTagID;

        private int mSourceTagID;
        private string mParameter = "";
        private string mSpanScale = "";
        private string mTestType = "";
        /// <summary>
        /// Both dates hold the default DateTime value until a caller sets them.
        /// </summary>
        private DateTime mQAStartDate = new DateTime();
        private DateTime mQAEndDate = new DateTime();
        private string mResult = "";
        /// <summary>
        /// Null means the record has no XML values yet. The XValue setter sets it to null for blank
        /// text, and XValueDOMRootNode creates the document on demand.
        /// </summary>
        private XmlDocument mXValueDoc = null;



        /// <summary>
        /// Copies through the property setters rather than the fields, so SiteID is trimmed and
        /// upper-cased and the XML values are parsed again from qar's serialized XValue string.
        /// </summary>
        public void LoadFromQARecord(IQARecord qar)
        {
            RecordGUID = qar.RecordGUID;
            SiteID = qar.SiteID;
            TagID = qar.TagID;
            SourceTagID = qar.SourceTagID;
            Parameter = qar.Parameter;
            SpanScale = qar.SpanScale;
            TestType = qar.TestType;
            QAStartDate = qar.QAStartDate;
            QAEndDate = qar.QAEndDate;
            Result = qar.Result;
            XValue = qar.XValue;
        }

        /// <summary>
        /// Every XML-backed property goes through this getter. If no document exists yet it creates
        /// one, so even reading a value leaves mXValueDoc non-null. From then on XValue returns the
        /// serialized root instead of the empty string.
        /// </summary>
        public XmlNode XValueDOMRootNode
        {
            get
            {

                if (mXValueDoc == null)
                {
                    mXValueDoc = UtilityXMLDOMFunctions.CreateDOMDocumentWithBogusRootElement();

                }

                return mXValueDoc.DocumentElement;
            }
        }
        
        public DateTime InjectionEndTStamp
        {
            // Reads the InjEndTime element with GetNodeValueForDate and converts the result with
            // VB6.CDate.
            get => VB6.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(XValueDOMRootNode, "InjEndTime"));

            set => UtilityXMLDOMFunctions.SetElementTextFromDate(XValueDOMRootNode, "InjEndTime", value);
        }
        
        /// <summary>
        /// The getter accepts either the word or the VB6.CStr form of the enum member, after
        /// upper-casing. For example, stored text "mid" becomes "MID" and maps to CalGasLevel_Mid.
        /// Any other text, including empty, gives CalGasLevel_Blank. The setter always writes the
        /// word form.
        /// </summary>
        public CalGasLevel GasLevel
        {
            get
            {

                string strGasLevel = VB6.UCase(GasLevelText);

                if (strGasLevel == "ZERO" || strGasLevel == VB6.CStr(CalGasLevel.CalGasLevel_Zero))
                {
                    return CalGasLevel.CalGasLevel_Zero;
                }
                else if (strGasLevel == "MID" || strGasLevel == VB6.CStr(CalGasLevel.CalGasLevel_Mid))
                {
                    return CalGasLevel.CalGasLevel_Mid;
                }
                else if (strGasLevel == "HIGH" || strGasLevel == VB6.CStr(CalGasLevel.CalGasLevel_High))
                {
                    return CalGasLevel.CalGasLevel_High;
                }
                else
                    return CalGasLevel.CalGasLevel_Blank;

            }

            set
            {
                switch (value)
                {
                    case CalGasLevel.CalGasLevel_Zero:
                        GasLevelText = "ZERO";
                        break;
                    case CalGasLevel.CalGasLevel_Mid:
                        GasLevelText = "MID";
                        break;
                    case CalGasLevel.CalGasLevel_High:
                        GasLevelText = "HIGH";
                        break;
                    default:
                        // CalGasLevel_Blank and any value not listed above clear the element to
                        // the empty string. The getter then reads that back as Blank.
                        GasLevelText = "";
                        break;
                }
            }
        }
        
        /// <summary>
        /// The raw element text, with no case change. Case folding for the enum form happens only
        /// in GasLevel.
        /// </summary>
        public string GasLevelText
        {
            get => UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "GasLevel");
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "GasLevel", value);
        }
        
        /// <summary>
        /// The numeric values are typed dynamic. VitalFieldsAreNull treats any result that
        /// VB6.IsNumeric rejects as missing.
        /// </summary>
        public dynamic RefValue
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR (XValueDOMRootNode, "RefValue");

            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "RefValue", value);
        }

        
        public dynamic MeasValue
        {
            get =>  UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR (XValueDOMRootNode, "MeasValue");
            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "MeasValue", value);
        }
        
        /// <summary>
        /// The three PS9 injection readings are kept in the separate elements PS9Inj1, PS9Inj2 and
        /// PS9Inj3.
        /// </summary>
        public dynamic PS9Injection1MeasValue
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(XValueDOMRootNode, "PS9Inj1");

            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "PS9Inj1", value);
        }
        
        public dynamic PS9Injection2MeasValue
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR (XValueDOMRootNode, "PS9Inj2");
            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "PS9Inj2", value);
        }
        
        public dynamic PS9Injection3MeasValue
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(XValueDOMRootNode, "PS9Inj3");

            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "PS9Inj3", value);
        }
        
        public dynamic AllowableDrift
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR (XValueDOMRootNode, "AllowableDrift");
            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "AllowableDrift", value);
        }

        
        public dynamic InstrumentSpan
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR (XValueDOMRootNode, "InstSpan");
            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "InstSpan", value);
        }
        
        /// <summary>
        /// The Fail flags and Manual are read with GetNodeTextForBoolean and written with
        /// SetElementTextFromBoolean, each under its own element.
        /// </summary>
        public dynamic FailAbove
        {
            get => UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "FailAbove");
            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "FailAbove", value);
        }

        
        public dynamic FailBelow
        {
            get => UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "FailBelow");
            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "FailBelow", value);
        }

        
        public dynamic FailOOC
        {
            get =>UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "FailOOC");

            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "FailOOC", value);
        }

        
        public dynamic FailOOC5Day
        {
            get => UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "FailOOC5Day");
            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "FailOOC5Day", value);
        }

        
        public dynamic FailExpiredCylinder
        {
            get => UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "FailExpiredCylinder");
            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "FailExpiredCylinder", value);
        }
        
        /// <summary>
        /// The element name FailPS9TripleInj is shorter than the property name. Element lookups use
        /// the exact name, so both must stay as written.
        /// </summary>
        public dynamic FailPS9TripleInjection
        {
            get => UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "FailPS9TripleInj");
            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "FailPS9TripleInj", value);
        }
        
        public dynamic Manual
        {
            get => UtilityXMLDOMFunctions.GetNodeTextForBoolean(XValueDOMRootNode, "Manual");
            set => UtilityXMLDOMFunctions.SetElementTextFromBoolean(XValueDOMRootNode, "Manual", value);
        }
        
        /// <summary>
        /// Unlike GasLevel, this getter matches only the VB6.CStr form of each enum member, with no
        /// word alias. The setter writes that same form. Empty or unrecognized text gives
        /// CalOnlineStatus_Unknown.
        /// </summary>
        public CalOnlineStatus OnlineStatus
        {
            get
            {
                string strOnline = VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "Online"));
                if (strOnline == VB6.CStr(CalOnlineStatus.CalOnlineStatus_Online))
                {
                    return CalOnlineStatus.CalOnlineStatus_Online;
                }

                if (strOnline == VB6.CStr(CalOnlineStatus.CalOnlineStatus_Offline))
                {
                    return CalOnlineStatus.CalOnlineStatus_Offline;
                }

                return CalOnlineStatus.CalOnlineStatus_Unknown;
            }

            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "Online",VB6.CStr(value));
        }

        /// <summary>
        /// Regs and the ID and code properties below upper-case the text both when it is written
        /// and when it is read. Callers therefore always see upper case, even for XML loaded
        /// through XValue.
        /// </summary>
        public string Regs
        {
            get => VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "Regs"));
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "Regs", VB6.UCase(value)); 
        }

        public string CID
        {
            get => VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "CID"));
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "CID", VB6.UCase(value)); 
        }

        public string MID
        {
            get => VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "MID"));
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "MID", VB6.UCase(value));
        }


        public dynamic PadepLMESE
        {
            get => UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(XValueDOMRootNode, "PadepLMESE");
            set => UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, "PadepLMESE", value);
        }

        public string CylinderGasTypeCode
        {
            get => VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "CylinderGasTypeCode"));
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "CylinderGasTypeCode", VB6.UCase(value));
        }

        public string CylinderVendorID
        {
            get => VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "CylinderVendorID"));
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "CylinderVendorID", VB6.UCase(value));
        }

        public string CylinderID
        {
            get => VB6.UCase(UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "CylinderID"));
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "CylinderID", VB6.UCase(value)); 
        }

        /// <summary>
        /// Unlike the other date elements, this one is written with the explicit "yyyy-MM-dd"
        /// format, so only the date part is stored.
        /// </summary>
        public DateTime CylinderExpDate
        {
            get => VB6.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(XValueDOMRootNode, "CylinderExpDate"));
           
            set => UtilityXMLDOMFunctions.SetElementTextFromDate(XValueDOMRootNode, "CylinderExpDate", value, "yyyy-MM-dd"); 
        }
        
        /// <summary>
        /// Reads any element by name, the same way the numeric properties do. It covers values that
        /// have no dedicated property.
        /// </summary>
        public dynamic GetGenericElementNumber(string strElementName)
        {
            return UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(XValueDOMRootNode, strElementName);
        }

        /// <summary>
        /// Writes any named element with the same number formatting the numeric properties use.
        /// </summary>
        public void SetGenericElementNumber(string strElementName, dynamic NewValue)
        {
            UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(XValueDOMRootNode, strElementName, NewValue);

        }
        
        public DateTime BasisTStamp
        {
           
            get =>    VB6.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(XValueDOMRootNode, "BasisTStamp"));
            set =>        UtilityXMLDOMFunctions.SetElementTextFromDate(XValueDOMRootNode, "BasisTStamp", value); 
}

         public DateTime DASWriteTStamp
        {
           
            get =>    VB6.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(XValueDOMRootNode, "DASWriteTStamp"));
            set =>        UtilityXMLDOMFunctions.SetElementTextFromDate(XValueDOMRootNode, "DASWriteTStamp", value); 
        }
        
        /// <summary>
        /// The element is named "DASRole", with different casing from the property. XML names are
        /// case-sensitive, so stored data must use exactly that spelling.
        /// </summary>
        public string DasRole
        {
            get => UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "DASRole");
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "DASRole", value); 
        }
        
        public string WriteTriggeredBy
        {
            get => UtilityXMLDOMFunctions.GetNodeText(XValueDOMRootNode, "WriteTriggeredBy");
            set => UtilityXMLDOMFunctions.SetElementText(XValueDOMRootNode, "WriteTriggeredBy", value);

        }

        
        /// <summary>
        /// Returns true when a field that the record's test type needs is missing. Each section
        /// fills isNull with a chain of checks and skips the later ones once a check fails. For
        /// example, a C5CAL record with TagID 12, SourceTagID 7, Regs "ABC" and a SpanScale, but no
        /// RefValue element, fails IsNumeric on RefValue and returns true. AllowableDrift, GasLevel
        /// and InstrumentSpan are then never read.
        /// </summary>
        public bool VitalFieldsAreNull
        {
            get
            {
                switch (TestType)
                {
                    // Calibrations need the most: both tag IDs, Regs, SpanScale, numeric reference
                    // and measured values, AllowableDrift, a non-blank gas level and
                    // InstrumentSpan.
                    case "C5CAL":
                    case "C5PMCAL":

                        // The switch sections share one scope, so the later cases reuse this
                        // variable. Each section assigns it before reading it.
                        bool isNull;

                        isNull = TagID == 0 || SourceTagID == 0 || VB6.Len(Regs) == 0 || VB6.Len(SpanScale) == 0;
                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(RefValue) || !VB6.IsNumeric(MeasValue);
                        }

                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(AllowableDrift);
                        }

                        if (isNull != true)
                        {
                            isNull = GasLevel == CalGasLevel.CalGasLevel_Blank;
                        }

                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(InstrumentSpan);
                        }

                        return isNull;

                    // Simple and interference checks drop SpanScale, gas level and InstrumentSpan,
                    // but still need AllowableDrift.
                    case "C5SIMPLECHK":
                    case "C5INTFCHK":


                        isNull = TagID == 0 || SourceTagID == 0 || VB6.Len(Regs) == 0;
                        
                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(RefValue) || !VB6.IsNumeric(MeasValue);
                        }

                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(AllowableDrift);
                        }

                        return isNull;

                    // Needs only the tag IDs, Regs and a numeric MeasValue. RefValue is not
                    // required here.
                    case "C7MRECORDVALUE":
                        isNull = TagID == 0 || SourceTagID == 0 || VB6.Len(Regs) == 0;
                        
                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(MeasValue);
                        }

                        return isNull;

                    // Needs the reference and measured values but no AllowableDrift.
                    case "C5BEAMINTENSITYCHK":

                        isNull = TagID == 0 || SourceTagID == 0 || VB6.Len(Regs) == 0;
                        
                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(RefValue) || !VB6.IsNumeric(MeasValue);
                        }

                        return isNull;

                    // The PS9 checks need everything a calibration does except SpanScale and gas
                    // level.
                    case "C5PS9SINGLEINJCALCHK":
                    case "C5PS9TRIPLEINJCALCHK":

                        isNull = TagID == 0 || SourceTagID == 0 || VB6.Len(Regs) == 0;

                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(RefValue) || !VB6.IsNumeric(MeasValue);
                        }

                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(AllowableDrift);
                        }

                        if (isNull != true)
                        {
                            isNull = !VB6.IsNumeric(InstrumentSpan);
                        }

                        return isNull;

                }

                // TestType is matched exactly and with case, so any type not listed, or a listed
                // one in other casing, is never reported as missing fields.
                return false;
            } 
        }
        

        public string RecordGUID
        {
            get => mRecordGUID;
            set => mRecordGUID = value;

        }

        public string SiteID
        {
            get => mSiteID;
            // Normalizes on write, so " abc " is stored as "ABC". Delete uses this normalized
            // value.
            set => mSiteID = VB6.Trim(VB6.UCase(value));

        }

        public int TagID
        {
            get => mTagID;
            set => mTagID = value;
        }

        public int SourceTagID
        {
            get => mSourceTagID;
            set => mSourceTagID = value;
        }

        public string Parameter
        {
            get => mParameter;
            set => mParameter = value;
        }

        public string SpanScale
        {
            get => mSpanScale;
            set => mSpanScale = value;
        }


        public string TestType
        {
            get => mTestType;
            set => mTestType = value;
        }

        public DateTime QAStartDate
        {
            get => mQAStartDate;
            set => mQAStartDate = value;
        }

        public DateTime QAEndDate
        {
            get => mQAEndDate;
            set => mQAEndDate = value;
        }

        public string Result
        {
            get => mResult;
            set => mResult = value;
        }

        /// <summary>
        /// Returns "" only when no document exists. Otherwise it serializes the root element and
        /// passes the text through StripBogusRootElementFromXml.
        /// </summary>
        public string XValue
        {
            get
            {
                if (mXValueDoc == null)
                {
                    return "";

                }
                else
                {
                    return UtilityXMLDOMFunctions.StripBogusRootElementFromXml(XValueDOMRootNode.OuterXml);

                }

            }
            // Blank or whitespace-only text drops the document. Any other text is parsed with
            // ParseXmlFragment to form the new document.
            set => mXValueDoc = VB6.Len(value?.Trim())==0 ? null : UtilityXMLDOMFunctions.ParseXmlFragment(null, value);
        }

        /// <summary>
        /// Passes the whole record and the target table to SaveQARecord2 and returns its result.
        /// </summary>
        public bool Save(CedarDBData objDB, QATableEnum lngTable)
        {
            return objDB.SaveQARecord2(this, lngTable);
        }

        /// <summary>
        /// Finds the row to delete by SiteID and RecordGUID only. No other field takes part.
        /// </summary>
        public bool Delete(CedarDBData objDB, QATableEnum lngTable)
        {
            return objDB.DeleteQARecord(SiteID, RecordGUID, lngTable);
        }
    }
}
