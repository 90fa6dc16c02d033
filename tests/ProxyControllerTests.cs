/*
 * Drives the site's /proxy/ endpoints through the shared site fixture's client against a local
 * upstream, checking both what reaches the upstream and what the client gets back. Relay sends the
 * target address in x-azure-online-url plus any extra headers, and each test then reads the
 * upstream's recorded requests. The tests cover header and body relay, base64 answers, one-time
 * download links, query-string downloads, error statuses and refused hosts.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Azure.Online.Tests
{
	/// <summary>
	/// Tests in the "site" collection share one SiteFixture instance, and xUnit does not run them
	/// in parallel with each other.
	/// </summary>
	[Collection("site")]
	public class ProxyControllerTests : IDisposable
	{
		private readonly SiteFixture _site;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own upstream, which
		/// Dispose releases afterwards.
		/// </summary>
		private readonly Upstream _upstream = new Upstream();

		public ProxyControllerTests(SiteFixture site)
		{
			_site = site;
		}

		/// <summary>
		/// headers holds name and value pairs in turn, so an odd count throws on the missing value;
		/// the request always goes to /proxy/, and the real target rides in x-azure-online-url.
		/// </summary>
		private HttpResponseMessage Relay(HttpMethod method, string url, string body = null, params string[] headers)
		{
			var request = new HttpRequestMessage(method, "/proxy/");
			request.Headers.Add("x-azure-online-url", url);
			for (var i = 0; i < headers.Length; i += 2)
			{
				request.Headers.Add(headers[i], headers[i + 1]);
			}
			if (body != null)
			{
				// StringContent encodes as UTF-8, so "blob content" is 12 bytes, which is the
				// length the Put test declares.
				request.Content = new StringContent(body);
			}
			return _site.Client.SendAsync(request).Result;
		}

		[Fact]
		public void GetIsRelayedWithItsHeadersThreeTimesInARow()
		{
			// Repeating the call checks that consecutive relays each reach the upstream, which
			// must then hold exactly three requests.
			for (var i = 0; i < 3; i++)
			{
				var response = Relay(HttpMethod.Get, _upstream.Url + "container?comp=list", null,
					"x-ms-date", "Sun, 13 Dec 2026 10:00:00 GMT", "x-ms-version", "2009-09-19", "Authorization", "SharedKey account:signature");
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal("text/x-upstream", response.Content.Headers.ContentType.MediaType);
				Assert.Equal("request-1", response.Headers.GetValues("x-ms-request-id").Single());
				Assert.Equal("upstream body", response.Content.ReadAsStringAsync().Result);
			}
			Assert.Equal(3, _upstream.Requests.Count);
			Assert.Equal("GET", _upstream.Last.Method);
			Assert.Equal("/container?comp=list", _upstream.Last.PathAndQuery);
			Assert.Equal("Sun, 13 Dec 2026 10:00:00 GMT", _upstream.Last.Headers["x-ms-date"]);
			Assert.Equal("2009-09-19", _upstream.Last.Headers["x-ms-version"]);
			Assert.Equal("SharedKey account:signature", _upstream.Last.Headers["Authorization"]);
		}

		[Fact]
		public void PutSendsTheBodyAndAnswersInBase64WhenAsked()
		{
			var response = Relay(HttpMethod.Put, _upstream.Url + "container/blob", "blob content",
				"x-azure-online-content-length", "12", "x-azure-online-content-type", "text/x-blob", "x-azure-online-accept-base64", "true");
			Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("upstream body")), response.Content.ReadAsStringAsync().Result);
			Assert.Equal("PUT", _upstream.Last.Method);
			Assert.Equal("blob content", _upstream.Last.Body);
			Assert.Equal("12", _upstream.Last.Headers["Content-Length"]);
			Assert.Equal("text/x-blob", _upstream.Last.Headers["Content-Type"]);
		}

		[Fact]
		public void DownloadNameGivesALinkThatAnswersOnce()
		{
			// The first relay answers with a link rather than the blob; fetching the link gives
			// the blob as an attachment, and a second fetch gives 404.
			var link = Relay(HttpMethod.Get, _upstream.Url + "container/blob", null, "x-azure-online-download-name", "blob.txt").Content.ReadAsStringAsync().Result;
			Assert.StartsWith("/proxy-download/", link);
			var response = _site.Client.GetAsync(link).Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Equal("attachment; filename=blob.txt", response.Content.Headers.ContentDisposition.ToString());
			Assert.Equal("upstream body", response.Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.NotFound, _site.Client.GetAsync(link).Result.StatusCode);
		}

		[Fact]
		public void DownloadFromQueryStringIsAnAttachmentUnlessViewed()
		{
			// u is the escaped target, a is sent on as Authorization, n names the attachment and
			// mimeType sets the content type; adding view=true drops the Content-Disposition.
			var url = "/proxy/download/?u=" + Uri.EscapeDataString(_upstream.Url + "container/blob") + "&v=2009-09-19&a=key&n=blob.txt&mimeType=text/x-download";
			var response = _site.Client.GetAsync(url).Result;
			Assert.Equal("upstream body", response.Content.ReadAsStringAsync().Result);
			Assert.Equal("text/x-download", response.Content.Headers.ContentType.MediaType);
			Assert.Equal("attachment; filename=blob.txt", response.Content.Headers.ContentDisposition.ToString());
			Assert.Equal("key", _upstream.Last.Headers["Authorization"]);
			Assert.Null(_site.Client.GetAsync(url + "&view=true").Result.Content.Headers.ContentDisposition);
		}

		[Fact]
		public void UpstreamErrorsComeBackAsTheirStatus()
		{
			_upstream.Status = 409;
			Assert.Equal(HttpStatusCode.Conflict, Relay(HttpMethod.Delete, _upstream.Url + "container").StatusCode);
			// The .invalid top-level domain is reserved and never resolves, so this checks the
			// not-found answer for a failed host lookup.
			Assert.Equal(HttpStatusCode.NotFound, Relay(HttpMethod.Get, "http://storage.invalid/container").StatusCode);
		}

		[Fact]
		public void AddressesOutsideTheStorageHostsAreRefused()
		{
			var url = _upstream.Url.Replace("127.0.0.1", "localhost") + "container";
			Assert.Equal(HttpStatusCode.Forbidden, Relay(HttpMethod.Get, url).StatusCode);
			Assert.Equal(HttpStatusCode.Forbidden, _site.Client.GetAsync("/proxy/download/?u=" + Uri.EscapeDataString(url) + "&v=1&a=key").Result.StatusCode);
			Assert.Empty(_upstream.Requests);
		}

		public void Dispose()
		{
			_upstream.Dispose();
		}
	}
}
