using System;
using System.Threading;
using Azure.Online.Proxy.Server;

namespace Azure.Online.Proxy
{
    /// <summary>
    /// Runs the proxy: an HTTP server on 127.0.0.1 that
    /// relays each request to the storage service
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // the port from the first argument, 8081 when none
            int port = args.Length > 0 ? int.Parse(args[0]) : 8081;

            // listen, handing each request to the relay
            new HttpServer(port, ProxyRelay.Process).Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);

            // run until killed
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
