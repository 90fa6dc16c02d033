using System;
using System.IO;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// Reads a request body of a known
    /// length from the client
    /// </summary>
    public class HttpServerRequestStream : Stream
    {
        /// <summary>
        /// A stream that points to the actual
        /// client HTTP request
        /// </summary>
        protected readonly Stream _stream;

        /// <summary>
        /// The bytes of the body still to read
        /// </summary>
        protected long _remaining;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">A reference to the HTTP server context</param>
        /// <param name="stream">A network stream that points to the client request</param>
        /// <param name="length">The length of the request body</param>
        public HttpServerRequestStream(HttpServerContext context, Stream stream, long length)
        {
            _stream = stream;
            _remaining = length;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reads the next bytes of the body,
        /// 0 when it has all been read
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // is the body all read?
            if (_remaining <= 0)
            {
                return 0;
            }

            // read no further than the body
            int read = _stream.Read(buffer, offset, (int)Math.Min(count, _remaining));

            // has the client closed the connection?
            if (read == 0)
            {
                throw new EndOfStreamException();
            }

            // count what was read
            _remaining -= read;
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
