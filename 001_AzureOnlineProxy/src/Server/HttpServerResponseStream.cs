using System;
using System.IO;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// Writes a response body through
    /// to the client
    /// </summary>
    public class HttpServerResponseStream : Stream
    {
        /// <summary>
        /// A stream that points to the actual
        /// client HTTP connection
        /// </summary>
        protected readonly Stream _stream;

        /// <summary>
        /// The length of the response body
        /// </summary>
        private readonly long _length;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">A reference to the HTTP server context</param>
        /// <param name="stream">A network stream that points to the client connection</param>
        /// <param name="length">The length of the response body</param>
        public HttpServerResponseStream(HttpServerContext context, Stream stream, long length)
        {
            _stream = stream;
            _length = length;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return _length; }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Writes the bytes through to the client
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
