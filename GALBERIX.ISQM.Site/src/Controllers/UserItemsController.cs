/*
 * Serves the My Items page. For a caller who meets the Reader minimum, it builds the navigation
 * menu for the stored role under the section name My Items and renders the Index view with it.
 */
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Models;
using GALBERIX.ISQM.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers
{
    /// <summary>
    /// Carries no [Authorize] attribute, so the Reader minimum on Index is the only gate shown
    /// here.
    /// </summary>
    public class UserItemsController : Controller
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Constructor: My Items Controller
        /// </summary>
        /// <param name="navigationService"></param>
        public UserItemsController(
            INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        
        /// <summary>
        /// Index
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.Reader)]
        public async Task<IActionResult> Index()
        {
            // A direct cast; it throws when no role was stored under CurrentUserRole.
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // The section name is the literal text My Items, whereas NotificationController passes
            // a localized title.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "My Items",
                                                role);

            //// Return 
            return View(navItems);
        }

    }
}
