/*
 * This filter checks that the current user may act on the specific entity an action targets, not
 * just that the user holds a role. It takes the entity ID from the action's first argument and the
 * entity kind from that argument's short type name, then asks
 * IUserService.HasEntityUserPermission. A denial or an exception in that check does not throw; it
 * redirects to /Forbidden. The user's role is also stored under "CurrentUserRole".
 */
namespace GALBERIX.ISQM.Site.Attributes
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Core.Exceptions;
    using Core.Extensions;
    using Core.Resources;
    using Core.Services.Identity;
    using Data;
    using Logic;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Controllers;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.Extensions.Localization;

    /// <summary>
    /// Defines the <see cref="RequiredRoleAttribute" />.
    /// </summary>
    public class RequiredRoleAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Defines the TEXT_INVALID_ROLE_PERMISSIONS.
        /// </summary>
        private const string TEXT_INVALID_ROLE_PERMISSIONS = "TEXT_INVALID_ROLE_PERMISSIONS";

        /// <summary>
        /// The OnActionExecuting.
        /// </summary>
        /// <param name="context">The context<see cref="ActionExecutingContext"/>.</param>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var identityService = (IIdentityService)context.HttpContext.RequestServices.GetService(typeof(IIdentityService));
            var userService = (IUserService)context.HttpContext.RequestServices.GetService(typeof(IUserService));
            IStringLocalizer<SharedTranslations> localizer = (IStringLocalizer<SharedTranslations>)context.HttpContext.RequestServices.GetService(typeof(IStringLocalizer<SharedTranslations>));
            var appPermissionService = (IApplicationPermissionService)context.HttpContext.RequestServices.GetService(typeof(IApplicationPermissionService));
            Guid userID = identityService.GetMyUserID().Result;
            // The action's first argument is either the entity request object with an ID property
            // or the item's Guid itself (delete routes); with no arguments First throws.
            var id = context.ActionArguments.First().Value;
            // A Guid argument is the ID itself; otherwise its "ID" property is read and converted
            // to a Guid.
            var uID = id is Guid guid ? guid : id.GetPropertyValueByName("ID").ToGuid();
            // The type name is cut at the last dot, so System.Guid gives "Guid", and a request
            // type in namespace N gives its bare class name.
            var className = id.GetType().ToString().Split('.').Last();

            // This lookup is outside the try, so its failures propagate as exceptions instead of
            // redirecting.
            var appPermission = appPermissionService.GetApplicationPermissionByUserId(userID).Result;

            // The role is stored before the entity check, so it is set even when the request is
            // redirected.
            context.HttpContext.Items["CurrentUserRole"] = appPermission.Role;

            try
            {
                if (!userService.HasEntityUserPermission(uID, userID, className).Result) throw new NotAuthorizedException(localizer[TEXT_INVALID_ROLE_PERMISSIONS]);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                // Setting Result short-circuits the filter pipeline, so the action does not run
                // and the caller is redirected to /Forbidden.
                context.Result = new RedirectResult("/Forbidden");
            }
        }
    }
}
