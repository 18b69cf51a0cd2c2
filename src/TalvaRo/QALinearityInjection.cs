using CodeArchitects.VB6Library;
using System;
using System.Xml;
using Microsoft.VisualBasic;
using VB6 = CodeArchitects.VB6Library.VB6Helpers;

namespace TalvaRo
{	
	/// <summary>
	/// A single injection done within a linearity test.
	/// </summary>
	[VB6ObjectAttribute("TalvaRo.QALinearityInjection")]
	public  class QALinearityInjection
	{
		/// <summary>
		/// The XML element that holds every field of this injection. Each property reads and writes
		/// it directly, so nothing is cached and every change goes straight into the document.
		/// </summary>
		private XmlNode mRootNode;

		protected internal QALinearityInjection()
		{
		}

		/// <summary>
		/// Called by the collection once the object is built. Until it runs, every property works
		/// on a null node.
		/// </summary>
		internal void Setup(XmlNode objRootNode)
		{
			mRootNode = objRootNode;
		}

        /// <summary>
        /// The Root XmlNode.
        /// </summary>
		public XmlNode rootNode
		{get {return mRootNode;}}

        /// <summary>
        /// The series of dynamic data this injection is part of.
        /// </summary>
        public string RunNumber
        {
            get
            {
                // A numeric value is read back through the long conversion, so numeric run numbers
                // come back in normalised form. Other text is returned as stored, unless it is
                // empty or contains "?", which reads as empty.
                string strRunNumber = ZaltaDex.UtilityXMLDOMFunctions.GetNodeText(rootNode, "RunNumber");
                if (VB6.IsNumeric(strRunNumber))
                {
                    return ZaltaDex.UtilityXMLDOMFunctions.GetNodeTextForLong(rootNode, "RunNumber");
                }
                else if (VB6.Len(strRunNumber) >= 1 && VB6.Instr(strRunNumber, "?", CompareMethod.Binary) == 0)
                {
                    return strRunNumber;
                }
                else
                {
                    return VB6.CStr(VB6.Empty);
                }
            }
            set
            {
                // Mirrors the getter: non-numeric text that is empty or contains "?" is stored as
                // an empty element, so placeholders such as "?" never reach the XML.
                if (!VB6.IsNumeric(value))
                {
                    if (VB6.Len(value) < 1 || VB6.Instr(value, "?", CompareMethod.Binary) != 0)
                    {
                        value = "";
                    }
                }
                ZaltaDex.UtilityXMLDOMFunctions.SetElementText(rootNode, "RunNumber", value);
            }
        }

        /// <summary>
        /// The time when gas injection started. If Zero Date then infer from BasisTimestamp.
        /// </summary>
        public DateTime InjectionStartTStamp
        {
            get
            {
                // A missing or unparsable StartTime comes back as the zero date, which
                // GetInjectionStartTStampForBreeze treats as "infer from BasisTStamp".
                return VB6.CDate(ZaltaDex.UtilityXMLDOMFunctions.GetNodeValueForDate(rootNode, "StartTime"));
            }
            set
            {
                ZaltaDex.UtilityXMLDOMFunctions.SetElementTextFromDate(rootNode, "StartTime", value);
            }
        }

        /// <summary>
        /// The text representation of the time when gas injection started.
        /// </summary>
        public string InjectionStartTStampText
        {
            get
            {
                // Raw element text, so a caller can tell an empty element apart from a stored zero
                // date.
                return ZaltaDex.UtilityXMLDOMFunctions.GetNodeText(rootNode, "StartTime");
            }
        }
        /// <summary>
        /// The time when gas injection ended. If Zero Date then infer from BasisTimestamp.
        /// </summary>
        public DateTime InjectionEndTStamp
        {
            get
            {
                return VB6.CDate(ZaltaDex.UtilityXMLDOMFunctions.GetNodeValueForDate(rootNode, "EndTime"));
            }
            set
            {
                ZaltaDex.UtilityXMLDOMFunctions.SetElementTextFromDate(rootNode, "EndTime", value);
            }
        }

        /// <summary>
        /// The text representation of the time when gas injection ended.
        /// </summary>
        public string InjectionEndTStampText
        {
            get
            {
                return ZaltaDex.UtilityXMLDOMFunctions.GetNodeText(rootNode, "EndTime");
            }
        }

        /// <summary>
        /// The time we will use for all classifications (level etc.) when reporting on data (such as for Breeze).
        /// </summary>
        public DateTime BasisTStamp
        {
            get
            {
                return VB6.CDate(ZaltaDex.UtilityXMLDOMFunctions.GetNodeValueForDate(rootNode, "BasisTStamp"));
            }
            set
            {
                ZaltaDex.UtilityXMLDOMFunctions.SetElementTextFromDate(rootNode, "BasisTStamp", value);
            }
        }

        /// <summary>
        /// The text representation of the time we will use for all classifications (level etc.) when reporting on data (such as for Breeze).
        /// </summary>
        public string BasisTStampText
        {
            get
            {
                return ZaltaDex.UtilityXMLDOMFunctions.GetNodeText(rootNode, "BasisTStamp");
            }
        }

