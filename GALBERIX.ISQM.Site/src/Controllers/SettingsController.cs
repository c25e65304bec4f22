/*
 * Serves the branding settings page for application administrators. It builds the navigation menu
 * for the caller's stored role and passes it to the view as the model.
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
    /// Kept out of the API description, and [Authorize] keeps anonymous users out.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    public class SettingsController : Controller
    {
        /// <summary>
        /// The only dependency; it supplies the menu for the single action.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Constructor: Settings Controller
        /// </summary>
        /// <param name="navigationService"></param>
        public SettingsController(
            INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        
        /// <summary>
        /// Branding
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ApplicationAdministrator)]
        public async Task<IActionResult> Branding()
        {
            // ApplicationAdministrator only; the cast relies on MinimumRole having set the role first.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            // Passes string.Empty as the section name, where other pages pass names such as
            // Reports or Items.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                string.Empty,
                                                role);

            //// Return 
            return View(navItems);
        }

    }
}
