/*
 * Wraps an MVC UrlHelper to build site URLs from route names. Callers use methods such as
 * DownloadFile or ApiRoot instead of naming routes themselves. ToAction always targets the Default
 * route.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Azure.Online.Web.Routing
{
	public class SiteUrlHelper
	{
		protected readonly UrlHelper Helper;

		public SiteUrlHelper(UrlHelper helper)
		{
			Helper = helper;
		}

		protected string RouteUrl(string key, object routeValues = null)
		{
			return Helper.RouteUrl(key, routeValues);
		}

		protected string ToAction(string action, string controller)
		{
			return Helper.RouteUrl("Default", new { controller, action });
		}
	}

	public class AzureOnlineUrls : SiteUrlHelper
	{
		public AzureOnlineUrls(UrlHelper helper) : base(helper)
		{
		}

		public string ApiRoot()
		{
			return RouteUrl("api.root");
		}

		public string DownloadFile(string id)
		{
			// Fills {id} in proxy.download, so id "abc" gives "proxy-download/abc" under the
			// application root.
			return RouteUrl("proxy.download", new { id });
		}
	}
}
