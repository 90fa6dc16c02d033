/*
 * Tests set Status, Body and Chunked before the site relays to Url, then read what arrived from
 * Requests or Last.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Azure.Online.Tests
{
	// The storage service for the relay tests: an HttpListener on a loopback port that records
	// what it receives and answers what the test sets.
	public class Upstream : IDisposable
	{
		public class Received
		{
			public string Method;
			public string PathAndQuery;
			public NameValueCollection Headers;
			public string Body;
		}

		public readonly string Url;
		public readonly List<Received> Requests = new List<Received>();
		public int Status = 200;
		public string Body = "upstream body";
		public bool Chunked;
		private readonly HttpListener _listener = new HttpListener();

		public Upstream()
		{
			Url = "http://127.0.0.1:" + SiteFixture.FreePort() + "/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			while (_listener.IsListening)
			{
				// Blocks until a request arrives, so requests are served one at a time on this
				// background thread.
				var context = _listener.GetContext();
				// The request is recorded under the lock before the reply, so a test whose call
				// has returned can read it from its own thread.
				lock (Requests)
				{
					Requests.Add(new Received
					{
						Method = context.Request.HttpMethod,
						PathAndQuery = context.Request.Url.PathAndQuery,
						Headers = context.Request.Headers,
						Body = new StreamReader(context.Request.InputStream).ReadToEnd()
					});
				}
				var body = Encoding.UTF8.GetBytes(Body);
				context.Response.StatusCode = Status;
				context.Response.ContentType = "text/x-upstream";
				// The fixed content type and header give tests values to look for in the relayed
				// response.
				context.Response.Headers["x-ms-request-id"] = "request-1";
				context.Response.SendChunked = Chunked;
				// With Chunked set, no Content-Length is sent and the body goes out in chunks.
				if (!Chunked)
				{
					context.Response.ContentLength64 = body.Length;
				}
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		public Received Last
		{
			get
			{
				lock (Requests)
				{
					// Throws if nothing has been received yet.
					return Requests[Requests.Count - 1];
				}
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
