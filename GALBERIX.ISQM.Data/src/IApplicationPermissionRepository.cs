using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Paging rule: pageSize -1 returns every row and page is read only when a size is given.
    /// getSoftDeleted picks one side only, so no single call returns deleted and live rows
    /// together. GetApplicationPermissionByUserId can return null, and callers must check for it.
    /// Delete defaults to soft delete; pass false to remove the row for good, after which Restore
    /// has nothing to bring back. IsAppAdminRoleAssigned looks at other users, so it should run
    /// before a role change that would add a second App Admin. The email search matches a
    /// substring, so it can return several rows. Export leaves out soft deleted rows.
    /// </summary>
    public interface IApplicationPermissionRepository
    {
        /// <summary>
        /// Checks if an App Admin role is assigned to another user
        /// </summary>
        /// <param name="newApplicationPermissionRole"></param>
        /// <returns></returns>
        public Task<bool> IsAppAdminRoleAssigned(Roles newApplicationPermissionRole);

        /// <summary>
        /// Creates a new application permission
        /// </summary>
        /// <param name="newApplicationPermission"></param>
        /// <returns></returns>
        public Task<ApplicationPermission> CreateApplicationPermission(NewApplicationPermission newApplicationPermission);

        /// <summary>
        /// Get all users in the applcation permission table
        /// </summary>
        /// <param name="page">This is the index of the page (if pagesize is specified)</param>
        /// <param name="pageSize">The size of the retrieved set, -1 if you want all</param>
        /// <param name="getSoftDeleted">True - get the soft deleted only, False - Get the non soft deleted only</param>
        public Task<ReadAllApplicationPermissions> GetAllApplicationPermissions(int page = 0, int pageSize = -1, bool getSoftDeleted = false);

        /// <summary>
        /// Returns the ApplicationPermission whose id matches the given id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<ApplicationPermission> GetApplicationPermission(Guid id);

        /// <summary>
        /// Returns the Application Permission for this user.
        /// If we have no application permission for this user, return null.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>Application Permission</returns>
        public Task<ApplicationPermission> GetApplicationPermissionByUserId(Guid userId);

        /// <summary>
        /// This will update the users role
        /// </summary>
        public Task UpdateApplicationPermission(UpdateApplicationPermission updatePermission);

        /// <summary>
        /// This will delete an application permission by id. Soft delete can be specified.
        /// </summary>
        /// <param name="id">Application permission id (usr table id)</param>
        /// <param name ="softDelete">if you want to soft delete</param>
        public Task DeleteApplicationPermission(Guid id, bool softDelete = true);

        /// <summary>
        /// This will undelete
        /// </summary>
        public Task RestoreApplicationPermission(Guid id);

        /// <summary>
        /// Gets all the roles in the roles table
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<Role>> GetRoles();

        /// <summary>
        /// Get application user and permission records for the identification scenario,
        /// Permission created date is within identification or in progress evaluation,
        /// Application user has not been soft deleted
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<Guid>> GetAppUserIds();

        /// <summary>
        /// Search for application permissions with an email that matches the searched email substring
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public Task<IEnumerable<ApplicationPermission>> SearchApplicationPermissionsByEmail(string email);

        /// <summary>
        /// Retrieves all application permissions that are not soft deleted. 
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<ExportApplicationPermission>> ExportAllApplicationPermissions();
    }
}
