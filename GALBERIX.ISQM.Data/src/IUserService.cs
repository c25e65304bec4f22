using GALBERIX.ISQM.Domain;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object is used to abstract the current user
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// validate if the update user has permission to proceed with the action 
        /// </summary>
        Task<bool> HasEntityUserPermission(Guid entityID, Guid? currentUserID = null, string entityType = "");

        /// <summary>
        /// Ensures the minimum role needed to be permitted 
        /// </summary>
        /// <returns>true or false depending on the result</returns>
        Task<bool> AuthenticateMinimumRole(Roles minimumRolePermission, Roles currentUserPermissionRole);

        /// <summary>
        /// retrieve the current logged in user the API call was made from
        /// </summary>
        /// <returns>The user from the HTTP header,then from the identity on webform reverse proxy, or null</returns>
        Task<User> GetCurrentUser();

    }
}
