/*
 * Relays a response as a download. After the base headers it can replace the content type, and
 * when a file name is given it adds an attachment Content-Disposition.
 */
using System.Net;
using System.Web;

namespace Azure.Online.Web.Models.Proxy
{
	public class ProxyDownloadActionResult : ProxyActionResult
	{
		private readonly string _fileName;

		public ProxyDownloadActionResult(HttpWebResponse response, string fileName) :
			base(response)
		{
			_fileName = fileName;
		}

		public string ContentType { get; set; }

		/// <summary>
		/// Runs after the base version, so a non-blank ContentType replaces the upstream one.
		/// </summary>
		protected override void RegisterHeaders(HttpResponseBase response)
		{
			base.RegisterHeaders(response);

			if (!string.IsNullOrWhiteSpace(ContentType))
			{
				response.ContentType = ContentType;
			}
			if (!string.IsNullOrWhiteSpace(_fileName))
			{
				response.Headers["Content-Disposition"] = "attachment; filename=" + _fileName;
			}
		}
	}
}
