using System;
using System.IO;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// A concrete implementation of the 
    /// HttpServerResponse class that acts
    /// as an output pipe to the client
    /// </summary>
    public class HttpServerResponse : HttpServerMessage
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
        /// The output stream that the client
        /// is reading
        /// </summary>
        private Stream _outputStream;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">A reference to the HTTP server context</param>
        /// <param name="stream">A network stream that points to the client request</param>
        public HttpServerResponse(HttpServerContext context, Stream stream)
        {
            // Shares the client stream with the request, so the response is written on the same
            // connection the request was read from.
            _context = context;
            _stream = stream;
            // StatusCode stays 0 and StatusDescription null until the caller sets them, and both
            // go into the status line as they are.
            Version = "HTTP/1.1";
        }

        /// <summary>
        /// The status code that will be sent
        /// to the client
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// A human-friendly version of the status
        /// code
        /// </summary>
        public string StatusDescription { get; set; }

        /// <summary>
        /// The HTTP version of the response
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The output stream used to return
        /// data back to the client
        /// </summary>
        public Stream OutputStream
        {
            // The first access writes the status line and headers in a single Write, for example
            // "HTTP/1.1 200 OK". Changes to the status, Headers, SendChunked or ContentLength
            // after that point are never sent. Without chunking, ContentLength must be set first.
            get
            {
                // if we haven't sent the output stream...
                if (_outputStream == null)
                {
                    // send the header
                    SendHeaders();

                    // if it's chunked...
                    if (SendChunked)
                    {
                        // use a chunked response
                        _outputStream = new HttpServerChunkedResponseStream(_context, _stream);
                    }
                    else
                    {
                        // otherwise use a buffered reponse
                        _outputStream = new HttpServerResponseStream(_context, _stream, ContentLength.Value);
                    }
                }

                // return the output stream
                return _outputStream;
            }
        }

        /// <summary>
        /// Sends the HTTP headers to the client
        /// </summary>
        private void SendHeaders()
        {
            // craete a memory stream
            MemoryStream stream = new MemoryStream();

            // create a steam writer
            StreamWriter writer = new StreamWriter(stream) { NewLine = "\r\n" };

            // send the request line
            writer.WriteLine("{0} {1} {2}", Version, StatusCode, StatusDescription);

            // for each header to send...
            foreach (string key in Headers.Keys)
            {
                // write the header to the stream
                writer.WriteLine("{0}: {1}", key, Headers[key]);
            }

            // send the terminating CRLF
            writer.WriteLine();

            // flush the writer
            writer.Flush();

            // get the output of the stream
            byte[] data = stream.ToArray();

            // write the buffer to the output stream
            _stream.Write(data, 0, data.Length);
        }
    }
}
