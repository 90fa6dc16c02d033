/*
 * Runs the standalone listener and relay in-process and checks them over real sockets. The tests
 * cover relayed headers and query, bodies sent with a length or chunked, chunked answers for
 * unknown lengths, error statuses, raw request parsing and surviving an empty connection. Raw
 * writes bytes by hand so the exact wire format can be sent and read back, while Get goes through
 * HttpClient.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Azure.Online.Proxy;
using Azure.Online.Proxy.Server;
using Xunit;

namespace Azure.Online.Tests
{
	public class ProxyProgramTests : IDisposable
	{
		/// <summary>
		/// A static initializer runs once for the class, so every test shares one server; its
		/// threads are background threads and end with the test process.
		/// </summary>
		private static readonly int Port = Start();
		private readonly HttpClient _client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + Port + "/"), Timeout = TimeSpan.FromSeconds(30) };
		private readonly Upstream _upstream = new Upstream();

		// The listener and the relay, joined as Program joins them.
		private static int Start()
		{
			var port = SiteFixture.FreePort();
			new HttpServer(port, ProxyRelay.Process).Start();
			return port;
		}

		/// <summary>
		/// Shutting down the send side marks the end of the request. ReadToEnd returns once the
		/// server closes the socket, which Handle does after each request, and the 30-second
		/// receive timeout bounds a hang.
		/// </summary>
		private static string Raw(int port, string request)
		{
			using (var client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 30000 })
			{
				var stream = client.GetStream();
				var bytes = Encoding.ASCII.GetBytes(request);
				stream.Write(bytes, 0, bytes.Length);
				client.Client.Shutdown(SocketShutdown.Send);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		private HttpResponseMessage Get(string path)
		{
			// ProxyRelay ignores the path and takes the target only from x-azure-online-url.
			var request = new HttpRequestMessage(HttpMethod.Get, "/");
			request.Headers.Add("x-azure-online-url", _upstream.Url + path);
			request.Headers.Add("x-ms-version", "2009-09-19");
			request.Headers.Add("Authorization", "SharedKey account:signature");
			return _client.SendAsync(request).Result;
		}

		[Fact]
		public void GetIsRelayedWithItsHeadersAndQuery()
		{
			var response = Get("container?restype=container&comp=list");
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Equal("text/x-upstream", response.Content.Headers.ContentType.MediaType);
			Assert.Equal("request-1", response.Headers.GetValues("x-ms-request-id").Single());
			// 13 is the length of "upstream body", because the relay copies the upstream's
			// Content-Length.
			Assert.Equal(13, response.Content.Headers.ContentLength);
			Assert.Equal("upstream body", response.Content.ReadAsStringAsync().Result);
			Assert.Equal("/container?restype=container&comp=list", _upstream.Last.PathAndQuery);
			Assert.Equal("2009-09-19", _upstream.Last.Headers["x-ms-version"]);
			Assert.Equal("SharedKey account:signature", _upstream.Last.Headers["Authorization"]);
		}

		[Fact]
		public void PutBodiesWithALengthOrChunkedReachTheUpstreamWhole()
		{
			var request = new HttpRequestMessage(HttpMethod.Put, "/") { Content = new StringContent("blob content") };
			request.Headers.Add("x-azure-online-url", _upstream.Url + "container/blob");
			request.Headers.Add("x-azure-online-content-length", "12");
			request.Headers.Add("x-azure-online-content-type", "text/x-blob");
			Assert.Equal(HttpStatusCode.OK, _client.SendAsync(request).Result.StatusCode);
			Assert.Equal("PUT", _upstream.Last.Method);
			Assert.Equal("blob content", _upstream.Last.Body);
			Assert.Equal("text/x-blob", _upstream.Last.Headers["Content-Type"]);

			// Chunks of 5 ("first") and hex c = 12 (" second part") make 17 bytes, the declared
			// length. The size parser drops the ;x=y extension, and the 0 chunk with its blank
			// line ends the body.
			var answer = Raw(Port, "PUT / HTTP/1.1\r\nHost: proxy\r\nx-azure-online-url: " + _upstream.Url + "container/blob2\r\n"
				+ "x-azure-online-content-length: 17\r\ntransfer-encoding: chunked\r\n\r\n5\r\nfirst\r\nc;x=y\r\n second part\r\n0\r\n\r\n");
			Assert.StartsWith("HTTP/1.1 200 OK\r\n", answer);
			Assert.Equal("first second part", _upstream.Last.Body);
		}

		[Fact]
		public void UnknownLengthComesBackChunkedAndErrorsKeepTheirStatus()
		{
			// With no upstream length the relay answers chunked: D is hex for 13, followed by one
			// data chunk, then the 0 chunk written when the output stream is disposed.
			_upstream.Chunked = true;
			var answer = Raw(Port, "GET / HTTP/1.1\r\nHost: proxy\r\nx-azure-online-url: " + _upstream.Url + "blob\r\n\r\n");
			Assert.Contains("\r\nTransfer-Encoding: chunked\r\n", answer);
			Assert.EndsWith("\r\n\r\nD\r\nupstream body\r\n0\r\n\r\n", answer);

			// A 404 from the upstream comes back through the ProtocolError branch with its own
			// status.
			_upstream.Status = 404;
			Assert.Equal(HttpStatusCode.NotFound, Get("missing").StatusCode);
		}

		[Fact]
		public void ContextReadsTheRawRequest()
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint. The
			// bytes are written before AcceptSocket, and the listener queues the connection, so
			// the accept still returns it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
			{
				var bytes = Encoding.ASCII.GetBytes("DELETE /queue?name=a%20b&v=c+d HTTP/1.1\r\nhost: proxy\r\nX-MS-Version: 1\r\n\r\n");
				client.GetStream().Write(bytes, 0, bytes.Length);
				var context = new HttpServerContext(listener.AcceptSocket());
				Assert.Equal("DELETE", context.Request.Verb);
				// Path keeps the escapes as sent, header lookup ignores case, and QueryString
				// unescapes %20 and + to spaces.
				Assert.Equal("/queue?name=a%20b&v=c+d", context.Request.Path);
				Assert.Equal("1", context.Request.Headers["x-ms-version"]);
				Assert.Equal("a b", context.Request.QueryString["name"]);
				Assert.Equal("c d", context.Request.QueryString["v"]);
			}
			listener.Stop();
		}

		[Fact]
		public void ServerAnswersAfterAnEmptyConnection()
		{
			// Whatever the empty connection makes the context do, Handle catches any failure and
			// closes the socket, so the client reads nothing and the next request is still served.
			Assert.Equal("", Raw(Port, ""));
			Assert.Equal(HttpStatusCode.OK, Get("blob").StatusCode);
		}

		public void Dispose()
		{
			_upstream.Dispose();
		}
	}
}
