/*
 * Holds the names and codes used for QA data: stored procedure names, QA field names and lengths,
 * element names inside the XValue XML, test type codes and comma-joined lists of them, analyzer
 * scale and gas level codes, and regulation codes. IsQARegsRecognized is the only method, and it
 * checks a regulation code against part of that regulation set.
 */
using System;
using TalvaRo;
using ZaltaDex;

namespace ZaltaDex
{
	internal static class DBDataQAConstants
	{

		/// <summary>
		/// The constant named GetQADaily holds the procedure name ending in 2. The other daily
		/// reads select by tag lists, by one Guid, by count, or the latest or earliest record.
		/// </summary>
		public const string cstrDBStoredProc_GetQADaily = "csp_GetQADaily2";
		public const string cstrDBStoredProc_GetQADailyByTagLists = "csp_GetQADaily_TagLists";
		public const string cstrDBStoredProc_GetQADaily1Guid = "csp_GetQADaily1Guid";
		public const string cstrDBStoredProc_GetQADailyCount = "csp_GetQADailyCount";
		public const string cstrDBStoredProc_GetQADailyLatest = "csp_GetQADailyLatest";
		public const string cstrDBStoredProc_GetQADailyEarliest = "csp_GetQADailyEarliest";

		/// <summary>
		/// Procedure names for combined daily reads, either top rows or by tag lists.
		/// </summary>
		public const string cstrDBStoredProc_GetQADailyCombinedTop = "csp_GetQADailyCombinedTop";
		public const string cstrDBStoredProc_GetQADailyCombinedByTagList = "csp_GetQADailyCombined_TagLists";

		/// <summary>
		/// Test reads mirror the daily set, plus one variant whose name says it returns XML.
		/// </summary>
		public const string cstrDBStoredProc_GetQATests = "csp_GetQATests";
		public const string cstrDBStoredProc_GetQATestsAsXml = "csp_GetQATestsAsXml";
		public const string cstrDBStoredProc_GetQATestsByTagLists = "csp_GetQATests_TagLists";
		public const string cstrDBStoredProc_GetQATests1Guid = "csp_GetQATests1Guid";
		public const string cstrDBStoredProc_GetQATestsLatest = "csp_GetQATestsLatest";
		public const string cstrDBStoredProc_GetQATestsEarliest = "csp_GetQATestsEarliest";

		/// <summary>
		/// Write and delete procedures, one pair for daily records and one pair for tests.
		/// </summary>
		public const string cstrDBStoredProc_UpdateQADaily = "csp_UpdateQADaily";
		public const string cstrDBStoredProc_UpdateQATest = "csp_UpdateQATest";
		public const string cstrDBStoredProc_DeleteQADaily = "csp_DeleteQADaily";
		public const string cstrDBStoredProc_DeleteQATest = "csp_DeleteQATest";

		/// <summary>
		/// Root and per-record element names for QA records carried as XML.
		/// </summary>
		public const string cstrDBFieldName_QADataXmlRoot = "QARecords";
		public const string cstrDBFieldName_QADataXmlRecordNode = "QARecord";

		/// <summary>
		/// Length limits for the four text fields Parameter, SpanScale, TestType and Result, whose
		/// names are listed below.
		/// </summary>
		public const int clngDBFieldLength_QA_Parameter = 20;
		public const int clngDBFieldLength_QA_SpanScale = 10;
		public const int clngDBFieldLength_QA_TestType = 30;
		public const int clngDBFieldLength_QA_Result = 30;

		/// <summary>
		/// Field names of a QA record. XValue is the field whose XML uses the element names that
		/// follow.
		/// </summary>
		public const string cstrDBFieldName_QA_SiteID = "SiteID";
		public const string cstrDBFieldName_QA_RecordID = "RecordID";
		public const string cstrDBFieldName_QA_QAStartDate = "QAStartDate";
		public const string cstrDBFieldName_QA_QAEndDate = "QAEndDate";
		public const string cstrDBFieldName_QA_TagID = "TagID";
		public const string cstrDBFieldName_QA_SourceTagID = "SourceTagID";
		public const string cstrDBFieldName_QA_Parameter = "Parameter";
		public const string cstrDBFieldName_QA_SpanScale = "SpanScale";
		public const string cstrDBFieldName_QA_TestType = "TestType";
		public const string cstrDBFieldName_QA_Result = "Result";
		public const string cstrDBFieldName_QA_XValue = "XValue";

