/*
 * Holds a prepared outgoing request and its attachment name between RegisterDownload and
 * ExecuteDownload.
 */
using System.Net;

namespace Azure.Online.Web.Models.Proxy
{
	public class DownloadRequest
	{
		public HttpWebRequest WebRequest;
		public string FileName;
	}
}
