using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Azure.Online.Proxy.Server;
using Azure.Online.Web.Utils;

namespace Azure.Online.Proxy
{
    /// <summary>
    /// Relays a client's request to the storage service named
    /// in its x-azure-online-url header, as the web site's
    /// ProxyController does, and passes the answer back
    /// </summary>
    public static class ProxyRelay
    {
        /// <summary>
        /// The request headers that are copied unchanged
        /// </summary>
        private static readonly HashSet<string> CopiedHeaders = new HashSet<string>(
            new[] { "Accept-Charset", "Authorization", "DataServiceVersion", "MaxDataServiceVersion", "ETag", "If-Match" },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Relays one request and writes the answer
        /// </summary>
        /// <param name="context">The client's request and response</param>
        public static void Process(HttpServerContext context)
        {
            HttpServerRequest request = context.Request;

            // create the request to the target, with the client's verb
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(request.Headers["x-azure-online-url"]);
            webRequest.Method = request.Verb;

            // the date, content type and length come in their own headers
            string date = request.Headers["x-azure-online-date"];
            string contentType = request.Headers["x-azure-online-content-type"];
            string contentLength = request.Headers["x-azure-online-content-length"];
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
                webRequest.ContentLength = long.Parse(contentLength);
            }

            // copy Accept, the listed headers and each x-ms- header
            webRequest.Accept = request.Headers["Accept"];
            foreach (string key in request.Headers.Keys)
            {
                if (CopiedHeaders.Contains(key) || key.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                {
                    webRequest.Headers[key] = request.Headers[key];
                }
            }

            // send the client's body when a content length is set
            if (webRequest.ContentLength >= 0)
            {
                using (Stream outStream = webRequest.GetRequestStream())
                {
                    StreamUtils.CopyStream(request.InputStream, outStream);
                }
            }

            // get the answer; a protocol error's answer passes through
            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
            {
                webResponse = (HttpWebResponse)ex.Response;
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                // a host that does not resolve is not found, with an empty body
                context.Response.StatusCode = 404;
                context.Response.StatusDescription = "Not Found";
                context.Response.Headers["Connection"] = "close";
                context.Response.ContentLength = 0;
                context.Response.OutputStream.Close();
                return;
            }

            // pass the answer back, then close it
            using (webResponse)
            {
                Answer(context.Response, webResponse);
            }
        }

        /// <summary>
        /// Writes the status, the upstream's Content-Type and x-ms- headers,
        /// and its body with its length, or chunked when it has none
        /// </summary>
        private static void Answer(HttpServerResponse response, HttpWebResponse webResponse)
        {
            // the upstream's status line
            response.StatusCode = (int)webResponse.StatusCode;
            response.StatusDescription = webResponse.StatusDescription;
            response.Headers["Connection"] = "close";

            // copy the content type and each x-ms- header
            if (!string.IsNullOrEmpty(webResponse.ContentType))
            {
                response.Headers["Content-Type"] = webResponse.ContentType;
            }
            foreach (string key in webResponse.Headers.Keys)
            {
                if (key.StartsWith("x-ms-"))
                {
                    response.Headers[key] = webResponse.Headers[key];
                }
            }

            // send the body with its length, or chunked when it has none
            if (webResponse.ContentLength >= 0)
            {
                response.ContentLength = webResponse.ContentLength;
            }
            else
            {
                response.SendChunked = true;
            }
            using (Stream outStream = response.OutputStream)
            {
                StreamUtils.CopyStream(webResponse.GetResponseStream(), outStream);
            }
        }
    }
}