		// SiteML QA ('Cal') Tags
		public const string cstrDBXValueNodeName_QA_Cal_Element_BasisTStamp = "BasisTStamp";
		/// <summary>
		/// Several Cal element names, such as BasisTStamp, DASRole and GasLevel, are the same
		/// strings as Linearity names, so either constant finds the same element.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Cal_Element_DASWriteTStamp = "DASWriteTStamp";
		public const string cstrDBXValueNodeName_QA_Cal_Element_DASRole = "DASRole";
		public const string cstrDBXValueNodeName_QA_Cal_Element_WriteTriggeredBy = "WriteTriggeredBy";
		public const string cstrDBXValueNodeName_QA_Cal_Element_InjEndTime = "InjEndTime";
		public const string cstrDBXValueNodeName_QA_Cal_Element_GasLevel = "GasLevel";
		public const string cstrDBXValueNodeName_QA_Cal_Element_Manual = "Manual";
		public const string cstrDBXValueNodeName_QA_Cal_Element_RefValue = "RefValue";
		public const string cstrDBXValueNodeName_QA_Cal_Element_MeasValue = "MeasValue";
		/// <summary>
		/// Three PS9 injection elements, one per injection, with FailPS9TripleInj flagging a failed
		/// triple-injection check by its name.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Cal_Element_PS9Inj1 = "PS9Inj1";
		public const string cstrDBXValueNodeName_QA_Cal_Element_PS9Inj2 = "PS9Inj2";
		public const string cstrDBXValueNodeName_QA_Cal_Element_PS9Inj3 = "PS9Inj3";
		public const string cstrDBXValueNodeName_QA_Cal_Element_FailPS9TripleInj = "FailPS9TripleInj";
		/// <summary>
		/// The OnlineStatus constant holds the element name Online.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Cal_Element_OnlineStatus = "Online";
		public const string cstrDBXValueNodeName_QA_Cal_Element_AllowableDrift = "AllowableDrift";
		/// <summary>
		/// Each failure reason has its own element whose name begins with Fail.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Cal_Element_FailOOC = "FailOOC";
		public const string cstrDBXValueNodeName_QA_Cal_Element_FailOOC5Day = "FailOOC5Day";
		public const string cstrDBXValueNodeName_QA_Cal_Element_FailExpiredCylinder = "FailExpiredCylinder";
		public const string cstrDBXValueNodeName_QA_Cal_Element_FailAbove = "FailAbove";
		public const string cstrDBXValueNodeName_QA_Cal_Element_FailBelow = "FailBelow";

		/// <summary>
		/// Instrument span, identifier, regulation and cylinder element names for Cal records.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Cal_Element_InstSpan = "InstSpan";
		public const string cstrDBXValueNodeName_QA_Cal_Element_CID = "CID";
		public const string cstrDBXValueNodeName_QA_Cal_Element_MID = "MID";
		public const string cstrDBXValueNodeName_QA_Cal_Element_PadepLMESE = "PadepLMESE";
		public const string cstrDBXValueNodeName_QA_Cal_Element_Regs = "Regs";
		public const string cstrDBXValueNodeName_QA_Cal_Element_CylinderGasTypeCode = "CylinderGasTypeCode";
		public const string cstrDBXValueNodeName_QA_Cal_Element_CylinderVendorID = "CylinderVendorID";
		public const string cstrDBXValueNodeName_QA_Cal_Element_CylinderID = "CylinderID";
		public const string cstrDBXValueNodeName_QA_Cal_Element_CylinderExpDate = "CylinderExpDate";

		// SiteML QA ('Linearity') Tags
		public const string cstrDBXValueNodeName_QA_Linearity_Element_RedundantDasSyncKey = "RedundantDasSyncKey";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_IsAborted = "IsAborted";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_IsGracePeriod = "IsGracePeriod";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Reasons = "Reasons";

