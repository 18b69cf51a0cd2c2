/*
 * Holds a QA record as two parts: plain fields backed by private members, and an XML document that
 * carries the extended values. Most properties read and write named child elements under that
 * document's root, which XValueDOMRootNode creates on first use, so they work even before XValue
 * is set. Assigning XValue replaces the whole document, which discards every element set earlier
 * through the other properties. SetRedundantDasSyncKey builds a key from the injection times and
 * QAStartDate and stores it in the same document. Save and Delete pass the record to the database
 * object.
 */
using System;
using System.Xml;
using Microsoft.VisualBasic;
using CodeArchitects.VB6Library;
using ZaltaDex;

namespace TalvaRo
{
    [VB6Object("TalvaRo.QALinearityRecord")]
    public class QALinearityRecord : IQARecord
    {
        #region States

        private string mRecordGUID = "";
        private string mSiteID = "";
        private int mTagID;
        private int mSourceTagID;
        private string mParameter = "";
        private string mSpanScale = "";
        private string mTestType = "";
        private DateTime mQAStartDate;
        private DateTime mQAEndDate;
        private string mResult = "";
        /// <summary>
        /// Stays null until XValueDOMRootNode is first read or XValue is assigned non-blank text;
        /// null is how the XValue getter tells that there is no extended data at all.
        /// </summary>
        private XmlDocument mXValueDoc;

        #endregion
        #region Public Methods

        /// <summary>
        /// Copies every interface value through this class's own setters, so SiteID is trimmed and
        /// upper-cased on the way in. XValue is parsed here rather than shared by reference, and a
        /// blank source clears this record's document.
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

        #endregion
        #region XValue Properties

        /// <summary>
        /// Every XML-backed property goes through this getter, so reading any one of them, even a
        /// getter, creates the document. After that, the XValue getter returns serialized XML
        /// instead of the empty string.
        /// </summary>
        public XmlNode XValueDOMRootNode
        {
            get
            {
                if (this.mXValueDoc == null)
                {
                    mXValueDoc = UtilityXMLDOMFunctions.CreateDOMDocumentWithBogusRootElement();
                }

                return this.mXValueDoc.DocumentElement;
            }
        }

        /// <summary>
        /// Runs only when no key is stored yet, so calling it again leaves the first key unchanged.
        /// The key's time comes from the earliest injection time of day, or from the current local
        /// time if no injection qualifies. Its day always comes from QAStartDate, and a one-letter
        /// suffix records which source was used.
        /// </summary>
        public void SetRedundantDasSyncKey()
        {
            string strSyncKey;
            QALinearityInjectionCollection objInj;
            QALinearityInjection objInjection;
            DateTime dtmInjTime;
            DateTime dtmTimeMinSeconds,
                     dtmTime;
            string strType = "";

            // The stored key is trimmed before the length check, so a key made only of spaces
            // counts as missing and is overwritten.
            strSyncKey = VB6Helpers.Trim(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "RedundantDasSyncKey"));

            if (VB6Helpers.Len(strSyncKey) != 0)
            {
                return;
            }

            dtmTimeMinSeconds = VB6Helpers.EmptyDate;
            // Injections builds a new collection on every access, so it is read once here and then
            // iterated.
            objInj = this.Injections;

            if (objInj.Count != 0)
            {
                foreach (QALinearityInjection loopObjInjection in objInj)
                {
                    objInjection = loopObjInjection;
                    // Injections with a zero-date start timestamp are skipped entirely.
                    dtmInjTime = objInjection.InjectionStartTStamp;

                    if (!UtilityFunctions.IsZeroDate(dtmInjTime))
                    {
                        // Keeps only the time of day, so injections from different days are
                        // compared by clock time alone.
                        dtmInjTime = VB6Helpers.TimeSerial(VB6Helpers.Hour(dtmInjTime), VB6Helpers.Minute(dtmInjTime), VB6Helpers.Second(dtmInjTime));

                        // The first qualifying time is taken while the running minimum is still a
                        // zero date. After that a time replaces it only if it is strictly earlier,
                        // so with starts at 14:32:45 and 09:05:10 the minimum ends as 09:05:10.
                        if (dtmInjTime < dtmTimeMinSeconds || UtilityFunctions.IsZeroDate(dtmTimeMinSeconds))
                        {
                            // A time of exactly 00:00:00 is never taken.
                            if (VB6Helpers.Hour(dtmInjTime) != 0 || VB6Helpers.Minute(dtmInjTime) != 0 || VB6Helpers.Second(dtmInjTime) != 0)
                            {
                                dtmTimeMinSeconds = dtmInjTime;
                                strType = "i";
                            }
                        }
                    }
                }
            }

