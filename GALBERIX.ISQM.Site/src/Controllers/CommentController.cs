/*
 * Renders the comments page, handing the view navigation entries built for the role stored on the
 * current request.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Services;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers
{
	public class CommentController : Controller
	{
		private readonly INavigationService _navigationService;

		public CommentController(INavigationService navigationService)
		{
			_navigationService = navigationService;
		}

		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> Index()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			// Comments becomes the active entry only if it exactly equals the localized comments
			// label.
			var navItems = await _navigationService.GetDefaultNavItems("Comments", role: role);
			return View(navItems);
		}
	}
}
