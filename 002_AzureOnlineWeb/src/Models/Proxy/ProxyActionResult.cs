/*
 * Writes a storage host's response back to the client. It sends the status code and description,
 * the content type, every header starting with "x-ms-", and then the body. With AcceptBase64, the
 * whole body is sent as a Base64 string and Content-Length is recomputed. Otherwise the body is
 * streamed and the upstream Content-Length is copied. Subclasses extend RegisterHeaders.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Azure.Online.Web.Utils;
using System.Net.Sockets;

namespace Azure.Online.Web.Models.Proxy
{
	public class ProxyActionResult : ActionResult
	{
		private readonly HttpWebResponse _response;

		public ProxyActionResult(HttpWebResponse response)
		{
			_response = response;
		}

		public bool AcceptBase64 { get; set; }

		public override void ExecuteResult(ControllerContext context)
		{
			var response = context.HttpContext.Response;

			response.StatusCode = (int) _response.StatusCode;
			response.StatusDescription = _response.StatusDescription;

			RegisterHeaders(response);

			var inStream = _response.GetResponseStream();

			// The whole body is buffered in memory before encoding. For example, 3 bytes become 4
			// Base64 characters, so Content-Length is 4.
			if (AcceptBase64)
			{
				var memoryStream = new System.IO.MemoryStream();
				inStream.CopyTo(memoryStream);
				var bytes = memoryStream.ToArray();
				var base64 = Convert.ToBase64String(bytes);
				var base64Bytes = System.Text.Encoding.UTF8.GetBytes(base64);
                response.Headers["Content-Length"] = base64Bytes.Length.ToString();
				response.OutputStream.Write(base64Bytes, 0, base64Bytes.Length);
			}
			else
			{
                CopyHeader(response, "Content-Length");
				StreamUtils.CopyStream(inStream, response.OutputStream);
			}
			// Closes the upstream response once the body has been written.
			_response.Close();
		}

		protected virtual void RegisterHeaders(HttpResponseBase response)
		{
			response.ContentType = _response.ContentType;

			foreach (var headerKey in _response.Headers.Keys.Cast<string>())
			{
				if (headerKey.StartsWith("x-ms-"))
				{
					CopyHeader(response, headerKey);
				}
			}
		}

		/// <summary>
		/// Skips headers whose upstream value is missing or empty.
		/// </summary>
		private void CopyHeader(HttpResponseBase response, string headerName)
		{
			var headerValue = _response.Headers[headerName];
			if (!string.IsNullOrEmpty(headerValue))
			{
				response.Headers[headerName] = headerValue;
			}
		}
	}
}