		public const string cstrDBXValueNodeName_QA_Linearity_Element_AnalyzerManufacturer = "AnalyzerManufacturer";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_AnalyzerModel = "AnalyzerModel";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_AnalyzerSerialNumber = "AnalyzerSerialNumber";

		/// <summary>
		/// InstSpan, Regs and CID are the same strings as the Cal constants of the same names.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_InstSpan = "InstSpan";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Regs = "Regs";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CID = "CID";

		public const string cstrDBXValueNodeName_QA_Linearity_Element_BasisTStamp = "BasisTStamp";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_DASWriteTStamp = "DASWriteTStamp";
		/// <summary>
		/// The constant name spells DasRole, but the element name is DASRole, the same string as
		/// the Cal constant.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_DasRole = "DASRole";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_WriteTriggeredBy = "WriteTriggeredBy";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_NoRefChecks = "NoRefChecks";
		/// <summary>
		/// The constant named PresurveyConc holds the element name PresurveyValue.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_PresurveyConc = "PresurveyValue";
		/// <summary>
		/// Six custom limits: a minimum and a maximum for each of the low, mid and high levels, as
		/// a percent of span by their names.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CustomAllowableRefPctOfSpanLowMin = "CustomAllowableRefPctOfSpanLowMin";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CustomAllowableRefPctOfSpanLowMax = "CustomAllowableRefPctOfSpanLowMax";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CustomAllowableRefPctOfSpanMidMin = "CustomAllowableRefPctOfSpanMidMin";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CustomAllowableRefPctOfSpanMidMax = "CustomAllowableRefPctOfSpanMidMax";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CustomAllowableRefPctOfSpanHighMin = "CustomAllowableRefPctOfSpanHighMin";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_CustomAllowableRefPctOfSpanHighMax = "CustomAllowableRefPctOfSpanHighMax";

		/// <summary>
		/// Injection is the parent element for the Inj_ names below. Those give the run number,
		/// start and end times, basis time stamp, gas level, reference value and measured value of
		/// each injection.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_InjectionRoot = "Injection";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_RunNumber = "RunNumber";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_StartTime = "StartTime";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_EndTime = "EndTime";
		/// <summary>
		/// Inj_BasisTStamp, Inj_GasLevel, Inj_RefValue and Inj_MeasValue use the same strings as
		/// top-level names, so the parent element decides which one is meant.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_BasisTStamp = "BasisTStamp";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_GasLevel = "GasLevel";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_RefValue = "RefValue";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_Inj_MeasValue = "MeasValue";

		/// <summary>
		/// ProtocolGas is the parent element for the ProtGas_ names: a gas level with its type
		/// code, cylinder vendor, cylinder ID, expiry date and gas value.
		/// </summary>
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtocolGasRoot = "ProtocolGas";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtGas_GasLevel = "GasLevel";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtGas_GasTypeCode = "GasTypeCode";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtGas_CylinderVendorID = "CylinderVendorID";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtGas_CylinderID = "CylinderID";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtGas_CylinderExpDate = "CylinderExpDate";
		public const string cstrDBXValueNodeName_QA_Linearity_Element_ProtGas_CylinderGasValue = "CylinderGasValue";

		/// <summary>
		/// QA test type codes all begin with C5 and are joined into the comma lists below.
		/// </summary>
		public const string cstrQATestType_CGA = "C5CGA";
		public const string cstrQATestType_CGA3x3 = "C5CGA3X3";
		public const string cstrQATestType_Linearity = "C5LINEARITY";
		public const string cstrQATestType_Linearity3x5 = "C5LINEARITY3X5";
		public const string cstrQATestType_CGT = "C5CGT";
		public const string cstrQATestType_SCAQMD218Linearity = "C5SCAQMD218LINEARITY";
		public const string cstrQATestType_SCAQMD218CGA = "C5SCAQMD218CGA";
		public const string cstrQATestType_SDAPCD192CGA = "C5SDAPCD192CGA";
		public const string cstrQATestType_PadepLinearity = "C5PADEPLINEARITY";
		public const string cstrQATestType_PadepOpacity = "C5PADEPOPACITY";
		public const string cstrQATestType_Part60PS1Opacity = "C5PS1OPACITY";
		public const string cstrQATestType_Part60Proc3Opacity = "C5PROCEDURE3OPACITY";
		public const string cstrQATestType_AlbertaCGA = "C5ALBERTACGA";
		public const string cstrQATestType_Part60PS9 = "C5PS9PAT";
		public const string cstrQATestType_Part86ConverterEfficiency = "C5CFR86CONVERTEREFFICIENCY";
		public const string cstrQATestType_Part60Proc6CGAHClExtractive = "C5PROCEDURE6CGAHCLEXTRACTIVE";

