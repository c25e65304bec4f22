/*
 * Returns status 200 with the body Ok from Index and declares no authorization attribute of its
 * own; its settings attribute keeps it out of API explorer descriptions.
 */
using GALBERIX.ISQM.Site.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class HealthController : Controller
    {
        private INavigationService _navigationService;

        public HealthController(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task<IActionResult> Index()
        {
            return new OkObjectResult("Ok");
        }
    }
}
