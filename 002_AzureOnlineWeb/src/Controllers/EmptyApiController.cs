/*
 * An MVC controller whose None action answers with an empty body.
 */
using System.Web.Mvc;

namespace Azure.Online.Web.Controllers
{
	public class EmptyApiController : Controller
	{
		public ActionResult None()
		{
			return new EmptyResult();
		}
	}
}
