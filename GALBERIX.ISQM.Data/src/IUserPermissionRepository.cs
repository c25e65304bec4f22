using GALBERIX.ISQM.Domain;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will be used to abstract current User Permissions
    /// </summary>
    public interface IUserPermissionRepository
    {

        /// <summary>
        /// Validates if the user is permitted to have update permissions on an entity
        /// </summary>
        /// <param name="entityID">The id of the entity being modified by the current user</param>
        /// <param name="currentUserID">The current user is modifying the entity record</param>
        Task<bool> HasEntityUserPermission(Guid entityID, Guid currentUserID);

    }
}
