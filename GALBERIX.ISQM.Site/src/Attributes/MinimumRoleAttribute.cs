/*
 * Before an action runs, this filter pulls services from the request's container, identifies the
 * current user, loads that user's application permission and compares its role with the minimum
 * role given to the constructor. It records the role in HttpContext.Items under "CurrentUserRole"
 * for later code in the same request. It signals failure only by throwing: an empty user ID gives
 * AuthenticationTimeoutException, and failures inside the permission check give
 * NotAuthorizedException or IdentityChallengeException.
 */
namespace GALBERIX.ISQM.Site.Attributes
{
    using Core.Exceptions;
    using Core.Extensions;
    using Core.Resources;
    using Core.Services.Identity;
    using Data;
    using Logic;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Defines the <see cref="MinimumRoleAttribute" />.
    /// </summary>
    public class MinimumRoleAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Defines the _minimumRole.
        /// </summary>
        private readonly GALBERIX.ISQM.Domain.Roles _minimumRole;

        /// <summary>
        /// Defines the TEXT_INVALID_ROLE_PERMISSIONS.
        /// </summary>
        private const string TEXT_INVALID_ROLE_PERMISSIONS = "TEXT_INVALID_ROLE_PERMISSIONS";


        /// <summary>
        /// Localizer key for a user whose application permission is marked deleted; it is formatted
        /// with that user's display name.
        /// </summary>
        private const string TEXT_USER_REMOVED_FROM_APP = "TEXT_USER_REMOVED_FROM_APP";

        /// <summary>
        /// Defines the TEXT_LOGIN_IDLE_ERROR.
        /// </summary>
        private const string TEXT_LOGIN_IDLE_ERROR = "TEXT_LOGIN_IDLE_ERROR";

        private const string TEXT_LOGIN_IDLE_ERROR_HOME = "TEXT_LOGIN_IDLE_ERROR_HOME";

        /// <summary>
        /// Initializes a new instance of the <see cref="MinimumRoleAttribute"/> class.
        /// </summary>
        /// <param name="minimumRole">The minimumRole<see cref="GALBERIX.ISQM.Domain.Roles"/>.</param>
        public MinimumRoleAttribute(GALBERIX.ISQM.Domain.Roles minimumRole)
        {
            // The minimum role is fixed per attribute use, such as Roles.Reader on the
            // UserItemController actions.
            _minimumRole = minimumRole;
        }

        /// <summary>
        /// The OnActionExecuting.
        /// </summary>
        /// <param name="context">The context<see cref="ActionExecutingContext"/>.</param>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var identityService = (IIdentityService)context.HttpContext.RequestServices.GetService(typeof(IIdentityService));
            var appPermissionService = (IApplicationPermissionService)context.HttpContext.RequestServices.GetService(typeof(IApplicationPermissionService));
            var env = (IWebHostEnvironment)context.HttpContext.RequestServices.GetService(typeof(IWebHostEnvironment));
            var userService = (IUserService)context.HttpContext.RequestServices.GetService(typeof(IUserService));
            IStringLocalizer<SharedTranslations> localizer = (IStringLocalizer<SharedTranslations>)context.HttpContext.RequestServices.GetService(typeof(IStringLocalizer<SharedTranslations>));

            // In local development the current user's permission is ensured first, blocking on
            // Wait, before any lookup runs.
            if (env.IsLocalDev()) appPermissionService.EnsureCurrentUserAppPermission().Wait();
            var userID = identityService.GetMyUserID().Result;
            // Guid.Empty means no user was identified; this throw is outside the try, so it is
            // never turned into IdentityChallengeException.
            if (userID.Equals(Guid.Empty)) throw new AuthenticationTimeoutException(localizer[TEXT_LOGIN_IDLE_ERROR_HOME]);
            try
            {
                var appPermission = appPermissionService.GetApplicationPermissionByUserId(userID).Result;

                if(appPermission.IsDeleted) throw new NotAuthorizedException(localizer[TEXT_USER_REMOVED_FROM_APP, appPermission.DisplayName.FormatUserDisplayNameToFirstNameLeads()]);
                // The role is stored before the minimum-role check, so it is set even when the
                // check below throws.
                context.HttpContext.Items["CurrentUserRole"] = appPermission.Role;

                // The comparison of the required and actual roles is left to
                // IUserService.AuthenticateMinimumRole.
                if (!userService.AuthenticateMinimumRole(this._minimumRole, appPermission.Role).Result) throw new NotAuthorizedException(localizer[TEXT_INVALID_ROLE_PERMISSIONS]);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                // Task.Result wraps service failures in AggregateException, so the inner-exception
                // chain is searched; these two kinds are rethrown as they are.
                if (e.GetAllInnerExceptions().Any(ex => ex is AzureIdentityUserWithNoPermissionsException)) throw e;
                if (e.GetAllInnerExceptions().Any(ex => ex is NotAuthorizedException)) throw e;
                // Any other failure in the try, such as a faulted permission lookup, becomes an
                // identity challenge.
                throw new IdentityChallengeException(localizer[TEXT_LOGIN_IDLE_ERROR]);
            }
        }
    }
}
