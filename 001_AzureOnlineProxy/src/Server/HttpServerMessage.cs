using System;
using System.Collections.Specialized;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// The headers shared by an HTTP request
    /// and an HTTP response
    /// </summary>
    public abstract class HttpServerMessage
    {
        /// <summary>
        /// The message headers; names are case-insensitive
        /// and an absent header reads as null
        /// </summary>
        private readonly NameValueCollection _headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The message headers
        /// </summary>
        public NameValueCollection Headers
        {
            get
            {
                return _headers;
            }
        }

        /// <summary>
        /// The length of the body, from the
        /// Content-Length header
        /// </summary>
        public long? ContentLength
        {
            get
            {
                // read the header
                string value = Headers["Content-Length"];

                // no header means no length
                return value == null ? (long?)null : long.Parse(value);
            }
            set
            {
                // remove the header when there is no length...
                if (value == null)
                {
                    Headers.Remove("Content-Length");
                }
                else
                {
                    // otherwise write it
                    Headers["Content-Length"] = value.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Whether the body is sent in chunks,
        /// from the Transfer-Encoding header
        /// </summary>
        public bool SendChunked
        {
            get
            {
                // chunked when the header says so
                return string.Equals(Headers["Transfer-Encoding"], "chunked", StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                // write the header when chunked...
                if (value)
                {
                    Headers["Transfer-Encoding"] = "chunked";
                }
                else
                {
                    // otherwise remove it
                    Headers.Remove("Transfer-Encoding");
                }
            }
        }
    }
}
