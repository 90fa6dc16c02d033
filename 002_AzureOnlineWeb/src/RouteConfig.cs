/*
 * Maps a named api root, the proxy routes sent to ProxyController actions by HTTP verb, and two
 * download routes. The default controller/action/id route comes last. The four "proxy/" routes
 * share one URL and differ only in their verb constraint. Routes are tried in order, so the named
 * ones must come before Default.
 */
using System.Web.Mvc;
using System.Web.Routing;
using Azure.Online.Web.Controllers;
using Azure.Online.Web.Routing;

namespace Azure.Online.Web
{
	public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			routes.MapRoute(name: "api.root", url: "api", defaults: new { controller = "EmptyApi", action = "None" } );
			routes.MapWebRoute<ProxyController>(name: "proxy.get", url: "proxy/", defaults: new { action = "ExecuteGet" }, httpVerb: "GET");
			routes.MapWebRoute<ProxyController>(name: "proxy.put", url: "proxy/", defaults: new { action = "ExecutePut" }, httpVerb: "PUT");
			routes.MapWebRoute<ProxyController>(name: "proxy.post", url: "proxy/", defaults: new { action = "ExecutePost" }, httpVerb: "POST");
			routes.MapWebRoute<ProxyController>(name: "proxy.delete", url: "proxy/", defaults: new { action = "ExecuteDelete" }, httpVerb: "DELETE");
			// AzureOnlineUrls.DownloadFile builds its URLs from this route name.
			routes.MapWebRoute<ProxyController>(name: "proxy.download", url: "proxy-download/{id}", defaults: new { action = "ExecuteDownload" }, httpVerb: "GET");
			routes.MapWebRoute<ProxyController>(name: "proxy.download.new", url: "proxy/download/", defaults: new { action = "Download" }, httpVerb: "GET");

			routes.MapRoute(
				name: "Default",
				url: "{controller}/{action}/{id}",
				defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