            // Reached when there are no injections, or when none has a non-midnight, non-zero
            // start.
            if (UtilityFunctions.IsZeroDate(dtmTimeMinSeconds))
            {
                dtmTime = UtilityFunctions.NowLocal();
                // Seconds are zeroed here; for the injection path they are also dropped in the
                // next step.
                dtmTimeMinSeconds = VB6Helpers.TimeSerial(VB6Helpers.Hour(dtmTime), VB6Helpers.Minute(dtmTime), 0);
                strType = "u";
            }

            //Use the QA start date with the time from dtmTimeMinSeconds because "the day" isn't resolved in the above logic.
            dtmTimeMinSeconds = VB6Helpers.DoubleToDate(
                VB6Helpers.DateToDouble(VB6Helpers.DateSerial(VB6Helpers.Year(this.QAStartDate),
                                                              VB6Helpers.Month(this.QAStartDate),
                                                              VB6Helpers.Day(this.QAStartDate))) +
                VB6Helpers.DateToDouble(VB6Helpers.TimeSerial(VB6Helpers.Hour(dtmTimeMinSeconds), VB6Helpers.Minute(dtmTimeMinSeconds), 0)));

            // The key always ends in 00 seconds, because the combined time uses only hour and
            // minute. With the 09:05:10 injection example, the time part reads 090500 and the
            // suffix is i; the fallback path ends with u instead.
            strSyncKey = VB6Helpers.Format(dtmTimeMinSeconds, "yyyyMMddTHHmmss") + strType;
            UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "RedundantDasSyncKey", strSyncKey);
        }

        /// <summary>
        /// Absent or unparseable element text reads back as false, through the default passed to
        /// the helper.
        /// </summary>
        public bool IsAborted
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromBoolean(this.XValueDOMRootNode, "IsAborted", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeTextForBooleanWithDefault(this.XValueDOMRootNode, "IsAborted", false);
            }
        }

        public bool IsGracePeriod
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromBoolean(this.XValueDOMRootNode, "IsGracePeriod", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeTextForBooleanWithDefault(this.XValueDOMRootNode, "IsGracePeriod", false);
            }
        }

        /// <summary>
        /// The value is upper-cased both when written and when read, so text that arrived through
        /// XValue in another case still comes back upper-case. The other upper-casing string
        /// properties below behave the same way.
        /// </summary>
        public string Reasons
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "Reasons", VB6Helpers.UCase(value));
            }
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "Reasons"));
            }
        }

        public string AnalyzerManufacturer
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "AnalyzerManufacturer", VB6Helpers.UCase(value));
            }
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "AnalyzerManufacturer"));
            }
        }

        public string AnalyzerModel
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "AnalyzerModel", VB6Helpers.UCase(value));
            }
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "AnalyzerModel"));
            }
        }

        public string AnalyzerSerialNumber
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "AnalyzerSerialNumber", VB6Helpers.UCase(value));
            }
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "AnalyzerSerialNumber"));
            }
        }

        /// <summary>
        /// Stored under the element name InstSpan. The value is kept as object so that an empty
        /// value can be returned when no number is stored.
        /// </summary>
        public object InstrumentSpan
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "InstSpan", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "InstSpan");
            }
        }

        /// <summary>
        /// Stored under the element name PresurveyValue rather than the property name.
        /// </summary>
        public object PresurveyConc
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "PresurveyValue", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "PresurveyValue");
            }
        }

        public string Regs
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "Regs", VB6Helpers.UCase(value));
            }
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "Regs"));
            }
        }

        public string CID
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "CID", VB6Helpers.UCase(value));
            }
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "CID"));
            }
        }

        /// <summary>
        /// Returns the element's text converted to a date, using the same element name the setter
        /// writes.
        /// </summary>
        public DateTime BasisTStamp
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromDate(this.XValueDOMRootNode, "BasisTStamp", value);
            }
            get
            {
                return VB6Helpers.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(this.XValueDOMRootNode, "BasisTStamp"));
            }
        }

        /// <summary>
        /// Each access returns a new collection set up on the shared root node; no collection
        /// instance is kept on the record.
        /// </summary>
        public QALinearityInjectionCollection Injections
        {
            get
            {
                var objInjs = new QALinearityInjectionCollection();
                objInjs.Setup(this.XValueDOMRootNode);
                return objInjs;
            }
        }

        /// <summary>
        /// Like Injections, this builds and returns a new collection on every access.
        /// </summary>
        public QAProtocolGasCollection ProtocolGases
        {
            get
            {
                var objPGs = new QAProtocolGasCollection();
                objPGs.Setup(this.XValueDOMRootNode);
                return objPGs;
            }
        }

        public DateTime DASWriteTStamp
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromDate(this.XValueDOMRootNode, "DASWriteTStamp", value);
            }
            get
            {
                return VB6Helpers.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(this.XValueDOMRootNode, "DASWriteTStamp"));
            }
        }

        /// <summary>
        /// Stored under the element name DASRole. Unlike the upper-casing properties, the case is
        /// kept as given.
        /// </summary>
        public string DasRole
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "DASRole", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "DASRole");
            }
        }

        /// <summary>
        /// Kept in its original case, like DasRole.
        /// </summary>
        public string WriteTriggeredBy
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementText(this.XValueDOMRootNode, "WriteTriggeredBy", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeText(this.XValueDOMRootNode, "WriteTriggeredBy");
            }
        }

        /// <summary>
        /// Reads back false when the element is missing, the same default as IsAborted.
        /// </summary>
        public bool NoRefChecks
        {
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromBoolean(this.XValueDOMRootNode, "NoRefChecks", value);
            }
            get
            {
                return UtilityXMLDOMFunctions.GetNodeTextForBooleanWithDefault(this.XValueDOMRootNode, "NoRefChecks", false);
            }
        }

        /// <summary>
        /// -99 is used in both directions: writing -99 stores Null, and reading a missing, empty or
        /// non-numeric element returns -99. A value written as -99 therefore reads back as -99. The
        /// other five CustomAllowableRefPctOfSpan properties follow this same pattern, each under
        /// its own element name.
        /// </summary>
        public decimal CustomAllowableRefPctOfSpanLowMin
        {
            set
            {
                object varValue = value;

                // The IsNumeric test always passes for a decimal, so the comparison alone decides;
                // 12.5 is stored as a number and -99 as Null.
                if (VB6Helpers.IsNumeric(value) && VB6Helpers.CDbl(value) == -99)
                {
                    varValue = VB6Helpers.Null;
                }

                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanLowMin", varValue);
            }
            get
            {
                object varVal;

                varVal = UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanLowMin");

                if (!VB6Helpers.IsNumeric(varVal))
                {
                    return (-99);
                }

                if (VB6Helpers.IsEmpty(varVal))
                {
                    return (-99);
                }

                // Only values that passed both checks reach the decimal conversion.
                return VB6Helpers.CDec(varVal);
            }
        }

        public decimal CustomAllowableRefPctOfSpanLowMax
        {
            set
            {
                object varValue = value;

                if (VB6Helpers.IsNumeric(value) && VB6Helpers.CDbl(value) == -99)
                {
                    varValue = VB6Helpers.Null;
                }

                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanLowMax", varValue);
            }
            get
            {
                object varVal;

                varVal = UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanLowMax");

                if (!VB6Helpers.IsNumeric(varVal))
                {
                    return (-99);
                }

                if (VB6Helpers.IsEmpty(varVal))
                {
                    return (-99);
                }

                return VB6Helpers.CDec(varVal);
            }
        }

        public decimal CustomAllowableRefPctOfSpanMidMin
        {
            set
            {
                object varValue = value;

                if (VB6Helpers.IsNumeric(value) && VB6Helpers.CDbl(value) == -99)
                {
                    varValue = VB6Helpers.Null;
                }

                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanMidMin", varValue);
            }
            get
            {
                object varVal;

                varVal = UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanMidMin");

                if (!VB6Helpers.IsNumeric(varVal))
                {
                    return (-99);
                }

                if (VB6Helpers.IsEmpty(varVal))
                {
                    return (-99);
                }

                return VB6Helpers.CDec(varVal);
            }
        }

        public decimal CustomAllowableRefPctOfSpanMidMax
        {
            set
            {
                object varValue = value;

                if (VB6Helpers.IsNumeric(value) && VB6Helpers.CDbl(value) == -99)
                {
                    varValue = VB6Helpers.Null;
                }

                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanMidMax", varValue);
            }
            get
            {
                object varVal;

                varVal = UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanMidMax");

                if (!VB6Helpers.IsNumeric(varVal))
                {
                    return (-99);
                }

                if (VB6Helpers.IsEmpty(varVal))
                {
                    return (-99);
                }

                return VB6Helpers.CDec(varVal);
            }
        }

        public decimal CustomAllowableRefPctOfSpanHighMin
        {
            set
            {
                object varValue = value;

                if (VB6Helpers.IsNumeric(value) && VB6Helpers.CDbl(value) == -99)
                {
                    varValue = VB6Helpers.Null;
                }

                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanHighMin", varValue);
            }
            get
            {
                object varVal;

                varVal = UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanHighMin");

                if (!VB6Helpers.IsNumeric(varVal))
                {
                    return (-99);
                }

                if (VB6Helpers.IsEmpty(varVal))
                {
                    return (-99);
                }

                return VB6Helpers.CDec(varVal);
            }
        }

        public decimal CustomAllowableRefPctOfSpanHighMax
        {
            set
            {
                object varValue = value;

                if (VB6Helpers.IsNumeric(value) && VB6Helpers.CDbl(value) == -99)
                {
                    varValue = VB6Helpers.Null;
                }

                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanHighMax", varValue);
            }
            get
            {
                object varVal;

                varVal = UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(this.XValueDOMRootNode, "CustomAllowableRefPctOfSpanHighMax");

                if (!VB6Helpers.IsNumeric(varVal))
                {
                    return (-99);
                }

                if (VB6Helpers.IsEmpty(varVal))
                {
                    return (-99);
                }

                return VB6Helpers.CDec(varVal);
            }
        }

        #endregion
        #region QAGenericRecord m_QARecord Properties

        public string RecordGUID
        {
            get
            {
                return mRecordGUID;
            }
            set
            {
                mRecordGUID = value;
            }
        }

        /// <summary>
        /// Trims and upper-cases on every assignment, so " ab1 " is stored as "AB1". Delete then
        /// uses this normalized value.
        /// </summary>
        public string SiteID
        {
            get
            {
                return mSiteID;
            }
            set
            {
                mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value));
            }
        }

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

        public int SourceTagID
        {
            get
            {
                return mSourceTagID;
            }
            set
            {
                mSourceTagID = value;
            }
        }

        public string Parameter
        {
            get
            {
                return mParameter;
            }
            set
            {
                mParameter = value;
            }
        }

        public string SpanScale
        {
            get
            {
                return mSpanScale;
            }
            set
            {
                mSpanScale = value;
            }
        }

        public string TestType
        {
            get
            {
                return mTestType;
            }
            set
            {
                mTestType = value;
            }
        }

        public DateTime QAStartDate
        {
            get
            {
                return mQAStartDate;
            }
            set
            {
                mQAStartDate = value;
            }
        }

        public DateTime QAEndDate
        {
            get
            {
                return mQAEndDate;
            }
            set
            {
                mQAEndDate = value;
            }
        }

        public string Result
        {
            get
            {
                return mResult;
            }
            set
            {
                mResult = value;
            }
        }

        /// <summary>
        /// Returns the empty string only while no document exists. Otherwise it returns the root's
        /// outer XML, passed through the helper that strips the wrapping root element, so the
        /// result is a fragment that the setter can parse again.
        /// </summary>
        public string XValue
        {
            get
            {
                if (this.mXValueDoc == null)
                {
                    return "";
                }

                return UtilityXMLDOMFunctions.StripBogusRootElementFromXml(this.XValueDOMRootNode.OuterXml);
            }
            set
            {
                // Null, empty and whitespace-only text all clear the document, so the next read of
                // XValue returns the empty string.
                if (VB6Helpers.Len(value == null ? null : value.Trim()) == 0)
                {
                    this.mXValueDoc = null;
                }
                else
                {
                    // Parsing replaces the whole document, so any element values set earlier
                    // through the properties are dropped.
                    this.mXValueDoc = UtilityXMLDOMFunctions.ParseXmlFragment(null, value);
                }
            }
        }

        /// <summary>
        /// Hands the whole record, including its current XValue document, to the database object
        /// and returns that call's result unchanged.
        /// </summary>
        public bool Save(CedarDBData objDB, QATableEnum lngTable)
        {
            return objDB.SaveQARecord2(this, lngTable);
        }

        public bool Delete(CedarDBData objDB, QATableEnum lngTable)
        {
            // The row is identified only by the normalized SiteID, the RecordGUID and the table
            // selector; other fields are not used.
            return objDB.DeleteQARecord(SiteID, RecordGUID, lngTable);
        }

        #endregion
    }
}
