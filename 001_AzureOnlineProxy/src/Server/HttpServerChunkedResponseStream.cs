using System.IO;
using System.Text;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// Writes a response body to the
    /// client in chunks
    /// </summary>
    public class HttpServerChunkedResponseStream : HttpServerResponseStream
    {
        /// <summary>
        /// Whether the closing 0 chunk has been written
        /// </summary>
        private bool _ended;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">A reference to the HTTP server context</param>
        /// <param name="stream">A network stream that points to the client connection</param>
        public HttpServerChunkedResponseStream(HttpServerContext context, Stream stream)
            : base(context, stream, -1)
        {
        }

        /// <summary>
        /// Writes the bytes as one chunk
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // an empty chunk would end the body
            if (count == 0)
            {
                return;
            }

            // the size in hex, the data, then CRLF
            WriteText(count.ToString("X") + "\r\n");
            _stream.Write(buffer, offset, count);
            WriteText("\r\n");
        }

        /// <summary>
        /// Writes the closing 0 chunk once
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // is the body still open?
            if (disposing && !_ended)
            {
                // end it with the 0 chunk and a blank line
                WriteText("0\r\n\r\n");
                _ended = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes ASCII text to the client
        /// </summary>
        private void WriteText(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            _stream.Write(data, 0, data.Length);
        }
    }
}
