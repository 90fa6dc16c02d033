using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Azure.Online.Proxy.Server
{
    /// <summary>
    /// Listens on a loopback port and hands each
    /// connection's request to a handler
    /// </summary>
    public class HttpServer
    {
        /// <summary>
        /// The listening socket
        /// </summary>
        private readonly TcpListener _listener;

        /// <summary>
        /// What is done with each request
        /// </summary>
        private readonly Action<HttpServerContext> _handler;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">The port to listen on at 127.0.0.1</param>
        /// <param name="handler">What is done with each request</param>
        public HttpServer(int port, Action<HttpServerContext> handler)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _handler = handler;
        }

        /// <summary>
        /// Starts listening and accepting
        /// connections on a background thread
        /// </summary>
        public void Start()
        {
            // start listening
            _listener.Start();

            // accept connections on their own thread
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Accepts each connection and handles
        /// it on its own thread
        /// </summary>
        private void Accept()
        {
            while (true)
            {
                // wait for the next client
                Socket socket = _listener.AcceptSocket();

                // handle it on its own thread
                new Thread(() => Handle(socket)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads the request, hands it to the
        /// handler, then closes the connection
        /// </summary>
        private void Handle(Socket socket)
        {
            try
            {
                // read the request and hand it on
                _handler(new HttpServerContext(socket));
            }
            catch (Exception ex)
            {
                // a failed connection does not stop the server
                Console.WriteLine("Connection failed: {0}", ex.Message);
            }
            finally
            {
                // close the connection
                socket.Close();
            }
        }
    }
}