		/// <summary>
		/// All sixteen QA test type codes joined with commas into one compile-time constant.
		/// Part60PS9 and Part86 follow Proc6 here rather than declaration order.
		/// </summary>
		public const string cstrQATestTypeList_AllQA = cstrQATestType_CGA + "," + cstrQATestType_CGA3x3 + "," + cstrQATestType_Linearity + "," + cstrQATestType_Linearity3x5 + "," + cstrQATestType_CGT + "," + cstrQATestType_SCAQMD218Linearity + "," + cstrQATestType_SCAQMD218CGA + "," + cstrQATestType_SDAPCD192CGA + "," + cstrQATestType_PadepLinearity + "," + cstrQATestType_PadepOpacity + "," + cstrQATestType_Part60PS1Opacity + "," + cstrQATestType_Part60Proc3Opacity + "," + cstrQATestType_AlbertaCGA + ",," + cstrQATestType_Part60Proc6CGAHClExtractive + "," + cstrQATestType_Part60PS9 + "," + cstrQATestType_Part86ConverterEfficiency;
		/// <summary>
		/// Built from the same codes in the same order as the AllQA list, so the two strings are
		/// equal, opacity codes included.
		/// </summary>
		public const string cstrQATestTypeList_AllCGALinearity = cstrQATestType_CGA + "," + cstrQATestType_CGA3x3 + "," + cstrQATestType_Linearity + "," + cstrQATestType_Linearity3x5 + "," + cstrQATestType_CGT + "," + cstrQATestType_SCAQMD218Linearity + "," + cstrQATestType_SCAQMD218CGA + "," + cstrQATestType_SDAPCD192CGA + "," + cstrQATestType_PadepLinearity + "," + cstrQATestType_PadepOpacity + "," + cstrQATestType_Part60PS1Opacity + "," + cstrQATestType_Part60Proc3Opacity + "," + cstrQATestType_AlbertaCGA + ",," + cstrQATestType_Part60Proc6CGAHClExtractive + "," + cstrQATestType_Part60PS9 + "," + cstrQATestType_Part86ConverterEfficiency;

		public const string cstrQADailyTestType_CalCheck = "C5CAL";
		public const string cstrQADailyTestType_PMCalCheck = "C5PMCAL";
		public const string cstrQADailyTestType_InterferenceCheck = "C5INTFCHK";
		public const string cstrQADailyTestType_BeamIntensityCheck = "C5BEAMINTENSITYCHK";
		public const string cstrQADailyTestType_PS9SingleInjCalCheck = "C5PS9SINGLEINJCALCHK";
		public const string cstrQADailyTestType_PS9TripleInjCalCheck = "C5PS9TRIPLEINJCALCHK";
		public const string cstrQADailyTestType_SimpleCheck = "C5SIMPLECHK";
		public const string cstrQADailyTestType_RecordValue = "C7MRECORDVALUE"; // no need for C5 prefix, could include unknown <QA Types> from user's <Data> nodes

