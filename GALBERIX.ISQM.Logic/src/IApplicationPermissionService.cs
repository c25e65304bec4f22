/*
 * Declares the operations on users' application permissions: creating them, reading them in pages,
 * looking one up by record ID or by user ID, updating, deleting softly or fully, and restoring
 * them, plus listing roles, searching users by email and building at-mention suggestions.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IApplicationPermissionService
    {
        Task<ApplicationPermission> CreateApplicationPermission(NewApplicationPermission newApplicationPermission);
        /// <summary>
        /// The defaults ask for page 0 with 20 items per page and pass getSoftDeleted as false.
        /// </summary>
        Task<ReadAllApplicationPermissions> GetAllApplicationPermissions(int page = 0, int pageSize = 20, bool getSoftDeleted = false);
        Task<ApplicationPermission> GetApplicationPermission(Guid id);
        Task<ApplicationPermission> GetApplicationPermissionByUserId(Guid userId);
        Task UpdateApplicationPermission(UpdateApplicationPermission updatePermission);
        Task DeleteApplicationPermission(Guid id, bool softDelete = true);
        Task RestoreApplicationPermission(Guid id);
        Task<IEnumerable<Role>> GetRoles();
        Task EnsureCurrentUserAppPermission();
        Task<IEnumerable<User>> UserSearch(string email);
        Task<IEnumerable<User>> AppUserSearch(string email);
        Task<IEnumerable<AtMentionSuggestion>> GetAtMentionSuggestions();
    }
}
