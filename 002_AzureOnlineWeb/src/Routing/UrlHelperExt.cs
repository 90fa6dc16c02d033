using System.Web;
using System.Web.Mvc;

namespace Azure.Online.Web.Routing
{
	public static class UrlHelperExt
	{
		public static AzureOnlineUrls AzureOnline(this UrlHelper helper)
		{
			var req = HttpContext.Current;
			var urls = req.Items["azureonline.urls"] as AzureOnlineUrls;
			if (urls == null)
			{
				urls = new AzureOnlineUrls(helper);
				req.Items["azureonline.urls"] = urls;
			}
			return urls;
		}
	}
}
