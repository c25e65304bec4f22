/*
 * Builds the ordered side navigation for a role: Overview, My items, Items, Comments,
 * Notifications, Reports, Evaluations and Admin. Each entry appears only when the user service
 * confirms the role meets that entry's minimum. Labels come from localizers, and the caller's
 * active string is compared with each label to choose a purple or grey icon and, at the end, to
 * set IsActive. A null role yields an empty list.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Filters;
using GALBERIX.ISQM.Site.Models;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Services
{
	public class NavigationService : INavigationService
	{
		private readonly IStringLocalizer<NavigationService> _localizer;
		private readonly IStringLocalizer<SharedTranslations> _sharedLocalizer;
		private readonly IUserService _userService;
		private const string TEXT_OVERVIEW = "TEXT_OVERVIEW";
		private const string TEXT_EVALUATIONS = "TEXT_EVALUATIONS";
		private const string TEXT_ITEMS = "TEXT_ITEMS";
		private const string TEXT_REPORTS = "TEXT_REPORTS";
		private const string TEXT_MY_ITEMS = "TEXT_MY_ITEMS";
		private const string TEXT_COMMENTS = "TEXT_COMMENTS";
		private const string TEXT_ADMIN = "TEXT_ADMIN";
		private const string TEXT_NOTIFICATIONS = "TEXT_NOTIFICATIONS";

		public NavigationService(IStringLocalizer<NavigationService> localizer, IUserService userService, IStringLocalizer<SharedTranslations> sharedLocalizer)
		{
			_localizer = localizer;
			_userService = userService;
			_sharedLocalizer = sharedLocalizer;
		}

		/// <summary>
		/// Active must equal a localized label exactly, using ordinal case-sensitive comparison;
		/// for example, a caller passing Evaluations matches only while TEXT_EVALUATIONS localizes
		/// to that same string.
		/// </summary>
		public async Task<IEnumerable<NavItem>> GetDefaultNavItems(string active, Roles? role)
		{
			List<NavItem> navItems = new List<NavItem>();
			if (role.IsNull())
				return navItems;

			// Each check blocks on the user service task's Result, so this method does all its
			// work synchronously even though it is declared async.
			if (_userService.AuthenticateMinimumRole(Roles.Reader, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_OVERVIEW],
					IconURL = active == _localizer[TEXT_OVERVIEW] ? "/images/icon-overview-purple.svg" : "/images/icon-overview-grey.svg",
					Href = "/"
				});
			}
			if (_userService.AuthenticateMinimumRole(Roles.Reader, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_MY_ITEMS],
					IconURL = active == _localizer[TEXT_MY_ITEMS] ? "/images/icon-items-purple.svg" : "/images/icon-items-grey.svg",
					Href = "/UserItems"
				});
			}

			if (_userService.AuthenticateMinimumRole(Roles.Reader, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_ITEMS],
					IconURL = active == _localizer[TEXT_ITEMS] ? "/images/icon-items-purple.svg" : "/images/icon-items-grey.svg",
					Href = "/item/search"
				});
			}

			if (_userService.AuthenticateMinimumRole(Roles.Reader, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_COMMENTS],
					IconURL = active == _localizer[TEXT_COMMENTS] ? "/images/icon-comments-purple.svg" : "/images/icon-comments-grey.svg",
					Href = "/comment"
				});
			}

			// Notifications takes its label from the shared localizer, so whether it matches
			// active depends on that resource rather than on this service's own.
			if (_userService.AuthenticateMinimumRole(Roles.Reader, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _sharedLocalizer[TEXT_NOTIFICATIONS],
					IconURL = active == _sharedLocalizer[TEXT_NOTIFICATIONS] ? "/images/icon-bell-purple.svg" : "/images/icon-bell-grey.svg",
					Href = "/notification"
				});
			}

			// Reports appears only for roles meeting ReportReader, a separate minimum from the
			// Reader checks around it.
			if (_userService.AuthenticateMinimumRole(Roles.ReportReader, role.Value).Result)
			{
				// A role exactly equal to ReportReader always gets Reports marked active,
				// overriding the caller's value. Other roles that pass the check keep the caller's
				// value.
				active = role.Value == Roles.ReportReader ? _localizer[TEXT_REPORTS] : active;
				// Because active may have been reassigned just above, this icon, later icons and
				// the final loop all compare against the Reports label.
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_REPORTS],
					IconURL = active == _localizer[TEXT_REPORTS] ? "/images/icon-reports-purple.svg" : "/images/icon-reports-grey.svg",
					Href = "/reports"
				});
			}

			if (_userService.AuthenticateMinimumRole(Roles.Reader, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_EVALUATIONS],
					IconURL = active == _localizer[TEXT_EVALUATIONS] ? "/images/icon-evaluation-purple.svg" : "/images/icon-evaluation-grey.svg",
					Href = "/evaluation"
				});
			}

			// Admin requires SystemAdministrator and links straight to the evaluation periods
			// page.
			if (_userService.AuthenticateMinimumRole(Roles.SystemAdministrator, role.Value).Result)
			{
				navItems.Add(new NavItem()
				{
					Text = _localizer[TEXT_ADMIN],
					IconURL = active == _localizer[TEXT_ADMIN] ? "/images/icon-admin-purple.svg" : "/images/icon-admin-grey.svg",
					Href = "/admin/evaluationperiods"
				});
			}

			foreach (var item in navItems)
			{
				// This runs after every item has been added, so it sees any ReportReader override.
				// For example, a ReportReader whose caller passed the Overview label, if that role
				// passes the Reader check, gets a purple Overview icon while only Reports is
				// marked active.
				item.IsActive = item.Text == active;
			}

			return navItems;
		}
	}
}
