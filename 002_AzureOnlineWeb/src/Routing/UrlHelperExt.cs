/*
 * Keeps one AzureOnlineUrls per request in HttpContext.Items. Later calls in the same request
 * reuse the helper wrapped on the first call.
 */
using System.Web;
using System.Web.Mvc;

namespace Azure.Online.Web.Routing
{
	public static class UrlHelperExt
	{
		public static AzureOnlineUrls AzureOnline(this UrlHelper helper)
		{
			var context = HttpContext.Current;
			var urls = context.Items["azureonline.urls"] as AzureOnlineUrls;
			if (urls == null)
			{
				urls = new AzureOnlineUrls(helper);
				context.Items["azureonline.urls"] = urls;
			}
			return urls;
		}
	}
}
