using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// Reads a chunked request body
    /// from the client
    /// </summary>
    public class HttpServerChunkedRequestStream : HttpServerRequestStream
    {
        /// <summary>
        /// Whether the closing 0 chunk has been read
        /// </summary>
        private bool _ended;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">A reference to the HTTP server context</param>
        /// <param name="stream">A network stream that points to the client request</param>
        public HttpServerChunkedRequestStream(HttpServerContext context, Stream stream)
            : base(context, stream, 0)
        {
        }

        /// <summary>
        /// Reads the next bytes of the body,
        /// 0 after the closing chunk
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // is the current chunk all read?
            if (_remaining == 0 && !_ended)
            {
                // read the size line, in hex, up to any extension
                string size = ReadLine().Split(';')[0].Trim();
                _remaining = long.Parse(size, NumberStyles.HexNumber);

                // the 0 chunk ends the body...
                if (_remaining == 0)
                {
                    // skip any trailer up to the blank line
                    while (ReadLine() != string.Empty)
                    {
                    }
                    _ended = true;
                }
            }

            // read from the current chunk
            int read = base.Read(buffer, offset, count);

            // skip the CRLF after a chunk's data
            if (read > 0 && _remaining == 0)
            {
                ReadLine();
            }
            return read;
        }

        /// <summary>
        /// Reads a line ended by CRLF
        /// </summary>
        private string ReadLine()
        {
            // create a storage buffer
            StringBuilder line = new StringBuilder();

            // read up to the LF
            int input;
            while ((input = _stream.ReadByte()) != 10)
            {
                // has the client closed the connection?
                if (input == -1)
                {
                    throw new EndOfStreamException();
                }
                line.Append((char)input);
            }

            // leave the CR out
            return line.ToString().TrimEnd('\r');
        }
    }
}
