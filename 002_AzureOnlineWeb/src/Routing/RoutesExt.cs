/*
 * Adds route mapping helpers that take the controller name from a type parameter and can limit a
 * route to one HTTP verb.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace Azure.Online.Web.Routing
{
	public static class RoutesExt
	{
		public static void MapHttpRoute<T>(this HttpRouteCollection routes, string name, string url, object defaults = null, object constraints = null, string httpVerb = null)
			where T: ApiController
		{
			var defaultsExt = new RouteValueDictionary(defaults);
			var t = typeof(T);
			// For example, ProxyController becomes "Proxy". Replace removes every occurrence of
			// "Controller" in the type name.
			defaultsExt["controller"] = t.Name.Replace("Controller", string.Empty);
			if (!string.IsNullOrWhiteSpace(httpVerb))
			{
				var constraintsEx = new RouteValueDictionary(constraints);
				// Adds the verb constraint under "httpMethod" and keeps any constraints the caller
				// passed in.
				constraintsEx["httpMethod"] = new HttpMethodConstraint(httpVerb);
				constraints = constraintsEx;
			}
			// Web API routes get the "api/" prefix.
			routes.MapHttpRoute(name, "api/" + url, defaultsExt, constraints);
		}

		public static void MapWebRoute<T>(this RouteCollection routes, string name, string url, object defaults = null, object constraints = null, string httpVerb = null)
			where T : Controller
		{
			var defaultsExt = new RouteValueDictionary(defaults);
			var t = typeof(T);
			defaultsExt["controller"] = t.Name.Replace("Controller", string.Empty);
			if (!string.IsNullOrWhiteSpace(httpVerb))
			{
				var constraintsEx = new RouteValueDictionary(constraints);
				constraintsEx["httpMethod"] = new HttpMethodConstraint(httpVerb);
				constraints = constraintsEx;
			}
			routes.MapRoute(name, url, defaultsExt, constraints);
		}
	}
}
