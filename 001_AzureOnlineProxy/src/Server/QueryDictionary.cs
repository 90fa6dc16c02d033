using System;
using System.Collections.Generic;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// The query-string values of a URL,
    /// by name, unescaped
    /// </summary>
    public class QueryDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">The URL whose query string is read</param>
        public QueryDictionary(Uri url)
        {
            // for each name=value pair of the query...
            foreach (string pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // find the seperator between the name and value
                int sep = pair.IndexOf('=');

                // take everything up to the seperator as the name
                string name = sep < 0 ? pair : pair.Substring(0, sep);

                // take everything after as the value
                string value = sep < 0 ? string.Empty : pair.Substring(sep + 1);

                // store both unescaped
                this[Unescape(name)] = Unescape(value);
            }
        }

        /// <summary>
        /// Unescapes a query-string part, where '+' stands for a space
        /// </summary>
        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
