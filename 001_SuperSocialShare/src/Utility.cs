/*
 * Utility builds the text pieces of HTTP requests: a random multipart boundary token, query
 * strings from parameters, and a byte-by-byte percent-encoding of text. The key/value and base-URL
 * overloads all feed into the RequestParameter array overload, which does the filtering and
 * escaping. RequestParameterComparer orders parameters by name using the current culture's string
 * rules.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SuperSocialShare
{
    internal class RequestParameterComparer : IComparer<RequestParameter>
    {
        public int Compare(RequestParameter x, RequestParameter y)
        {
            return StringComparer.CurrentCulture.Compare(x.Name, y.Name);
        }
    }

    static class Utility
    {
        /// <summary>Get http boundary string,not include last string "--"</summary>
        internal static string GetBoundary()
        {
            string sourceString = "abcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder resRandom = new StringBuilder();
            Random seedRandom = new Random();
            // Ten characters are picked, each from the 36 lower-case letters and digits.
            for (int i = 0; i < 10; i++)
            {
                int index = seedRandom.Next(sourceString.Length);
                resRandom.Append(sourceString[index]);
            }
            return resRandom.ToString();
        }

        /// <summary>Makes a URL-safe query-string out of a collection of parameter objects. 
        /// </summary>
        internal static string BuildQueryString(params RequestParameter[] parameters)
        {
            List<string> resultPairs = new List<string>();
            foreach (RequestParameter item in parameters)
            {
                // Binary parameters are left out of the query string entirely.
                if (item.IsBinaryData == true)
                { 
                    continue;
                }

                // Formatting with "{0}" turns a null Value into an empty string, so null and empty
                // values are both dropped instead of being sent as "name=".
                string strValue = string.Format("{0}", item.Value);
                if (!string.IsNullOrEmpty(strValue))
                {
                    resultPairs.Add(string.Format("{0}={1}",
                        Uri.EscapeDataString(item.Name), Uri.EscapeDataString(strValue)));
                }
            }
            // With no surviving pairs this returns an empty string.
            return string.Join("&", resultPairs.ToArray());
        }

        /// <summary>Makes a URL-safe query-string out of a collection of parameter objects. 
        /// </summary>
        internal static string BuildQueryString(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            List<RequestParameter> requestParameters = new List<RequestParameter>();
            foreach (KeyValuePair<string, object> item in parameters)
            {
                requestParameters.Add(new RequestParameter(item.Key, item.Value));
            }
            return BuildQueryString(requestParameters.ToArray());
        }

        //Makes a URL-safe query-string out of a collection of parameter objects 
        internal static string BuildQueryString(string baseurl, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            StringBuilder reqUrl = new StringBuilder(baseurl);
            // The "?" is added even when no parameters survive, so the result can be "baseurl?".
            reqUrl.Append("?");
            reqUrl.Append(BuildQueryString(parameters));
            return reqUrl.ToString();
        }

        /// <summary>
        /// UrlEncode
        /// </summary>
        internal static string UrlEncode(string text)
        {
            StringBuilder escaped = new StringBuilder();
            byte[] aa = Encoding.UTF8.GetBytes(text);
            for (int i = 0; i < aa.Length; i++)
            {
                // Every UTF-8 byte is encoded, letters included: "A" is byte 0x41 and becomes
                // "%41". Convert.ToString with base 16 gives lower-case hex, and PadLeft turns
                // byte 0x07 into "%07".
                escaped.Append("%" + Convert.ToString(aa[i], 16).PadLeft(2, '0'));
            }
            return escaped.ToString();
        }
    }
}
