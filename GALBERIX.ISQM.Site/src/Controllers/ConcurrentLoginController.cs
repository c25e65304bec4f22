/*
 * Shows a plain page with no model to signed-in users; the Authorize attribute turns away
 * anonymous requests before Index runs.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace GALBERIX.ISQM.Site.Controllers
{
    [Authorize]
    public class ConcurrentLoginController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
