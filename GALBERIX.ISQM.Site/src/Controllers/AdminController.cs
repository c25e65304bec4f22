/*
 * Serves the admin pages of the site. Each action is gated by a MinimumRole attribute and reads
 * the current user's role from HttpContext.Items under "CurrentUserRole", so an earlier step of
 * the request must have stored it there. The action then asks the navigation service for the menu
 * for that role and passes the menu list as the view's model.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using GALBERIX.ISQM.Site.Services;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Domain;
using System;
using GALBERIX.ISQM.Core.Resources;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using GALBERIX.ISQM.Site.Models;
using Microsoft.AspNetCore.Authorization;

namespace GALBERIX.ISQM.Site.Controllers
{
	/// <summary>
	/// Admin pages. Each action only renders its view with the menu, passing "Admin" as the active
	/// label.
	/// </summary>
	[Authorize]
	[ApiExplorerSettings(IgnoreApi = true)]
	public class AdminController : Controller
	{
		/// <summary>
		/// Set once by the constructor from dependency injection. It is the only collaborator, and
		/// each action uses it.
		/// </summary>
		private readonly INavigationService _navigationService;

		public AdminController(INavigationService navigationService)
		{
			_navigationService = navigationService;
		}

		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> SystemRoles()
		{
			// The role must already be in HttpContext.Items. Casting a missing entry to Roles
			// throws NullReferenceException.
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			// The cast yields a non-nullable role, so the navigation service's early return for a
			// null role never applies here.
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			// With no view name given, MVC looks up the view by the action's name.
			return View(navItems);
		}

		/// <summary>
		/// Branding has a different minimum role, ApplicationAdministrator, from the other admin pages.
		/// </summary>
		[MinimumRole(Roles.ApplicationAdministrator)]
		public async Task<IActionResult> Branding()
		{
			// The Admin menu entry is added only when the role passes the SystemAdministrator
			// check, so whether it appears here depends on how ApplicationAdministrator compares
			// with that role.
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);

		}

		/// <summary>
		/// The Admin menu entry links to /admin/evaluationperiods. Routing matches it to this
		/// action regardless of letter case.
		/// </summary>
		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> EvaluationPeriods()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> CreateEvaluationPeriod()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

		/// <summary>
		/// The id is bound from the route segment only. The view model holds just the menu.
		/// </summary>
		[MinimumRole(Roles.SystemAdministrator)]
		[Route("[controller]/[action]/{id}")]
		public async Task<IActionResult> EditEvaluationPeriod([FromRoute] Guid id)
		{
			// Only the role is read here. The view's model is the menu list, not a period.
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> UploadItems()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> AuditLog()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> Defaults()
		{
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

		
		[MinimumRole(Roles.SystemAdministrator)]
		public async Task<IActionResult> Export()
		{
			// Like every other action here, the model is only the menu list, not any export data.
			var role = (Roles)HttpContext.Items["CurrentUserRole"];
			var navItems = await _navigationService.GetDefaultNavItems(active: "Admin", role: role);
			return View(navItems);
		}

	}
}
