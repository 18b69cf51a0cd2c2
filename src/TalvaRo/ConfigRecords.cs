// The Config database's record classes: the XValue-loaded Config* records, the lookup item, the
// IConfigRecord rows of the stored procedures and the merged IO channel entry.
using CodeArchitects.VB6Library;
using System;
using System.Xml;
using ZaltaDex;

namespace TalvaRo
{
    /// <summary>
    /// A config record held as its XValue: an XML fragment whose top-level elements are its fields,
    /// the record's ID node (DeviceID, ReportID, ItemName, ...) among them. GetXml gives the fragment
    /// back with the same ID node, so the SELECT on that node finds a saved record again.
    /// </summary>
    public abstract class ConfigXValueRecord
    {
        private XmlDocument mobjXValueDoc = UtilityXMLDOMFunctions.CreateDOMDocumentWithBogusRootElement();

        private string mstrRecordGUID;
        private string mstrSiteID;

        public string RecordGUID { get => mstrRecordGUID; set => mstrRecordGUID = value; }
        public string SiteID { get => mstrSiteID; set => mstrSiteID = value; }

        /// <summary>
        /// False, with a message from the parser and the record unchanged, when strXValue is not XML.
        /// </summary>
        public bool SetupInstanceUsingXValue(Main objMain, string strXValue)
        {
            XmlDocument objDoc = UtilityXMLDOMFunctions.ParseXmlFragment(objMain, strXValue);
            if (objDoc == null)
                return false;
            mobjXValueDoc = objDoc;
            return true;
        }

        public string GetXml()
        {
            return UtilityXMLDOMFunctions.StripBogusRootElementFromXml(mobjXValueDoc.DocumentElement.OuterXml);
        }

        protected XmlNodeList TopLevelNodes => mobjXValueDoc.DocumentElement.ChildNodes;

        // A top-level field's text, "" when the fragment has none; a number field without a number is 0.
        protected string GetText(string strNodeName) => UtilityXMLDOMFunctions.GetNodeText(mobjXValueDoc, "/" + strNodeName);
        protected int GetInt(string strNodeName) => UtilityFunctions.ConvertDynamicToNullableInt(GetText(strNodeName)) ?? 0;
        protected void SetText(string strNodeName, string strValue) => UtilityXMLDOMFunctions.SetElementText(mobjXValueDoc, "/" + strNodeName, strValue);
    }

    public class ConfigIos2Device : ConfigXValueRecord
    {
        public int DeviceID => GetInt("DeviceID");
        public string BuildXValue(Main objMain) => GetXml();
    }

    public class ConfigIos2Block : ConfigXValueRecord
    {
        public int BlockID => GetInt("BlockID");
        public int DeviceID => GetInt("DeviceID");
        // The channel the block stands for; 0 when it stands for none.
        public int ImplicitChannelID => GetInt("ImplicitChannelID");
    }

    public class ConfigIos2Channel : ConfigXValueRecord
    {
        public int ChannelID => GetInt("ChannelID");
        public int DeviceID => GetInt("DeviceID");
    }

    public class ConfigIos6Device : ConfigXValueRecord
    {
        public int DeviceID => GetInt("DeviceID");
    }

    public class ConfigIos6Channel : ConfigXValueRecord
    {
        public int ChannelID => GetInt("ChannelID");
    }

    public class ConfigParamDef : ConfigXValueRecord
    {
        private static readonly string[] marrKnownNodes = { "PID", "ParamType", "ParamName" };

        public int PID => GetInt("PID");
        public int ParamType => GetInt("ParamType");
        public string ParamName => GetText("ParamName");

        /// <summary>
        /// This also counts, in dictMissingXmlNodes, each top-level node this class does not know:
        /// node name to the number of times it was found.
        /// </summary>
        public bool SetupInstanceUsingXValue(Main objMain, string strXValue, VB6Dictionary dictMissingXmlNodes)
        {
            Int32 lngCount = 0;

            if (!SetupInstanceUsingXValue(objMain, strXValue))
                return false;
            foreach (XmlNode objNode in TopLevelNodes)
            {
                if (objNode is XmlElement && Array.IndexOf(marrKnownNodes, objNode.Name) < 0)
                {
                    lngCount = 0;
                    if (dictMissingXmlNodes.Exists(objNode.Name))
                    {
                        lngCount = VB6Helpers.CInt(dictMissingXmlNodes[objNode.Name]);
                        dictMissingXmlNodes.Remove(objNode.Name);
                    }
                    dictMissingXmlNodes.Add(objNode.Name, lngCount + 1);
                }
            }
            return true;
        }
    }

    public class ConfigUIView : ConfigXValueRecord
    {
        public int ViewID => GetInt("ViewID");
    }

    public class ConfigRptDef2 : ConfigXValueRecord
    {
        private string mstrRecordConfigClass;
        private DateTime mdtmRecordModDate;