        /// <summary>
        /// The calibration gas level.
        /// </summary>
        public LinearityGasLevel GasLevel
        {
            get
            {
                // The stored text is compared case-insensitively. It can hold either the level
                // name or the enum's string form, so records written either way still map to a
                // level.
                string strGasLevel = VB6.UCase(GasLevelText);
                if (strGasLevel == "ZERO" || strGasLevel == VB6.CStr(LinearityGasLevel.LinearityGasLevel_Zero)) { return LinearityGasLevel.LinearityGasLevel_Zero; }
                else if (strGasLevel == "LOW" || strGasLevel == VB6.CStr(LinearityGasLevel.LinearityGasLevel_Low)) { return LinearityGasLevel.LinearityGasLevel_Low; }
                else if (strGasLevel == "MID" || strGasLevel == VB6.CStr(LinearityGasLevel.LinearityGasLevel_Mid)) { return LinearityGasLevel.LinearityGasLevel_Mid; }
                else if (strGasLevel == "HIGH" || strGasLevel == VB6.CStr(LinearityGasLevel.LinearityGasLevel_High)) { return LinearityGasLevel.LinearityGasLevel_High; }
                else if (strGasLevel == "SPAN" || strGasLevel == VB6.CStr(LinearityGasLevel.LinearityGasLevel_Span)) { return LinearityGasLevel.LinearityGasLevel_Span; }
                else { return LinearityGasLevel.LinearityGasLevel_Blank; }
            }
            set
            {
                // Always writes the upper-case name, never the numeric form. Blank and any unknown
                // value clear the element.
                switch (value)
                {
                case LinearityGasLevel.LinearityGasLevel_Zero:
                    this.GasLevelText = "ZERO";
                    break;
                case LinearityGasLevel.LinearityGasLevel_Low:
                    this.GasLevelText = "LOW";
                    break;
                case LinearityGasLevel.LinearityGasLevel_Mid:
                    this.GasLevelText = "MID";
                    break;
                case LinearityGasLevel.LinearityGasLevel_High:
                    this.GasLevelText = "HIGH";
                    break;
                case LinearityGasLevel.LinearityGasLevel_Span:
                    this.GasLevelText = "SPAN";
                    break;
                default:
                    this.GasLevelText = "";
                    break;
                }
            }
        }

        /// <summary>
        /// The text representation of the calibration gas level.
        /// </summary>
        public string GasLevelText
        {
            get
            {
                return ZaltaDex.UtilityXMLDOMFunctions.GetNodeText(rootNode, "GasLevel");
            }
            set
            {
                ZaltaDex.UtilityXMLDOMFunctions.SetElementText(rootNode, "GasLevel", value);
            }
        }

        /// <summary>
        /// The reference value of the injected gas. Nullable....n/a means N/A...
        /// </summary>
        public object RefValue
        {
            get
            {
                string refValue = ZaltaDex.UtilityXMLDOMFunctions.GetNodeText(rootNode, "RefValue");
                // "n/a" in any letter case is kept as literal text, so callers get a string here
                // and a number or Empty otherwise. Check the type before doing arithmetic.
                if (VB6.StrComp(refValue, "n/a", CompareMethod.Text) == 0)
                {
                    return refValue;
                }
                else
                {
                    return ZaltaDex.UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(rootNode, "RefValue");
                }
            }
            set
            {
                // The text "n/a" is written as is. Any other value goes through the numeric
                // writer.
                if (VB6.StrComp(VB6.CStr(value), "n/a", CompareMethod.Text) == 0)
                {
                    ZaltaDex.UtilityXMLDOMFunctions.SetElementText(rootNode, "RefValue", VB6.CStr(value));
                    return;
                }
                ZaltaDex.UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(rootNode, "RefValue", value);
            }
        }

        /// <summary>
        /// The measured value of the injected gas. Nullable.
        /// </summary>
        public object MeasValue
        {
            get
            {
                // Unlike RefValue, there is no "n/a" case: the result is a number or Empty.
                return ZaltaDex.UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR( rootNode, "MeasValue");
            }
            set
            {
                ZaltaDex.UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(rootNode, "MeasValue", value);
            }
        }

        /// <summary>
        /// The time we will use to INFER the BasisTStamp if we don't actually have it ... the date base. Ignores Error Timestamps, fwiw.
        /// </summary>
        /// <param name="testDate">The start time of the linearity test...  basis for inferring things from injection start time and inj end time if we're missing the actual data.</param>
        /// <returns>The inferred time - using probably test start date as a storage mechanism ... but we could have infered it from the basis, if it was actually there...</returns>
        public DateTime GetInjectionStartTStampForBreeze(DateTime testDate)
        {
            // A zero start time falls back to BasisTStamp. If both are zero, the result below is
            // midnight on the test date.
            DateTime injTStamp = InjectionStartTStamp;
            if (ZaltaDex.UtilityFunctions.IsZeroDate(injTStamp))
            {
                injTStamp = BasisTStamp;
            }

            // A value with no date part holds only a time of day, so that time is placed on the
            // test date. Seconds are dropped: a stored time 14:35:20 on test date D gives D at
            // 14:35:00.
            if (ZaltaDex.UtilityFunctions.IsZeroDate(injTStamp.Date))
            {
                return testDate.Date.AddHours(injTStamp.Hour).AddMinutes(injTStamp.Minute);
            }
            else
            {
                // A full date and time is returned unchanged and testDate is ignored.
                return injTStamp;
            }
        }

        /// <summary>
        /// Same inference as the start time, applied to EndTime. An end time stored without a date
        /// gets the test date, even if the injection ran past midnight.
        /// </summary>
        public DateTime GetInjectionEndTStampForBreeze(DateTime testDate)
        {
            DateTime injTStamp = InjectionEndTStamp;
            if (ZaltaDex.UtilityFunctions.IsZeroDate(injTStamp))
            {
                injTStamp = BasisTStamp;
            }

            if (ZaltaDex.UtilityFunctions.IsZeroDate(injTStamp.Date))
            {
                return testDate.Date.AddHours(injTStamp.Hour).AddMinutes(injTStamp.Minute);
            }
            else
            {
                return injTStamp;
            }
        }
    }
}
