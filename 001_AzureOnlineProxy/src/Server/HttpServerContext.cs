using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// Provides access to the HTTP request and
    /// response
    /// </summary>
    public class HttpServerContext
    {
        /// <summary>
        /// The input stream from the client
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// The request sent by the client
        /// </summary>
        private HttpServerRequest _request;

        /// <summary>
        /// The response sent to the client
        /// </summary>
        private HttpServerResponse _response;

        /// <summary>
        /// Parsing runs inside the constructor, so constructing a context blocks until the client
        /// has sent the request line and the blank line that ends the headers, or has closed the
        /// connection.
        /// </summary>
        public HttpServerContext(Socket socket)
        {
            // This one stream is shared by the request and the response. The request body is read
            // from it after the headers, and the response is written to it.
            _stream = new NetworkStream(socket);

            // Request and Response are both assigned here, so neither is null once construction
            // returns.
            ReadRequest();
        }

        /// <summary>
        /// A reference to the HTTP server
        /// request sent by the client
        /// </summary>
        public HttpServerRequest Request
        {
            get
            {
                return _request;
            }
        }

        /// <summary>
        /// A reference to the HTTP server
        /// response that should be sent
        /// back to the caller
        /// </summary>
        public HttpServerResponse Response
        {
            get
            {
                return _response;
            }
        }

        /// <summary>
        /// Reads the HTTP client request
        /// from the thread-specific Socket
        /// assigned to this instance
        /// </summary>
        private void ReadRequest()
        {
            // create a HTTP request instance
            _request = new HttpServerRequest(this, _stream);

            // read the first line first
            string line = ReadLine();

            // split by the chars
            string[] parts = line.Split(' ');

            // the first part is the HTTP verb
            _request.Verb = parts[0];

            // the second is the path
            _request.Path = parts[1];

            // the third is the version
            _request.Version = parts[2];

            // used to read the headers
            string header = string.Empty;

            // for each line from the client...
            do
            {
                // read the next line
                header = ReadLine();

                // ensure we have something to read...
                if (!string.IsNullOrWhiteSpace(header))
                {
                    // find the seperator between the header and value
                    int sep = header.IndexOf(':');

                    // take everything up to the seperator as the key
                    string key = header.Substring(0, sep).Trim();

                    // take everything after as the value
                    string value = header.Substring(sep + 1).Trim();

                    // store the header in the dictionary
                    _request.Headers[key] = value;
                }
                // until we get a blank line
            } while (header != string.Empty);

            // initialize the HTTP response
            _response = new HttpServerResponse(this, _stream);
        }

        /// <summary>
        /// Gets the next input line from the 
        /// request client
        /// </summary>
        /// <returns>A string containing a single line from the client</returns>
        private string ReadLine()
        {
            // create a storage buffer
            StringBuilder line = new StringBuilder();

            // the input byte
            int input;

            // while we have content to read...
            while (true)
            {
                // read the next byte
                input = _stream.ReadByte();

                // has the client closed the connection?
                if (input == -1)
                {
                    // On end of stream the partial line is returned. An empty result ends the
                    // header loop in ReadRequest, so a closed connection stops parsing instead of
                    // looping.
                    return line.ToString();
                }

                // is it a CR?
                if (input == 13)
                {
                    // read the next character
                    input = _stream.ReadByte();

                    // is it a LF?
                    if (input == 10)
                    {
                        // we're done!
                        return line.ToString();
                    }
                    else if (input == -1)
                    {
                        // the client closed the connection
                        return line.ToString();
                    }
                    else
                    {
                        // otherwise just add the character to the output
                        line.Append('\r');
                        // Only a CR immediately followed by LF ends a line. A lone CR is kept
                        // together with the byte after it, and a bare LF falls to the else branch
                        // and is kept too. Each byte becomes one char, so a multi-byte UTF-8
                        // character turns into several chars.
                        line.Append((char)input);
                    }
                }
                else
                {
                    // otherwise, just add it to the output
                    line.Append((char)input);
                }
            }
        }
    }
}
