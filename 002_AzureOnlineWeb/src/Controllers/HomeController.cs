/*
 * Returns the default view for Index, which is what the Default route resolves to.
 */
using System.Web.Mvc;

namespace Azure.Online.Web.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
