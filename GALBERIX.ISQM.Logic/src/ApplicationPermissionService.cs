/*
 * Manages per-user application permissions by validating requests and handing storage to the
 * permission repository. Creation and update first check the single-administrator rule through
 * ValidateAppAdminRoleStatus, and creation also rejects a user who already holds a permission that
 * is not soft-deleted. The identity service supplies the current user's ID and directory search.
 * The repository supplies stored permissions for listing, app-user search and at-mention
 * suggestions. Error messages are resolved through the localizer by key.
 */
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Cache;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class ApplicationPermissionService : IApplicationPermissionService
    {
        private IApplicationPermissionRepository _repository;
        private IIdentityService _identityService;
        private IStringLocalizer<ApplicationPermissionService> _localizer;
        private ICache _cache;

        /// <summary>
        /// Keys looked up in the localizer rather than the text shown to users.
        /// </summary>
        private const string TEXT_ROLE_CONFLICT = "TEXT_ROLE_CONFLICT";
        private const string TEXT_ROLE_CONFLICT_APP_ADMIN_ASSIGNED = "TEXT_ROLE_CONFLICT_APP_ADMIN_ASSIGNED";

        private const string CACHE_KEY_USER_IDS = "AppUserIDs";
        private const double CACHE_DEFAULT_EXPIRATION_MINUTES = 10;

        public ApplicationPermissionService(IApplicationPermissionRepository repository, IIdentityService identityService, IStringLocalizer<ApplicationPermissionService> localizer, ICache cache)
        {
            _repository = repository;
            _identityService = identityService;
            _localizer = localizer;
            _cache = cache;
        }

        /// <summary>
        /// Only the ApplicationAdministrator role is checked, and any other role returns without a
        /// repository call. When the repository reports the role as already assigned, a localized
        /// UpdateConflictException ends the calling create or update before anything is written.
        /// </summary>
        private async Task ValidateAppAdminRoleStatus(Roles role)
        {
            // Validate that only 1 person holds the role of ApplicationAdministrator
            if (role.Equals(Roles.ApplicationAdministrator))
            {
                bool isAppAdminRoleTaken = await _repository.IsAppAdminRoleAssigned(role);
                if (isAppAdminRoleTaken)
                    throw new UpdateConflictException(_localizer[TEXT_ROLE_CONFLICT_APP_ADMIN_ASSIGNED]);
            }
        }

        public async Task<ApplicationPermission> CreateApplicationPermission(NewApplicationPermission newApplicationPermission)
        {
            try
            {
                // A user with an existing record that is not soft-deleted gets a
                // ConflictException, while a soft-deleted record does not block creation.
                ApplicationPermission existing = await _repository.GetApplicationPermissionByUserId(newApplicationPermission.UserId);
                if (!existing.IsNull() && !existing.IsDeleted)
                    throw new ConflictException(_localizer[TEXT_ROLE_CONFLICT]);

                await ValidateAppAdminRoleStatus(newApplicationPermission.Role);
            }
            catch (NotAuthorizedException) { }
            catch (AzureIdentityUserWithNoPermissionsException) { }
            catch (Exception ex)
            {
                throw ex;
            }

            return await _repository.CreateApplicationPermission(newApplicationPermission);
        }

        public async Task DeleteApplicationPermission(Guid id, bool softDelete = true)
        {
            await _repository.DeleteApplicationPermission(id, softDelete);
        }

        public async Task RestoreApplicationPermission(Guid id)
        {
            await _repository.RestoreApplicationPermission(id);
        }

        public async Task<ReadAllApplicationPermissions> GetAllApplicationPermissions(int page = 0, int pageSize = 20, bool getSoftDeleted = false)
        {
            // Clamps paging before the repository call: page -3 becomes 0, pageSize 0 becomes 20
            // and pageSize 500 becomes 300.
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

        public async Task UpdateApplicationPermission(UpdateApplicationPermission updatePermission)
        {
            await ValidateAppAdminRoleStatus(updatePermission.Role);

            await _repository.UpdateApplicationPermission(updatePermission);
        }

        public async Task<IEnumerable<Role>> GetRoles()
        {
            return await _repository.GetRoles();
        }

        public async Task EnsureCurrentUserAppPermission()
        {
            Guid userID = await _identityService.GetMyUserID();

            ApplicationPermission permission = await _repository.GetApplicationPermissionByUserId(userID);
            // Only a missing record triggers creation, with the Reader role, and an existing
            // record is left unchanged whether soft-deleted or not. This path does not run the
            // duplicate or administrator checks in CreateApplicationPermission.
            if (permission.IsNull())
            {
                await _repository.CreateApplicationPermission(new Domain.Create.NewApplicationPermission()
                {
                    Role = Roles.Reader,
                    UserId = userID
                });
            }
        }

        public async Task<IEnumerable<User>> UserSearch(string email)
        {
            var result = await _identityService.SearchUser(email);
            // Sorts directory results by mail and keeps the first 20, converting each directory Id
            // with ToGuid.
            var users = result.OrderBy(x => x.Mail).Take(20).Select(x => new User() { UserID = x.Id.ToGuid(), Email = x.Mail, DisplayName = x.DisplayName });
            return users;
        }

        public async Task<IEnumerable<User>> AppUserSearch(string email)
        {
            var result = await _repository.SearchApplicationPermissionsByEmail(email);
            // Results come from stored permissions rather than the directory, are not capped, and
            // are sorted by email after mapping.
            var users = result.Select(applicationPermission => new User() { UserID = applicationPermission.UserId, Email = applicationPermission.Email, DisplayName = applicationPermission.DisplayName }).OrderBy(applicationPermission => applicationPermission.Email);
            return users;
        }

        public async Task<IEnumerable<AtMentionSuggestion>> GetAtMentionSuggestions()
        {
            var suggestions = new List<AtMentionSuggestion>();

            // Passes pageSize -1 straight to the repository, so the clamping in
            // GetAllApplicationPermissions does not apply here.
            ReadAllApplicationPermissions permissions = await _repository.GetAllApplicationPermissions(0, -1);

            foreach (var permission in permissions.ApplicationPermissions)
            {
                suggestions.Add(new AtMentionSuggestion
                {
                    ID = permission.UserId,
                    Name = permission.DisplayName
                });
            }

            return suggestions;
        }
    }
}
