/*
 * Converts strings to and from Base64 through their UTF-8 bytes. Any exception is turned into an
 * empty string, so an empty result can mean either empty input or a failure.
 */
using System;
using System.Text;


namespace ZaltaDex
{
    static class UtilityBase64Functions
    {
        //***********************************************************************
        // Name: Base64EncodeString
        //***********************************************************************
        public static string Base64EncodeString(string s)
        {
            string rv;

            try
            {
                // A null argument makes GetBytes throw and so yields an empty string; for example
                // "Hi" gives bytes 0x48 0x69 and encodes to "SGk=".
                rv = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
            }
            catch
            {
                rv = "";
            }

            return rv;
        }

        //***********************************************************************
        // Name: Base64DecodeString
        //***********************************************************************
        public static string Base64DecodeString(string s)
        {
            string rv;

            try
            {
                rv = new string(Encoding.UTF8.GetChars(System.Convert.FromBase64String(s)));
            }
            catch
            {
                rv = "";
            }

            return rv;
        }
    }
}
