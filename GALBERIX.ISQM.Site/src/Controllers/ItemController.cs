/*
 * Serves the item pages for viewing, searching, editing and creating items. Every action reads the
 * role stored under CurrentUserRole, requests the Items section menu from INavigationService, and
 * returns its view with that menu as the model. The item type, item ID and evaluation period bound
 * from the URL do not change the menu that is built.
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
    /// Kept out of the API description, and [Authorize] requires a signed-in user for every action.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    public class ItemController : Controller
    {
        /// <summary>
        /// The only dependency; it supplies the menu that each action returns as its view model.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Constructor: Item Controller
        /// </summary>
        /// <param name="navigationService"></param>
        public ItemController(
            INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        
        /// <summary>
        /// View
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.Reader)]
        public async Task<IActionResult> View([FromQuery] ItemType itemType, [FromQuery] Guid itemID)
        {
            // A direct cast, so this line throws when no role was stored for the request.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            // View, Search and Edit all build the same Items menu for the role.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Items",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Search
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.Reader)]
        public async Task<IActionResult> Search()
        {
            // Search is open to Reader and above, while Create below requires ItemOwner.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Items",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Edit
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.Reader)]
        public async Task<IActionResult> Edit([FromQuery] ItemType itemType, [FromQuery] Guid itemID)
        {
            // Edit carries the same Reader minimum as View, so both pages are gated alike.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Items",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ItemOwner)]
        [Route("[controller]/EvaluationPeriod/{evaluationPeriodID}/[action]")]
        public async Task<IActionResult> Create([FromRoute] Guid evaluationPeriodID, [FromQuery] ItemType itemType)
        {
            // The route template makes the URL Item/EvaluationPeriod/{evaluationPeriodID}/Create,
            // with the item type taken from the query string.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Items",
                                                role);

            //// Return 
            return View(navItems);
        }

    }
}
