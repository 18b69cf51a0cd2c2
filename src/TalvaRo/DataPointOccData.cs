// The occurrence data of a data point (its OccData XML fragment): at most one downtime and one
// excursion, each with the tag that caused it and whether it may be excluded, e.g.
// <Downtime><SourceTagID>3000045</SourceTagID><IsExcludable>true</IsExcludable></Downtime>
using System.Xml;
using ZaltaDex;

namespace TalvaRo
{
    public class DataPointOccData
    {
        private XmlDocument mdocOccData = UtilityXMLDOMFunctions.CreateDOMDocumentWithBogusRootElement();

        // The fragment under its bogus root element, which DataPointBasic.OccDataXml strips off.
        public string xml
        {
            get { return mdocOccData.DocumentElement.OuterXml; }
            set { mdocOccData = UtilityXMLDOMFunctions.ParseXmlFragment(null, value); }
        }

        public bool HasDowntime => mdocOccData.DocumentElement.SelectSingleNode("Downtime") != null;
        public int DowntimeSourceTagID => GetSourceTagID("Downtime");
        public bool DowntimeIsExcludable => UtilityXMLDOMFunctions.GetNodeTextForBoolean(mdocOccData, "Downtime/IsExcludable");

        public bool HasExcursion => mdocOccData.DocumentElement.SelectSingleNode("Excursion") != null;
        public int ExcursionSourceTagID => GetSourceTagID("Excursion");
        public bool ExcursionIsExcludable => UtilityXMLDOMFunctions.GetNodeTextForBoolean(mdocOccData, "Excursion/IsExcludable");

        // 0 when the occurrence names no tag.
        private int GetSourceTagID(string strOccurrence)
        {
            return UtilityFunctions.ConvertDynamicToNullableInt(UtilityXMLDOMFunctions.GetNodeText(mdocOccData, strOccurrence + "/SourceTagID")) ?? 0;
        }
    }
}
