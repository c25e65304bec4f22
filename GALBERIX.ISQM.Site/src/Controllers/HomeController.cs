/*
 * Serves the license, error, home index, notifications and per-period overview pages, and starts a
 * fresh sign-in when asked to re-authenticate. Index, Notifications and Overview read the caller's
 * role from HttpContext.Items under CurrentUserRole, ask INavigationService for the default menu
 * of a named section and that role, and pass the menu to the view as its model. Error rebuilds an
 * exception model from HTML-encoded query values. ReAuthenticate checks its redirect target with
 * IsLocalRedirect before it issues a challenge.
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
using System.Diagnostics;
using System.Threading.Tasks;
using System.Web;

namespace GALBERIX.ISQM.Site.Controllers
{
    /// <summary>
    /// Kept out of the API description so these page actions stay out of Swagger; [Authorize]
    /// applies to every action in the class.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    public class HomeController : Controller
    {
        /// <summary>
        /// Builds the navigation menu used as the model by the role-gated pages.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Constructor: Home Controller
        /// </summary>
        /// <param name="navigationService"></param>
        public HomeController(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// General License
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> License()
        {
            //// Return 
            return View();
        }

        /// <summary>
        /// Generic Error Handling
        /// </summary>
        /// <param name="message"></param>
        /// <param name="stackTrace"></param>
        /// <param name="returnURL"></param>
        /// <returns></returns>
        public async Task<IActionResult> Error(string message, string stackTrace, string returnURL)
        {
            // Each value is HTML-decoded before it reaches the model, so an encoded query value
            // such as &lt;b&gt; arrives as <b>. A parameter left out binds as null, and HtmlDecode
            // passes null through.
            ParsedException parsedException = new ParsedException
                                                  {
                                                      Message = HttpUtility.HtmlDecode(
                                                          message
                                                          ),
                                                      StackTrace = HttpUtility.HtmlDecode(
                                                          stackTrace
                                                          ),
                                                      ReturnURL = 
                                                          HttpUtility.HtmlDecode(
                                                              returnURL
                                                              )
                                                  };
            //// Return 
            return View(parsedException);
        }

        /// <summary>
        /// Index
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> Index()
        {
            // An unboxing cast; it needs a Roles value stored under CurrentUserRole and throws
            // rather than yielding a default role when none is there.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            // Asks for the Overview section menu. Notifications uses the same section name, while
            // the per-period Overview action asks for Admin.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Overview",
                                                role);

            // Report readers have no overview page and are sent to reports; the nav items built above are
            // discarded in that case.
            if (role.Equals(Roles.ReportReader)) return Redirect("/reports");
            //// Return 
            return View(navItems);
       }


        /// <summary>
        /// Notifications
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> Notifications()
        {
            // Reads the role with a direct cast like Index, with no fallback lookup of the kind
            // NotificationController.Index performs.
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // Builds the same Overview menu as Index, but without the redirect, so a ReportReader
            // is shown this page instead of being sent to /reports.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Overview",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Triggers the re-authentication when the token has timed out
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="redirectUrl"></param>
        /// <returns></returns>
        [Route("reauthenticate/{scheme}")]
        [ResponseCache(Location = ResponseCacheLocation.None,
            NoStore = true, Duration = 0)]
        public IActionResult ReAuthenticate([FromRoute]
            string scheme, [FromQuery]
            string redirectUrl)
        {
            // A missing scheme falls back to the name OpenIdConnect. Challenge fails unless a
            // scheme by that name is registered.
            if (scheme == null) scheme = "OpenIdConnect";
            if (String.IsNullOrEmpty(redirectUrl) || !IsLocalRedirect(redirectUrl)) redirectUrl = Url.Content("~/");
            //// Challenge
            return Challenge(new Microsoft.AspNetCore.Authentication.AuthenticationProperties
            {
                RedirectUri = redirectUrl
            },
            scheme);
        }

        /// <summary>
        /// True for a URL that Url.IsLocalUrl accepts, or for an absolute http or https URL whose
        /// authority equals the request host, compared case-insensitively.
        /// </summary>
        private bool IsLocalRedirect(string url)
        {
            // Relative paths such as /reports or ~/reports are accepted here without building a
            // Uri.
            if (Url.IsLocalUrl(url)) return true;
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                   && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                   && string.Equals(uri.Authority, Request.Host.Value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Overview
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        [Route("[controller]/EvaluationPeriod/{evaluationPeriodID}/[action]")]
        public async Task<IActionResult> Overview([FromRoute] Guid evaluationPeriodID)
        {
            // Reached as Home/EvaluationPeriod/{evaluationPeriodID}/Overview, following the route
            // template on this action.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            // Requests the Admin section menu, not the Overview menu used by Index and
            // Notifications.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Admin", role
                                                );

            //// Return 
            return View(navItems);
        }

    }
}
