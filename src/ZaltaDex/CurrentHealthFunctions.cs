/*
 * Builds one self-closing Health XML element as a string, escaping the name and value text, with
 * an ash attribute, an optional ok and value, and a timeout.
 */
using C7mMsgs;
using ZaltaDex;
using VB6 = CodeArchitects.VB6Library.VB6Helpers;

namespace ZaltaDex
{
	internal static class CurrentHealthFunctions
	{
		public static string CreateCurrentHealthUpdateXmlNode(string strItemName, bool blnAffectsSiteHealth, TalvaRo.HealthStatusEnum lngHealthInput, string strItemValue, int lngExpirationTimeout)
		{
			string strRetXmlNode = "";

			strRetXmlNode = "<Health name=\"" + UtilityFunctions.EscapeIllegalXMLChars(strItemName) + "\" ";
			// Abs turns the -1 that VB-style conversion gives for true into 1, so ash is "1" or
			// "0".
			strRetXmlNode = strRetXmlNode + "ash=\"" + VB6.CStr(VB6.Abs(VB6.CInt(blnAffectsSiteHealth))) + "\" ";
			// Other status values write no ok attribute.
			switch (lngHealthInput) {
				case TalvaRo.HealthStatusEnum.UnHealthy:
					strRetXmlNode = strRetXmlNode + "ok=\"0\" ";
					break;
				case TalvaRo.HealthStatusEnum.Healthy:
					strRetXmlNode = strRetXmlNode + "ok=\"1\" ";
					break;
			}
			if (VB6.Len(strItemValue) > 0) {
				strRetXmlNode = strRetXmlNode + "value=\"" + UtilityFunctions.EscapeIllegalXMLChars(strItemValue) + "\" ";
			}
			strRetXmlNode = strRetXmlNode + "timeout=\"" + VB6.CStr(lngExpirationTimeout) + "\" />";

			return strRetXmlNode;
		}
	}
}
