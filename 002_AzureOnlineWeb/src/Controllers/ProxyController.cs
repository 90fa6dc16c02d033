/*
 * Forwards browser requests to hosts listed in the comma-separated "StorageHosts" app setting and
 * relays the responses. Process reads the target URL and options from "x-azure-online-*" headers
 * and copies selected request headers. It then either sends the request at once through
 * ProcessWebRequest, or stores it in the cache under a new GUID and returns a download URL.
 * ExecuteDownload later takes that cached request out and sends it. Download builds a GET request
 * from query-string values instead. Every path checks the host with IsStorageAddress before it
 * creates a request, and ProcessWebRequest turns network failures into results.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Azure.Online.Web.Models.Proxy;
using Azure.Online.Web.Routing;
using Azure.Online.Web.Utils;

namespace Azure.Online.Web.Controllers
{
	public class ProxyController : Controller
	{
		/// <summary>
		/// The four verb actions all go through Process. The outgoing method is copied from the
		/// incoming request, not taken from the action that matched.
		/// </summary>
		[AcceptVerbs("GET")]
		public ActionResult ExecuteGet()
		{
			return Process(System.Web.HttpContext.Current);
		}

		[AcceptVerbs("PUT")]
		public ActionResult ExecutePut()
		{
			return Process(System.Web.HttpContext.Current);
		}

		[AcceptVerbs("POST")]
		public ActionResult ExecutePost()
		{
			return Process(System.Web.HttpContext.Current);
		}

		[AcceptVerbs("DELETE")]
		public ActionResult ExecuteDelete()
		{
			return Process(System.Web.HttpContext.Current);
		}

		[AcceptVerbs("GET")]
		public ActionResult ExecuteDownload(string id)
		{
			// Remove takes the entry out of the cache, so each download id works once. A second
			// request with the same id, or one made after eviction, gets 404.
			var download = HttpContext.Cache.Remove(id) as DownloadRequest;
			if (download == null)
			{
				return HttpNotFound();
			}
			return ProcessWebRequest(download.WebRequest, System.Web.HttpContext.Current, response => new ProxyDownloadActionResult(response, download.FileName));
		}

		/// <summary>
		/// u is the target URL. d, md, v and a become the Date, x-ms-date, x-ms-version and
		/// Authorization headers. n is the attachment file name.
		/// </summary>
		[AcceptVerbs("GET")]
		public ActionResult Download(string u, string d, string md, string v, string a, string n = null, bool view = false, string mimeType = null)
		{
			if (!IsStorageAddress(u))
			{
				return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
			}
			var webRequest = (HttpWebRequest)WebRequest.Create(u);
			if (!string.IsNullOrWhiteSpace(d))
			{
				webRequest.Date = DateTime.Parse(d);
			}
			if (!string.IsNullOrWhiteSpace(md))
			{
				webRequest.Headers["x-ms-date"] = md;
			}
			webRequest.Headers["x-ms-version"] = v;
			webRequest.Headers["Authorization"] = a;

			// When view is true the file name is dropped, so no Content-Disposition is set and the
			// browser may show the content inline.
			return ProcessWebRequest(webRequest, System.Web.HttpContext.Current, response => new ProxyDownloadActionResult(response, view ? null : n)
			{
				ContentType = mimeType
			});
		}

		private ActionResult Process(HttpContext context)
		{
			var url = context.Request.Headers["x-azure-online-url"];

			var date = context.Request.Headers["x-azure-online-date"];
			var fileName = context.Request.Headers["x-azure-online-download-name"];
			var contentLength = context.Request.Headers["x-azure-online-content-length"];
			var contentType = context.Request.Headers["x-azure-online-content-type"];
			var asBase64 = context.Request.Headers["x-azure-online-accept-base64"];

			// The host check runs before any request is built; a host that is not listed gets 403.
			if (!IsStorageAddress(url))
			{
				return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
			}
			var webRequest = (HttpWebRequest)WebRequest.Create(url);
			webRequest.Method = context.Request.HttpMethod;
			if (!string.IsNullOrWhiteSpace(date))
			{
				webRequest.Date = DateTime.Parse(date);
			}

			if (!string.IsNullOrWhiteSpace(contentType))
			{
				webRequest.ContentType = contentType;
			}
			if (!string.IsNullOrWhiteSpace(contentLength))
			{
				// Setting ContentLength makes ProcessWebRequest copy the incoming body. Without
				// this header the request keeps the HttpWebRequest default of -1, and no body is
				// sent.
				webRequest.ContentLength = long.Parse(contentLength);
			}

			// Forwards only Accept, the listed headers and headers starting with "x-ms-". Accept
			// is set through its property because HttpWebRequest does not allow it through
			// Headers.
			foreach (var headerKey in context.Request.Headers.Keys.Cast<string>())
			{
				switch (headerKey)
				{
					case "Accept":
						webRequest.Accept = context.Request.Headers[headerKey];
						continue;
					case "Accept-Charset":
					case "Authorization":
					case "DataServiceVersion":
					case "MaxDataServiceVersion":
					case "ETag":
					case "If-Match":
						webRequest.Headers[headerKey] = context.Request.Headers[headerKey];
						continue;
					default:
						if (headerKey.StartsWith("x-ms-"))
						{
							webRequest.Headers[headerKey] = context.Request.Headers[headerKey];
						}
						continue;
				}
			}

			// With a download name the request is not sent now. Instead the response body is the
			// URL the client must GET to run it.
			if (!string.IsNullOrWhiteSpace(fileName))
			{
				return new ContentResult()
				{
					Content = RegisterDownload(webRequest, fileName)
				};
			}

			return ProcessWebRequest(webRequest, context, response => new ProxyActionResult(response)
			{
				AcceptBase64 = asBase64 == "true"
			});
		}

		/// <summary>
		/// resultBuilder picks the result type for a successful response only. Error responses are
		/// always wrapped in a plain ProxyActionResult.
		/// </summary>
		private static ActionResult ProcessWebRequest(HttpWebRequest request, HttpContext context, Func<HttpWebResponse, ProxyActionResult> resultBuilder)
		{
			try
			{
				// A ContentLength of -1, the default, means no body. Zero or more opens the
				// request stream and copies the client's body into it.
				if (request.ContentLength >= 0)
				{
					var outStream = request.GetRequestStream();
					StreamUtils.CopyStream(context.Request.InputStream, outStream);
					outStream.Close();
				}

				var response = request.GetResponse();
				return resultBuilder((HttpWebResponse) response);
			}
			catch (SocketException ex)
			{
				return new HttpNotFoundResult(ex.Message);
			}
			catch (WebException ex)
			{
				// A failed name lookup or a socket error becomes 404 with the message. A
				// ProtocolError, meaning the host answered with an HTTP error status, is relayed
				// so the client sees that status and its x-ms- headers. Any other status is
				// rethrown.
				switch (ex.Status)
				{
					case WebExceptionStatus.NameResolutionFailure:
						return new HttpNotFoundResult(ex.Message);
					case WebExceptionStatus.ProtocolError:
						return new ProxyActionResult((HttpWebResponse) ex.Response);
				}

				throw;
			}
		}

		/// <summary>
		/// The host must match a listed name exactly or be a subdomain of one. With "a.net,b.net",
		/// "x.a.net" passes through EndsWith(".a.net"), but "xa.net" fails because the dot is
		/// required.
		/// </summary>
		private static bool IsStorageAddress(string url)
		{
			var host = new Uri(url).Host;
			return WebConfigurationManager.AppSettings["StorageHosts"].Split(',').Any(name => host == name || host.EndsWith("." + name));
		}

		/// <summary>
		/// Stores the prepared request and file name in the application cache under a fresh GUID.
		/// Returns the proxy.download URL for that GUID, which ExecuteDownload resolves.
		/// </summary>
		private string RegisterDownload(HttpWebRequest request, string fileName)
		{
			var downloadId = Guid.NewGuid().ToString();

			HttpContext.Cache[downloadId] = new DownloadRequest
			{
				WebRequest = request,
				FileName = fileName
			};

			return Url.AzureOnline().DownloadFile(downloadId);
		}
	}
}