		/// <summary>
		/// Only the four calibration check codes: Cal, PM Cal and both PS9 injection checks.
		/// Interference, beam intensity, simple and record value checks are left out.
		/// </summary>
		public const string cstrQADailyTestTypeList_AllCals = cstrQADailyTestType_CalCheck + "," + cstrQADailyTestType_PMCalCheck + "," + cstrQADailyTestType_PS9SingleInjCalCheck + "," + cstrQADailyTestType_PS9TripleInjCalCheck;
		/// <summary>
		/// All eight daily type codes, including RecordValue, whose code has no C5 prefix.
		/// </summary>
		public const string cstrQADailyTestTypeList_AllDailyQA = cstrQADailyTestType_CalCheck + "," + cstrQADailyTestType_PMCalCheck + "," + cstrQADailyTestType_InterferenceCheck + "," + cstrQADailyTestType_BeamIntensityCheck + "," + cstrQADailyTestType_PS9SingleInjCalCheck + "," + cstrQADailyTestType_PS9TripleInjCalCheck + "," + cstrQADailyTestType_SimpleCheck + "," + cstrQADailyTestType_RecordValue;

		/// <summary>
		/// MID is the same string in the scale set, the Cal gas level set and the Linearity gas
		/// level set, so a bare value cannot tell which set it came from.
		/// </summary>
		public const string cstrAnalyzerScale_SingleScale = "SINGLE";
		public const string cstrAnalyzerScale_Low = "LOW";
		public const string cstrAnalyzerScale_Mid = "MID";
		public const string cstrAnalyzerScale_High = "HIGH";
		public const string cstrAnalyzerScale_None = "";

		/// <summary>
		/// Cal gas levels have no LOW, while the Linearity levels below add LOW and SPAN.
		/// </summary>
		public const string cstrCalGasLevel_Zero = "ZERO";
		public const string cstrCalGasLevel_Mid = "MID";
		public const string cstrCalGasLevel_High = "HIGH";
		public const string cstrCalGasLevel_None = "";

		public const string cstrLinearityGasLevel_Zero = "ZERO";
		public const string cstrLinearityGasLevel_Low = "LOW";
		public const string cstrLinearityGasLevel_Mid = "MID";
		public const string cstrLinearityGasLevel_High = "HIGH";
		public const string cstrLinearityGasLevel_Span = "SPAN";
		public const string cstrLinearityGasLevel_None = "";

        /// <summary>
        /// Regulation codes are written in upper case, which IsQARegsRecognized relies on because
        /// it upper-cases its input before comparing.
        /// </summary>
        public const string cstrQARegs_60 = "40CFR60";
        public const string cstrQARegs_60PS9 = "40CFR60PS9";
        public const string cstrQARegs_60PS18 = "40CFR60PS18";
        public const string cstrQARegs_75 = "40CFR75";
        public const string cstrQARegs_266 = "40CFR266";
        public const string cstrQARegs_PADEP = "PADEP";
		public const string cstrQARegs_SCAQMD218 = "SCAQMD218";
		public const string cstrQARegs_SDAPCD192 = "SDAPCD192";
		public const string cstrQARegs_EPS1PG7 = "EPS 1/PG/7";
		public const string cstrQARegs_Alberta = "ALBERTA";
		public const string cstrQARegs_86_123_78 = "40CFR86.123-78";

		public const string cstrQARegs_Local = "LOCAL";
        public const string cstrQARegs_None = "";
        /// <summary>
        /// Upper-cases the input and returns true for ten of the codes, while LOCAL, 40CFR86.123-78
        /// and the None code fall through to false. Example: "40cfr75" becomes "40CFR75" and
        /// matches. A null input throws on ToUpper.
        /// </summary>
        public static bool IsQARegsRecognized(string strRegs)
		{
			switch (strRegs.ToUpper()) {
				case cstrQARegs_60:
					return true;
				case cstrQARegs_75:
					return true;
				case cstrQARegs_266:
					return true;
				case cstrQARegs_60PS18:
					return true;
				case cstrQARegs_60PS9:
					return true;
				case cstrQARegs_PADEP:
					return true;
				case cstrQARegs_SCAQMD218:
					return true;
				case cstrQARegs_SDAPCD192:
					return true;
				case cstrQARegs_EPS1PG7:
					return true;
				case cstrQARegs_Alberta:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Pass and fail result codes for Cal checks.
		/// </summary>
		public const string cstrCalResult_Ok = "OK";
		public const string cstrCalResult_Fail = "FAIL";
	}
}
