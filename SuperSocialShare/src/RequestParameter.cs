/*
 * Request parameters and helpers for turning them into query strings. RequestParameterComparer
 * orders parameters by Name under current-culture rules. The BuildQueryString overloads all end in
 * the params overload, which escapes and joins the text parameters; GetRegexContent is a general
 * first-match helper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SuperSocialShare
{
    /// <summary>
    /// One named value of a request. A byte[] value is binary data: it is sent as a file part and
    /// left out of query strings.
    /// </summary>
    internal class RequestParameter
    {
        public RequestParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }

        public bool IsBinaryData
        {
            get { return Value is byte[]; }
        }
    }

    internal class RequestParameterComparer : IComparer<RequestParameter>
    {
        public int Compare(RequestParameter x, RequestParameter y)
        {
            // Compares Name only; Value plays no part, so parameters with equal names compare as
            // 0.
            return StringComparer.CurrentCulture.Compare(x.Name, y.Name);
        }
    }
    internal static class Utility
    {
        /// <summary>
        /// Binary parameters and values that format to an empty string, including null, are
        /// skipped. Names and values are escaped with Uri.EscapeDataString, so name "a b" with
        /// value "x&amp;y" gives a%20b=x%26y. Pairs are joined with &amp; and nothing trails; no
        /// parameters gives an empty string.
        /// </summary>
        internal static string BuildQueryString(params RequestParameter[] parameters)
        {
            var list = new List<string>();
            foreach (var param in parameters)
            {
                if (!param.IsBinaryData)
                {
                    var val = string.Format("{0}", param.Value);
                    if (!string.IsNullOrEmpty(val))
                    {
                        list.Add(string.Format("{0}={1}", Uri.EscapeDataString(param.Name), Uri.EscapeDataString(val)));
                    }
                }
            }
            return string.Join("&", list.ToArray());
        }

        /// <summary>
        /// Wraps each pair in a RequestParameter so the same skipping and escaping rules apply.
        /// </summary>
        internal static string BuildQueryString(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var list = new List<RequestParameter>();
            foreach (var item in parameters)
            {
                list.Add(new RequestParameter(item.Key, item.Value));
            }
            return BuildQueryString(list.ToArray());
        }
        internal static string BuildQueryString(string baseurl, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            StringBuilder sb = new StringBuilder(baseurl);
            // The ? is added even when the query is empty, giving baseurl followed by a bare ?.
            sb.Append("?");
            sb.Append(BuildQueryString(parameters));
            return sb.ToString();
        }
        /// <summary>
        /// Returns the whole first match, ignoring case, or null when nothing matches.
        /// </summary>
        internal static string GetRegexContent(string pattern, string content)
        {
            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
            var mch = reg.Match(content);
            if (mch.Success)
            {
                return mch.Value;
            }
            else
            {
                return null;
            }
        }
    }
}
