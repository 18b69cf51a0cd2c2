// Reads and writes XValue XML fragments through System.Xml, under a wrapper ("bogus") root element.
using System;
using System.Globalization;
using System.Xml;
using C7mMsgs;


namespace ZaltaDex
{
    /// <summary>
    /// An XValue is a fragment: sibling elements with no root of their own. In memory it sits under
    /// a bogus root element, which StripBogusRootElementFromXml removes again on output.
    /// XPaths given to these helpers: "Name" is relative to the node passed (a document stands for
    /// its root element); "/Name" is absolute within the fragment, i.e. a top-level element of the
    /// fragment (a child of the bogus root), whatever node is passed; "//Name" is at any depth.
    /// </summary>
    static class UtilityXMLDOMFunctions
    {
        private const string cstrBogusRootElementName = "BogusRoot";
        private const string cstrDefaultDateFormat = "yyyy-MM-ddTHH:mm:ss";

        //***********************************************************************
        // Name: ParseXmlFragment
        //***********************************************************************
        public static XmlDocument ParseXmlFragment(IRaiseMsg irm = null, string XValue = "")
        {
            // Null or "" gives a document with only the bogus root. Whitespace is kept, so an
            // unchanged fragment comes back from StripBogusRootElementFromXml exactly as given.
            XmlDocument rv = new XmlDocument();
            rv.PreserveWhitespace = true;

            try
            {
                rv.LoadXml("<" + cstrBogusRootElementName + ">" + XValue + "</" + cstrBogusRootElementName + ">");
            }
            catch (Exception q)
            {
                if (irm != null) {irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "ZZ-0301: Cannot parse XML fragment; " + q.Message);}
                rv = null;
            }

