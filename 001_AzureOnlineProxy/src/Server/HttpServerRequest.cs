using System;
using System.IO;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// A concrete representation of
    /// an HttpClientRequest that exposes
    /// the client's information to the
    /// server
    /// </summary>
    public class HttpServerRequest : HttpServerMessage
    {
        /// <summary>
        /// A reference to the server context
        /// </summary>
        private readonly HttpServerContext _context;

        /// <summary>
        /// A stream that points to the actual
        /// client HTTP request
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// The input stream for the client
        /// request
        /// </summary>
        private Stream _inputStream;

        /// <summary>
        /// Used internally to support the
        /// QueryString property
        /// </summary>
        private Uri _cachedUri;

        /// <summary>
        /// Used internally to support the
        /// QueryString property
        /// </summary>
        private QueryDictionary _cachedQuery;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">A reference to the HTTP server context</param>
        /// <param name="stream">A network stream that points to the client request</param>
        public HttpServerRequest(HttpServerContext context, Stream stream)
        {
            // The context and stream are the same instances the response uses. The body is read
            // lazily from the stream, which is already positioned after the header block.
            _context = context;
            _stream = stream;
        }

        /// <summary>
        /// The HTTP verb sent by the client
        /// </summary>
        public string Verb { get; set; }

        /// <summary>
        /// The full path requested by the client
        /// (including any querystring)
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The HTTP version of the request
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The host header sent by the client
        /// </summary>
        public string Host
        {
            get
            {
                return Headers["Host"];
            }
        }

        /// <summary>
        /// The full URL requested by the
        /// client
        /// </summary>
        public Uri Url
        {
            get
            {
                return new Uri("http://" + Host + Path);
            }
        }

        /// <summary>
        /// The input stream from which
        /// the server can read the requested
        /// data
        /// </summary>
        public Stream InputStream
        {
            // Created once on first access and then reused. Chunked encoding takes precedence over
            // ContentLength. Otherwise ContentLength must have a value, or reading .Value throws.
            get
            {
                // if we don't have a stream to read from...
                if (_inputStream == null)
                {
                    // if it's chunked...
                    if (SendChunked)
                    {
                        // read a chunked request
                        _inputStream = new HttpServerChunkedRequestStream(_context, _stream);
                    }
                    else
                    {
                        // otherwise read a request with a predefined length
                        _inputStream = new HttpServerRequestStream(_context, _stream, ContentLength.Value);
                    }
                }

                // return the input stream
                return _inputStream;
            }
        }

        /// <summary>
        /// Provides access to the HTTP query-string
        /// values
        /// </summary>
        public QueryDictionary QueryString
        {
            // Uri's != compares values rather than references, and Url is rebuilt on each call.
            // The dictionary is therefore recomputed only after Host or Path has changed.
            get
            {
                // has the path or host changed?
                if (_cachedUri != Url)
                {
                    // if so, rebuild the querystring values
                    _cachedQuery = new QueryDictionary(Url);

                    // update the local changed data
                    _cachedUri = Url;
                }

                // return the query dictionary
                return _cachedQuery;
            }
        }
    }
}
