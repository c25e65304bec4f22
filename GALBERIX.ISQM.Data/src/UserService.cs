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
        /// Editor level or above never reach the per-item query. Only users below that level
        /// depend on owning, being assigned to or having created the item.
        /// </summary>
        public async Task<bool> HasEntityUserPermission(Guid entityID, Guid? currentUserID = null, string entityType = "")
        {
            // When no user ID is passed, the signed-in user is used. In that case, GetCurrentUser
            // throws NotAuthorizedException for a deleted user before any permission is checked.
            Guid userID = currentUserID.IsNull() ? GetCurrentUser().Result.UserID : currentUserID.ToGuid();

            Roles userRole = _applicationPermissionRepository.GetApplicationPermissionByUserId(userID).Result.Role;

            // For "UpdateTest" the bar is lowered to ItemOwner, so an item owner may update a test without
            // any link to it. The comparison is exact and case-sensitive, and the default empty
            // entityType never matches.
            if (entityType.Equals("UpdateTest") && AuthenticateMinimumRole(Roles.ItemOwner, userRole).Result)
            {
                return true;
            }

            if (AuthenticateMinimumRole(Roles.Editor, userRole).Result)
            {
                return true;
            }

            // Reached only by roles below Editor, such as ItemOwner, Reader, ReportReader or
            // Deleted, and by ItemOwner itself whenever the entity type is not "UpdateTest".
            bool output = _userPermissionRepository.HasEntityUserPermission(entityID, userID).Result;

            return output;
        }

        /// <summary>
        /// Treats the roles as a ladder, from ApplicationAdministrator down through SystemAdministrator, Editor,
        /// ItemOwner and Reader to ReportReader. A role passes when it sits at or above the required rung.
        /// For example, a minimum of ItemOwner accepts Editor but rejects Reader.
        /// </summary>
        public async Task<bool> AuthenticateMinimumRole(Roles minimumRolePermission, Roles currentUserPermissionRole)
        {
            bool output; 
                    
            switch(minimumRolePermission)
            {
                case Roles.ApplicationAdministrator:
                {
                        if (currentUserPermissionRole == Roles.ApplicationAdministrator)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.SystemAdministrator:
                {
                        if (currentUserPermissionRole == Roles.ApplicationAdministrator || currentUserPermissionRole == Roles.SystemAdministrator)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.Editor:
                {
                        if (currentUserPermissionRole == Roles.ApplicationAdministrator || currentUserPermissionRole == Roles.SystemAdministrator || currentUserPermissionRole == Roles.Editor)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.ItemOwner:
                {
                        if (currentUserPermissionRole == Roles.ApplicationAdministrator || currentUserPermissionRole == Roles.SystemAdministrator || currentUserPermissionRole == Roles.Editor || currentUserPermissionRole == Roles.ItemOwner)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.Reader:
                {
                        if (currentUserPermissionRole == Roles.ApplicationAdministrator || currentUserPermissionRole == Roles.SystemAdministrator || currentUserPermissionRole == Roles.Editor || currentUserPermissionRole == Roles.ItemOwner || currentUserPermissionRole == Roles.Reader)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                case Roles.ReportReader:
                {
                        if (currentUserPermissionRole == Roles.ApplicationAdministrator || currentUserPermissionRole == Roles.SystemAdministrator || currentUserPermissionRole == Roles.Editor || currentUserPermissionRole == Roles.ItemOwner || currentUserPermissionRole == Roles.Reader || currentUserPermissionRole == Roles.ReportReader)
                        { output = true; }
                        else
                        { output = false; }

                        break;
                }
                // When Deleted is the minimum, every user is refused, administrators
                // included.
                case Roles.Deleted:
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
