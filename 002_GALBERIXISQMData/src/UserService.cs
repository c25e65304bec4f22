using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Combines role level with per-item links to decide whether the current or given user may act
    /// on an item.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly IIdentityService _identityService;
        private readonly IUserPermissionRepository _userPermissionRepository;
        private readonly IApplicationPermissionRepository _applicationPermissionRepository;

        public UserService(IIdentityService identityService
            , IUserPermissionRepository userPermissionRepository
            , IApplicationPermissionRepository applicationPermissionRepository)
        {
            _identityService = identityService;
            _userPermissionRepository = userPermissionRepository;
            _applicationPermissionRepository = applicationPermissionRepository;
        }

        /// <summary>
        /// The checks run from cheapest to most specific. Role checks come first, so users at
        /// CONTRIBUTOR level or above never reach the per-item query. Only users below that level
        /// depend on owning, being assigned to or having created the item.
        /// </summary>
        public async Task<bool> HasEntityUserPermission(Guid entityID, Guid? currentUserID = null, string entityType = "")
        {
            // When no user ID is passed, the signed-in user is used. In that case, GetCurrentUser
            // throws NotAuthorizedException for a deleted user before any permission is checked.
            Guid userID = currentUserID.IsNull() ? GetCurrentUser().Result.UserID : currentUserID.ToGuid();

            Roles userRole = _applicationPermissionRepository.GetApplicationPermissionByUserId(userID).Result.Role;

            // For "UpdateTest" the bar is lowered to VIEWER, so a viewer may update a test without
            // any link to it. The comparison is exact and case-sensitive, and the default empty
            // entityType never matches.
            if (entityType.Equals("UpdateTest") && AuthenticateMinimumRole(Roles.VIEWER, userRole).Result)
            {
                return true;
            }

            if (AuthenticateMinimumRole(Roles.CONTRIBUTOR, userRole).Result)
            {
                return true;
            }

            // Reached only by roles below CONTRIBUTOR, such as VIEWER, ACTIVE, INACTIVE or
            // NOT_AUTHORIZED, and by VIEWER itself whenever the entity type is not "UpdateTest".
            bool output = _userPermissionRepository.HasEntityUserPermission(entityID, userID).Result;

            return output;
        }

        /// <summary>
        /// Treats the roles as a ladder, from ADMINISTRATOR down through TENANT_ADMIN, CONTRIBUTOR,
        /// VIEWER and ACTIVE to INACTIVE. A role passes when it sits at or above the required rung.
        /// For example, a minimum of VIEWER accepts CONTRIBUTOR but rejects ACTIVE.
        /// </summary>
        public async Task<bool> AuthenticateMinimumRole(Roles minimumRolePermission, Roles currentUserPermissionRole)
        {
            bool output; 
                    
            switch(minimumRolePermission)
            {
                case Roles.ADMINISTRATOR:
                {
                        if (currentUserPermissionRole == Roles.ADMINISTRATOR)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.TENANT_ADMIN:
                {
                        if (currentUserPermissionRole == Roles.ADMINISTRATOR || currentUserPermissionRole == Roles.TENANT_ADMIN)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.CONTRIBUTOR:
                {
                        if (currentUserPermissionRole == Roles.ADMINISTRATOR || currentUserPermissionRole == Roles.TENANT_ADMIN || currentUserPermissionRole == Roles.CONTRIBUTOR)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.VIEWER:
                {
                        if (currentUserPermissionRole == Roles.ADMINISTRATOR || currentUserPermissionRole == Roles.TENANT_ADMIN || currentUserPermissionRole == Roles.CONTRIBUTOR || currentUserPermissionRole == Roles.VIEWER)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.ACTIVE:
                {
                        if (currentUserPermissionRole == Roles.ADMINISTRATOR || currentUserPermissionRole == Roles.TENANT_ADMIN || currentUserPermissionRole == Roles.CONTRIBUTOR || currentUserPermissionRole == Roles.VIEWER || currentUserPermissionRole == Roles.ACTIVE)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.INACTIVE:
                {
                        if (currentUserPermissionRole == Roles.ADMINISTRATOR || currentUserPermissionRole == Roles.TENANT_ADMIN || currentUserPermissionRole == Roles.CONTRIBUTOR || currentUserPermissionRole == Roles.VIEWER || currentUserPermissionRole == Roles.ACTIVE || currentUserPermissionRole == Roles.INACTIVE)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                // When NOT_AUTHORIZED is the minimum, every user is refused, administrators
                // included.
                case Roles.NOT_AUTHORIZED:
                {
                    output = false;
                    break;
                }
                // Any minimum that is not listed above passes for every user. A new value added to
                // Roles therefore grants access until a case is written for it here.
                default:
                {
                    output = true;
                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Builds the user from the identity ID and the stored permission record. A record flagged
        /// as deleted is refused, not returned.
        /// </summary>
        public async Task<User> GetCurrentUser()
        {
            var myUserID = await _identityService.GetMyUserID();

            var applicationUser = await _applicationPermissionRepository.GetApplicationPermissionByUserId(myUserID);

            if (applicationUser.IsDeleted)
            {
                throw new NotAuthorizedException();
            }

            return new User
            {
                UserID = myUserID,
                DisplayName = applicationUser.DisplayName,
                Email = applicationUser.Email,
                Role = applicationUser.Role
            };
        }
    }
}
