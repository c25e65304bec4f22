/*
 * Renders the forbidden page with whatever navigation the user may still see, and still renders it
 * when resolving the role fails.
 */
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;

namespace GALBERIX.ISQM.Site.Controllers
{
	[Authorize]
	public class ForbiddenController : Controller
	{
		private readonly INavigationService _navigationService;
		private readonly IUserService _userService;
		private readonly IApplicationPermissionService _applicationPermissionService;
		public ForbiddenController(INavigationService navigationService, IUserService userService, IApplicationPermissionService applicationPermissionService)
		{
			_navigationService = navigationService;
			_userService = userService;
			_applicationPermissionService = applicationPermissionService;
		}

		public IActionResult Index()
		{
			try
			{
				// Uses the role the request already carries; otherwise it looks up the current
				// user's permission, blocking on each task's Result.
				var role = HttpContext.Items.ContainsKey("CurrentUserRole") ? (Domain.Roles)HttpContext.Items["CurrentUserRole"] : _applicationPermissionService.GetApplicationPermissionByUserId(_userService.GetCurrentUser().Result.UserID).Result.Role;
				var navItems = _navigationService.GetDefaultNavItems(active: "Overview", role: role).Result;
				return View(navItems);
			}
			catch (Exception)
			{
				// Any failure above lands here, and a null role yields an empty navigation list,
				// so the page shows no menu.
				var navItems = _navigationService.GetDefaultNavItems(active: "Overview", role: null).Result;
				return View(navItems);
			}
		}
	}
}
