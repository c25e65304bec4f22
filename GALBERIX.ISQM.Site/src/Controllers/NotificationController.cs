/*
 * Serves the notifications page and builds its menu under a localized section title. Unlike the
 * other page controllers, Index has no MinimumRole gate, so it finds the role itself. It uses
 * CurrentUserRole when that key is present, and otherwise looks up the current user's application
 * permission. If anything on that path fails, the error is traced and the page is still returned,
 * with a menu built without a role.
 */
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Models;
using GALBERIX.ISQM.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers
{
    [Authorize]
    public class NotificationController : Controller
    {
        private readonly INavigationService _navigationService;
        private readonly IUserService _userService;
        /// <summary>
        /// Used only when the request holds no stored role, to read the role from the current
        /// user's permission record.
        /// </summary>
        private readonly IApplicationPermissionService _applicationPermissionService;
        private readonly IStringLocalizer<SharedTranslations> _localizer;

        /// <summary>
        /// Resource key for the section title. The localizer returns the translated text, or the
        /// key itself when no translation exists.
        /// </summary>
        private const string TEXT_NOTIFICATIONS = "TEXT_NOTIFICATIONS";

        /// <summary>
        /// Contructor: Notification Controller
        /// </summary>
        /// <param name="navigationService">Navigation Service</param>
        /// <param name="userService">User Service</param>
        /// <param name="localizer">Localizer</param>
        public NotificationController(
            INavigationService navigationService,
            IUserService userService,
            IApplicationPermissionService applicationPermissionService,
            IStringLocalizer<SharedTranslations> localizer)
        {
            _navigationService = navigationService;
            _userService = userService;
            _applicationPermissionService = applicationPermissionService;
            _localizer = localizer;
        }

        
        /// <summary>
        /// Index
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> Index()
        {
            try
            {

                Roles role;
                // The fallback blocks on two calls in turn: the UserID of the current user feeds
                // the permission lookup, and that record's Role is used.
                role = HttpContext.Items.ContainsKey("CurrentUserRole") ?
                    (Roles)HttpContext.Items["CurrentUserRole"]:
                    _applicationPermissionService.GetApplicationPermissionByUserId(_userService.GetCurrentUser().Result.UserID).Result.Role;

                IEnumerable<NavItem> navItems = _navigationService.GetDefaultNavItems(
                                            _localizer[TEXT_NOTIFICATIONS],
                                            role).Result;

                //// Return 
                return View(navItems);

            }
            catch (Exception e)
            {
                // Failures from the role lookup or the menu call land here. Blocking on .Result
                // wraps a task's failure in an AggregateException, and that is what gets traced.
                Trace.WriteLine(e);
                // Calls the overload without a role, so the page still renders with that
                // overload's default menu.
                IEnumerable<NavItem> navItems = _navigationService.GetDefaultNavItems(
                                            _localizer[TEXT_NOTIFICATIONS]).Result;

                //// Return 
                return View(navItems);
            }

        }
    }
}