            return rv;
        }
        //***********************************************************************
        // Name: CreateDOMDocumentWithBogusRootElement
        //***********************************************************************
        public static XmlDocument CreateDOMDocumentWithBogusRootElement()
        {
            return ParseXmlFragment(null, "");
        }
        //***********************************************************************
        // Name: StripBogusRootElementFromXml
        //***********************************************************************
        public static string StripBogusRootElementFromXml(string strXml)
        {
            // "<BogusRoot>...</BogusRoot>" gives "...", an empty bogus root gives "", and text
            // without the bogus root is returned unchanged.
            string strOpen = "<" + cstrBogusRootElementName + ">";
            string strClose = "</" + cstrBogusRootElementName + ">";

            if (strXml == null) {return "";}
            if (strXml == "<" + cstrBogusRootElementName + " />" || strXml == "<" + cstrBogusRootElementName + "/>") {return "";}
            if (strXml.StartsWith(strOpen, StringComparison.Ordinal) && strXml.EndsWith(strClose, StringComparison.Ordinal))
            {
                return strXml.Substring(strOpen.Length, strXml.Length - strOpen.Length - strClose.Length);
            }
            return strXml;
        }
        //***********************************************************************
        // Name: CreateElement
        //***********************************************************************
        public static XmlNode CreateElement(XmlNode parentNode, string strElementName, string strText)
        {
            // Appends a new element after the parent's existing children; "" leaves it empty.
            XmlNode objParent = ContextNode(parentNode);
            XmlElement rv = objParent.OwnerDocument.CreateElement(strElementName);

            if (!string.IsNullOrEmpty(strText)) {rv.InnerText = strText;}
            objParent.AppendChild(rv);
            return rv;
        }
        //***********************************************************************
        // Name: GetNodeText
        //***********************************************************************
        public static string GetNodeText(XmlNode node, string xpath)
        {
            // The text of the first node the path finds, or "" when there is none.
            XmlNode objFound = FindNode(node, xpath);

            return objFound == null ? "" : objFound.InnerText;
        }
        //***********************************************************************
        // Name: GetNodeTextForBoolean
        //***********************************************************************
        public static bool GetNodeTextForBoolean(XmlNode node, string xpath)
        {
            return GetNodeTextForBooleanWithDefault(node, xpath, false);
        }
        //***********************************************************************
        // Name: GetNodeTextForBooleanWithDefault
        //***********************************************************************
        public static bool GetNodeTextForBooleanWithDefault(XmlNode node, string xpath, bool blnDefault)
        {
            // "true"/"false" in any case, or a number (non-zero is true); a missing node or other
            // text gives the default.
            return ConvertToBoolean(GetNodeText(node, xpath), blnDefault);
        }
        //***********************************************************************
        // Name: GetNodeTextForLong
        //***********************************************************************
        public static string GetNodeTextForLong(XmlNode node, string xpath)
        {
            // Numeric text rounded to a whole number and written plainly (" 007 " gives "7",
            // "2.5" gives "2"); a missing node or non-numeric text gives "".
            decimal? d = UtilityFunctions.ConvertDynamicToNullableDecimal(GetNodeText(node, xpath));

            if (d == null) {return "";}
            return decimal.Round(d.Value, MidpointRounding.ToEven).ToString("0", CultureInfo.InvariantCulture);
        }
        //***********************************************************************
        // Name: GetNodeValueForDate
        //***********************************************************************
        public static DateTime GetNodeValueForDate(XmlNode node, string xpath)
        {
            // A missing node, empty or unreadable text gives the zero date (DateTime.MinValue).
            // Text with only a time of day gives that time on day zero (DateTime.MinValue, as
            // VB6Helpers.CDate and TimeSerial do), so the date part of the result counts as zero.
            DateTime rv;

            if (!DateTime.TryParse(GetNodeText(node, xpath), CultureInfo.InvariantCulture,
                                   DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out rv))
            {
                return DateTime.MinValue;
            }
            return rv;
        }
        //***********************************************************************
        // Name: GetNodeValueForNumberOrEmpty_NR
        //***********************************************************************
        public static object GetNodeValueForNumberOrEmpty_NR(XmlNode node, string xpath)
        {
            // A decimal, or the VB6 Empty value (null, as VB6Helpers.Empty) when the node is
            // missing or its text is not numeric.
            return UtilityFunctions.ConvertDynamicToNullableDecimal(GetNodeText(node, xpath));
        }
        //***********************************************************************
        // Name: SetElementText
        //***********************************************************************
        public static void SetElementText(XmlNode node, string xpath, string value)
        {
            // Replaces the text of the first node the path finds. When there is none, an element
            // named after the path's last step is appended: to the bogus root for a path starting
            // with "/", to the node passed otherwise. A null value writes "".
            XmlNode objFound = FindNode(node, xpath);

            if (objFound == null)
            {
                string strName = xpath.Substring(xpath.LastIndexOf('/') + 1);
                objFound = CreateElement(xpath.StartsWith('/') ? ContextNode(node).OwnerDocument.DocumentElement : node, strName, "");
            }
            objFound.InnerText = value ?? "";
        }
        //***********************************************************************
        // Name: SetElementTextFromBoolean
        //***********************************************************************
        public static void SetElementTextFromBoolean(XmlNode node, string xpath, object value)
        {
            // Writes "true" or "false"; values are read as GetNodeTextForBoolean reads text, and
            // Null or Empty writes "false".
            SetElementText(node, xpath, ConvertToBoolean(value, false) ? "true" : "false");
        }
        //***********************************************************************
        // Name: SetElementTextFromDate
        //***********************************************************************
        public static void SetElementTextFromDate(XmlNode node, string xpath, DateTime value, string strFormat = cstrDefaultDateFormat)
        {
            // Culture-independent text; by default "yyyy-MM-ddTHH:mm:ss". A zero date is written
            // as a date too, so it stays distinguishable from an empty element.
            SetElementText(node, xpath, value.ToString(strFormat, CultureInfo.InvariantCulture));
        }
        //***********************************************************************
        // Name: SetElementTextFromNumber_NR
        //***********************************************************************
        public static void SetElementTextFromNumber_NR(XmlNode node, string xpath, object value)
        {
            // A number or numeric text is written in invariant form (12.5 gives "12.5"). Null,
            // Empty or a value that is not numeric removes the node, so it reads back as Empty.
            decimal? d = UtilityFunctions.ConvertDynamicToNullableDecimal(value);

            if (d != null)
            {
                SetElementText(node, xpath, d.Value.ToString(CultureInfo.InvariantCulture));
                return;
            }

            XmlNode objFound = FindNode(node, xpath);
            if (objFound != null && objFound.ParentNode != null) {objFound.ParentNode.RemoveChild(objFound);}
        }

        // The node a relative path starts from: a document stands for its root element.
        private static XmlNode ContextNode(XmlNode node)
        {
            return node is XmlDocument doc ? doc.DocumentElement : node;
        }

        // The first node the path finds (see the XPath rules above), or null; a null node finds nothing.
        private static XmlNode FindNode(XmlNode node, string xpath)
        {
            XmlNode objContext = ContextNode(node);

            if (objContext == null) {return null;}
            if (xpath.StartsWith('/') && !xpath.StartsWith("//", StringComparison.Ordinal))
            {
                return objContext.OwnerDocument.DocumentElement.SelectSingleNode(xpath.Substring(1));
            }
            return objContext.SelectSingleNode(xpath);
        }

        // VB6-style truth of a value: a bool as it is, "true"/"false" in any case, a number or
        // numeric text non-zero; anything else gives the default.
        private static bool ConvertToBoolean(object value, bool blnDefault)
        {
            bool blnValue;

            if (value is bool b) {return b;}
            if (value is string s && bool.TryParse(s.Trim(), out blnValue)) {return blnValue;}

            decimal? d = UtilityFunctions.ConvertDynamicToNullableDecimal(value);
            return d == null ? blnDefault : d.Value != 0;
        }
    }
}
