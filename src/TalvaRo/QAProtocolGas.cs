/*
 * Wraps one XML element describing a protocol gas and exposes its child elements as typed
 * properties. The object holds only the node reference, so every getter reads and every setter
 * writes straight through to the XML via UtilityXMLDOMFunctions, and nothing is cached. Setup must
 * be called before any property is used, because mRootNode stays null until then. GasLevel is an
 * enum view over the text stored by GasLevelText. CopyFrom moves all six values from another
 * IQAProtocolGas into this node.
 */
using ZaltaDex;
using System;
using System.Xml;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.QAProtocolGas")]
    public class QAProtocolGas : IQAProtocolGas
    {
        /// <summary>
        /// These tag names pick the child elements under the root node that the properties read and
        /// write, so changing one changes which element existing XML is read from.
        /// </summary>
        private const string cstrTagGasLevel = "GasLevel";
        private const string cstrTagGasTypeCode = "GasTypeCode";
        private const string cstrTagCylinderVendorID = "CylinderVendorID";
        private const string cstrTagCylinderID = "CylinderID";
        private const string cstrTagCylinderExpDate = "CylinderExpDate";
        private const string cstrTagCylinderGasValue = "CylinderGasValue";

        /// <summary>
        /// Assigned only by Setup; every property dereferences it through rootNode.
        /// </summary>
        private XmlNode mRootNode;

        /// <summary>
        /// The collection class in this namespace creates instances with this constructor and calls
        /// Setup immediately afterwards.
        /// </summary>
        protected internal QAProtocolGas()
        {
        }

        internal void Setup(XmlNode objRootNode)
        {
            mRootNode = objRootNode;
        }

        public XmlNode rootNode
        {
            get
            {
                return mRootNode;
            }
        }

        /// <summary>
        /// Each value goes through this object's setters, so it is written into this node with this
        /// class's conversions; GasLevel is copied as raw text, so unrecognised level text survives
        /// the copy instead of being turned into an empty string.
        /// </summary>
        public void CopyFrom(IQAProtocolGas objProtocolGas)
        {
            this.CylinderExpDate = objProtocolGas.CylinderExpDate;
            this.CylinderGasValue = objProtocolGas.CylinderGasValue;
            this.CylinderID = objProtocolGas.CylinderID;
            this.CylinderVendorID = objProtocolGas.CylinderVendorID;
            this.GasLevelText = objProtocolGas.GasLevelText;
            this.GasTypeCode = objProtocolGas.GasTypeCode;
        }

        /// <summary>
        /// The getter maps text to the enum, and the setter maps the enum back to text, both
        /// through GasLevelText.
        /// </summary>
        public LinearityGasLevel GasLevel
        {
            get
            {
                LinearityGasLevel LinearityGasLevelRet = default;
                // Uppercasing makes the match case-insensitive, e.g. "mid" becomes "MID" and maps
                // to LinearityGasLevel_Mid; a value equal to the enum member converted by
                // VB6Helpers.CStr is also accepted.
                string strGasLevel = VB6Helpers.UCase(this.GasLevelText);
                if (strGasLevel == "ZERO" || strGasLevel == VB6Helpers.CStr(LinearityGasLevel.LinearityGasLevel_Zero))
                {
                    LinearityGasLevelRet = LinearityGasLevel.LinearityGasLevel_Zero;
                }
                else if (strGasLevel == "LOW" || strGasLevel == VB6Helpers.CStr(LinearityGasLevel.LinearityGasLevel_Low))
                {
                    LinearityGasLevelRet = LinearityGasLevel.LinearityGasLevel_Low;
                }
                else if (strGasLevel == "MID" || strGasLevel == VB6Helpers.CStr(LinearityGasLevel.LinearityGasLevel_Mid))
                {
                    LinearityGasLevelRet = LinearityGasLevel.LinearityGasLevel_Mid;
                }
                else if (strGasLevel == "HIGH" || strGasLevel == VB6Helpers.CStr(LinearityGasLevel.LinearityGasLevel_High))
                {
                    LinearityGasLevelRet = LinearityGasLevel.LinearityGasLevel_High;
                }
                else
                {
                    // Any other text, including an empty or missing element, reads back as
                    // LinearityGasLevel_Blank.
                    LinearityGasLevelRet = LinearityGasLevel.LinearityGasLevel_Blank;
                }
                return LinearityGasLevelRet;

            }
            set
            {
                switch (value)
                {
                    case LinearityGasLevel.LinearityGasLevel_Zero:
                        {
                            this.GasLevelText = "ZERO";
                            break;
                        }

                    case LinearityGasLevel.LinearityGasLevel_Low:
                        {
                            this.GasLevelText = "LOW";
                            break;
                        }

                    case LinearityGasLevel.LinearityGasLevel_Mid:
                        {
                            this.GasLevelText = "MID";
                            break;
                        }

                    case LinearityGasLevel.LinearityGasLevel_High:
                        {
                            this.GasLevelText = "HIGH";
                            break;
                        }

                    // Blank and any unlisted enum value are stored as empty text, which the getter
                    // then reads back as Blank.
                    default:
                        {
                            this.GasLevelText = "";
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Unlike the other string properties, the level text is neither uppercased on write nor on
        /// read; the GasLevel getter does its own uppercasing.
        /// </summary>
        public string GasLevelText
        {
            get
            {
                return UtilityXMLDOMFunctions.GetNodeText(rootNode, cstrTagGasLevel);
            }
            set
            {
                UtilityXMLDOMFunctions.SetElementText(rootNode, cstrTagGasLevel, value);
            }
        }

        /// <summary>
        /// Uppercased both on write and on read, so lower-case text already in the XML is still
        /// reported in upper case.
        /// </summary>
        public string GasTypeCode
        {
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(rootNode, cstrTagGasTypeCode));
            }
            set
            {
                UtilityXMLDOMFunctions.SetElementText(rootNode, cstrTagGasTypeCode, VB6Helpers.UCase(value));
            }
        }

        public string CylinderVendorID
        {
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(rootNode, cstrTagCylinderVendorID));
            }
            set
            {
                UtilityXMLDOMFunctions.SetElementText(rootNode, cstrTagCylinderVendorID, VB6Helpers.UCase(value));
            }
        }

        public string CylinderID
        {
            get
            {
                return VB6Helpers.UCase(UtilityXMLDOMFunctions.GetNodeText(rootNode, cstrTagCylinderID));
            }
            set
            {
                UtilityXMLDOMFunctions.SetElementText(rootNode, cstrTagCylinderID, VB6Helpers.UCase(value));
            }
        }

        /// <summary>
        /// Written in yyyy-MM-dd form and read back through GetNodeValueForDate followed by
        /// VB6Helpers.CDate.
        /// </summary>
        public System.DateTime CylinderExpDate
        {
            get
            {
                return VB6Helpers.CDate(UtilityXMLDOMFunctions.GetNodeValueForDate(rootNode, cstrTagCylinderExpDate));
            }
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromDate(rootNode, cstrTagCylinderExpDate, value, "yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Typed as object and passed unchanged to and from the _NR helpers, so callers receive
        /// whatever value those helpers produce for the element.
        /// </summary>
        public object CylinderGasValue
        {
            get
            {
                return UtilityXMLDOMFunctions.GetNodeValueForNumberOrEmpty_NR(rootNode, cstrTagCylinderGasValue);
            }
            set
            {
                UtilityXMLDOMFunctions.SetElementTextFromNumber_NR(rootNode, cstrTagCylinderGasValue, value);
            }
        }
    }
}
