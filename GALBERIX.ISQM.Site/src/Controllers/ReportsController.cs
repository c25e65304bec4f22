/*
 * Serves the report pages: an index plus pages for the risk heat map, risk response matrix,
 * objectives, findings and deficiencies, requirements, responses and test status. Every action is
 * marked MinimumRole(Roles.ReportReader), reads the role stored under CurrentUserRole and returns
 * its view with the Reports section menu as the model. The pages therefore differ only in which
 * view they render.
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
    /// Carries no [Authorize] or ApiExplorerSettings attribute, so the MinimumRole attribute on
    /// each action is the only gate shown here.
    /// </summary>
    public class ReportsController : Controller
    {
        /// <summary>
        /// Supplies the Reports menu that every action returns as its model.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Constructor: Reports Controller
        /// </summary>
        /// <param name="navigationService"></param>
        public ReportsController(
            INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        
        /// <summary>
        /// Index
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> Index()
        {
            // An unboxing cast that throws when no role was stored for the request, before any
            // menu is built.
            Roles role = (Roles) HttpContext.Items["CurrentUserRole"];
            // HomeController.Index redirects report readers to /reports; this is the index page
            // among the report actions.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }
       
        /// <summary>
        /// Index: Risk Heat Map
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> RiskHeatMap()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // View() with no name resolves to the view named after the action, here RiskHeatMap.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Index: Risk Response Matrix
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> RiskResponseMatrix()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // Same steps as Index; the RiskResponseMatrix view is picked by action name.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Index: Objectives
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> Objectives()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // Same steps as Index; only the view, Objectives, differs.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Index: Findings And Deficiences
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> FindingsDeficiencies()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // The view is found by the action name FindingsDeficiencies, so renaming the method
            // also changes which view is looked up.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Index: Requirements
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> Requirements()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // Same Reports menu; the view rendered is Requirements.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }

        /// <summary>
        /// Index: Responses
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> Responses()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // Same Reports menu; the view rendered is Responses.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }
        /// <summary>
        /// Screen : Test Status View
        /// </summary>
        /// <returns></returns>
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> TestStatusView()
        {
            Roles role = (Roles)HttpContext.Items["CurrentUserRole"];
            // Same Reports menu; the view rendered is TestStatusView.
            IEnumerable<NavItem> navItems = await _navigationService.GetDefaultNavItems(
                                                "Reports",
                                                role);

            //// Return 
            return View(navItems);
        }

    }
}