        // The stored class without its language suffix, and the row's ModDate.
        public string RecordConfigClass { get => mstrRecordConfigClass; set => mstrRecordConfigClass = value; }
        public DateTime RecordModDate { get => mdtmRecordModDate; set => mdtmRecordModDate = value; }
        public int ReportID => GetInt("ReportID");
    }

    public class ConfigRptDef2Custom : ConfigXValueRecord
    {
        public int ReportID => GetInt("ReportID");
    }

    public class ConfigPcmc : ConfigXValueRecord
    {
        public int CodeNumber => GetInt("CodeNumber");
    }

    public class ConfigOpcDef : ConfigXValueRecord
    {
        public string Tagname => GetText("Tagname");
    }

    public class ConfigAlbertaER2Def : ConfigXValueRecord
    {
        public string ApprovalID => GetText("ApprovalID");
        public string StationID => GetText("StationID");
        public string ReportVMVCode => GetText("ReportVMVCode");
        public string ReportSamplingCodes => GetText("ReportSamplingCodes");
    }

    public class ConfigRECLAIM : ConfigXValueRecord
    {
        public string FacilityID => GetText("FacilityID");
        public string DeviceID => GetText("DeviceID");
        public string RecordType => GetText("RecordType");
        public int EmissionPID => GetInt("EmissionPID");
    }

    public class ConfigAnalyzerConstant : ConfigXValueRecord
    {
        public int RecordID => GetInt("RecordID");
    }

    public class ConfigAutoReport : ConfigXValueRecord
    {
        public string GetXml(Main objMain) => GetXml();
    }

    public class ConfigEADReport : ConfigXValueRecord
    {
        public string ProjectName => GetText("ProjectName");
        public string StationID => GetText("StationID");
        public string ParamNumber => GetText("ParamNumber");
        public string Resolution => GetText("Resolution");
    }

    public class ConfigPADEPDef : ConfigXValueRecord
    {
        public string RecordType => GetText("RecordType");
        public string SourceText => GetText("SourceText");
    }

    public class ConfigBreezeECMPSDef : ConfigXValueRecord {}
    public class ConfigAlbertaER2AmbientDef : ConfigXValueRecord {}
    public class ConfigNJEEMPR : ConfigXValueRecord {}
    public class ConfigUDAQER : ConfigXValueRecord {}

    /// <summary>
    /// A lookup item: ItemName, ItemValue and ItemDescription are the top-level nodes of its XValue.
    /// </summary>
    public class ConfigLookupItem : ConfigXValueRecord
    {
        private DateTime mdtmItemModDate;
        private bool mblnMustPropagateToOtherDas;

        public string ItemName { get => GetText("ItemName"); set => SetText("ItemName", value); }
        public string ItemValue { get => GetText("ItemValue"); set => SetText("ItemValue", value); }
        public string ItemDescription { get => GetText("ItemDescription"); set => SetText("ItemDescription", value); }
        public DateTime ItemModDate { get => mdtmItemModDate; set => mdtmItemModDate = value; }

        // Set by a cached change that other data acquisition systems must receive; a save clears it.
        public bool MustPropagateToOtherDas => mblnMustPropagateToOtherDas;
        public void SetMustPropagateToOtherDas() => mblnMustPropagateToOtherDas = true;
        public void ClearMustPropagateToOtherDas() => mblnMustPropagateToOtherDas = false;
    }

    /// <summary>
    /// A config record as the stored procedures give it, its XValue kept as text.
    /// </summary>
    public class ConfigRecord : IConfigRecord
    {
        private string mstrRecordGUID;
        private string mstrSiteID;
        private string mstrConfigClass;
        private string mstrXValue;

        public string RecordGUID { get => mstrRecordGUID; set => mstrRecordGUID = value; }
        public string SiteID { get => mstrSiteID; set => mstrSiteID = value; }
        public string ConfigClass { get => mstrConfigClass; set => mstrConfigClass = value; }
        public string XValue { get => mstrXValue; set => mstrXValue = value; }
    }

    public class ConfigReasonAndAction : ConfigRecord {}
    public class ConfigEventCustomText : ConfigRecord {}
    public class ConfigCachedXml : ConfigRecord {}

    /// <summary>
    /// One entry of the merged IO channel list, made from an IOS6 channel, an IOS2 block's implicit
    /// channel or an IOS2 channel.
    /// </summary>
    public class ConfigIosXChannelInfo
    {
        private int mlngChannelID;

        public int ChannelID => mlngChannelID;

        public void SetupFromIOS6Channel(ConfigIos6Channel objChannel) => mlngChannelID = objChannel.ChannelID;
        public void SetupFromIOS2Block(ConfigIos2Block objBlock) => mlngChannelID = objBlock.ImplicitChannelID;
        public void SetupFromIOS2Channel(ConfigIos2Channel objChannel) => mlngChannelID = objChannel.ChannelID;
    }
}
