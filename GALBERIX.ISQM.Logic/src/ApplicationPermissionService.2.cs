/*
 * Decides who may use the application and manages their permission records. Most calls pass
 * straight to the permission repository. Paged listing clamps its inputs first, user searches
 * demand at least 3 characters, and the signed-in user is checked against stored permissions.
 * Create, update, delete and restore carry the AuthorizeRoleByAppPerm attribute with the role
 * constant for modifying permissions. The user service supplies the current user and the lookups
 * by email and display name. The repository holds permission rows, roles, its own user search and
 * at-mention suggestions.
 */
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class ApplicationPermissionService : IApplicationPermissionService
    {
        private readonly IApplicationPermissionRepository _repository;
        /// <summary>
        /// Source of the signed-in user and of the user lookups by email and by display name.
        /// </summary>
        private readonly IUserService _userService;

        public ApplicationPermissionService(
            IApplicationPermissionRepository repository,
            IUserService userService)
        {
            _repository = repository;
            _userService = userService;
        }

        [Logic.Attributes.AuthorizeRoleByAppPerm(Domain.Validations.ApplicationPermissionValidationConstants.RoleRequiredForModifyAppPerm)]
        public async Task<ApplicationPermission> CreateApplicationPermission(NewApplicationPermission newApplicationPermission)
        {
            return await _repository.CreateApplicationPermission(newApplicationPermission);
        }

        public async Task<ReadAllApplicationPermissions> GetAllApplicationPermissions(int page = 0, int pageSize = 20, bool getSoftDeleted = false)
        {
            // Paging inputs are clamped rather than rejected: page -2 becomes 0, a page size of 0
            // or -5 becomes 20, and 1000 becomes 300; values from 1 to 300 pass through unchanged.
            if (page < 0) page = 0;

            if (pageSize <= 0) pageSize = 20;

            if (pageSize > 300) pageSize = 300; //Upper limit cap

            return await _repository.GetAllApplicationPermissions(page, pageSize, getSoftDeleted);
        }

        public async Task<ApplicationPermission> GetApplicationPermission(Guid id)
        {
            return await _repository.GetApplicationPermission(id);
        }

        public async Task<ApplicationPermission> GetApplicationPermissionByUserId(Guid userId)
        {
            return await _repository.GetApplicationPermissionByUserId(userId);
        }

        [Logic.Attributes.AuthorizeRoleByAppPerm(Domain.Validations.ApplicationPermissionValidationConstants.RoleRequiredForModifyAppPerm)]
        public async Task UpdateApplicationPermission(UpdateApplicationPermission updatePermission)
        {
            await _repository.UpdateApplicationPermission(updatePermission);
        }

        [Logic.Attributes.AuthorizeRoleByAppPerm(Domain.Validations.ApplicationPermissionValidationConstants.RoleRequiredForModifyAppPerm)]
        public async Task DeleteApplicationPermission(Guid id, bool softDelete = true)
        {
            await _repository.DeleteApplicationPermission(id, softDelete);
        }

        [Logic.Attributes.AuthorizeRoleByAppPerm(Domain.Validations.ApplicationPermissionValidationConstants.RoleRequiredForModifyAppPerm)]
        public async Task RestoreApplicationPermission(Guid id)
        {
            await _repository.RestoreApplicationPermission(id);
        }

        /// <summary>
        /// Used to get the list of all roles when creating or updating roles
        /// </summary>
        public async Task<IEnumerable<Role>> GetRoles()
        {
            return await _repository.GetRoles();
        }

        /// <summary>
        /// Ensures the current user logging into the app is valid based on permissions assignments
        /// </summary>
        public async Task EnsureCurrentUserAppPermission()
        {
            // A null current user stops the check with a general Exception before the repository
            // is asked, so callers can tell a lookup failure apart from a missing permission.
            var currentUser = await _userService.GetCurrentUser();

            if (currentUser is null) 
                throw new Exception($"Unable to retrieve current user details from the system");

            // The repository gets both the user ID and the email address; a null result means the
            // user has no permission, which ends in ApplicationNotAuthorizedException.
            var ensureUser = await _repository.EnsureUserAppPermission(currentUser.UserID, currentUser.EmailAddress);

            if (ensureUser is null)
                throw new ApplicationNotAuthorizedException($"You account has not received authorization to use the application. Please contact administrator to request authorization.");

        }

        /// <summary>
        /// Used to get all users based on the partial match of the user's email
        /// </summary>
        /// <param name="email">Email to search</param>
        public async Task<IEnumerable<User>> UserSearch(string email)
        {
            // The null-or-whitespace test runs first, so a null email never reaches Length.
            // Example: "ab" throws, "abc" goes on to the search.
            if (email.IsNullOrWhiteSpace() || email.Length < 3)
                throw new Exception($"An email search string of at least 3 characters is required for this operation.");
            else
            {
                // The cast with as relies on the user service returning a List; any other
                // collection type leaves results null here.
                var results = await _userService.GetGraphUsersByEmail(email) as List<GALBERIX.ISQM.Domain.User>;

                // Only when the email search finds nobody is the same text tried against display
                // names, and that second result is returned as is, even if it is empty.
                if (results.Count == 0)
                {
                    results = await _userService.GetGraphUsersByDisplayName(email) as List<GALBERIX.ISQM.Domain.User>;
                    return results;
                }
                else
                {
                    return results;
                }
           }
        }

        /// <summary>
        /// Used to get all application permission users based on the partial match of the user's email
        /// </summary>
        /// <param name="email">Email to search</param>
        public async Task<IEnumerable<User>> AppUserSearch(string email)
        {
            // Same 3-character minimum as UserSearch, but this search runs against the permission
            // repository instead of the user service.
            if (email.IsNullOrWhiteSpace() || email.Length < 3)
                throw new Exception($"An email search string of at least 3 characters is required for this operation.");
            else
                return await _repository.UserSearch(email);
        }

        /// <summary>
        /// Used to get users available as comment mention suggestions
        /// </summary>
        public async Task<IEnumerable<AtMentionSuggestion>> GetAtMentionSuggestions()
        {
            return await _repository.GetAtMentionSuggestions();
        }
    }
}
