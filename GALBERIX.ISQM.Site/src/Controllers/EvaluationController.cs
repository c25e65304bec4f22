/*
 * Serves the evaluation pages. Every action requires at least the Reader role, reads the role
 * stored on the request, and renders its own view with navigation entries that name Evaluations as
 * the candidate active item. All six actions share this body and differ only in which view they
 * render.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Services;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers
{
	public class EvaluationController : Controller
	{
		private readonly INavigationService _navigationService;

		public EvaluationController(INavigationService navigationService)
		{
			_navigationService = navigationService;
		}

		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> Index()
		{
			// The cast unboxes a Roles value stored earlier in the request; if the key is missing,
			// unboxing null throws.
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems("Evaluations", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> Create()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems("Evaluations", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> Update()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems("Evaluations", role: role);
			return View(navItems);
		}

		/// <summary>
		/// This action takes no parameters, so the View(navItems) call below still binds to the
		/// base model overload and renders the view named after this action.
		/// </summary>
		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> View()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems("Evaluations", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> Component()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems("Evaluations", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.Reader)]
		public async Task<IActionResult> Result()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems("Evaluations", role: role);
			return View(navItems);
		}
	}
}
