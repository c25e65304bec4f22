/*
 * Joins a Requirement to a user by their ids, with IsPrimary marking the primary owner and a User
 * navigation typed as ApplicationPermission.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class RequirementOwner
    {
        public Guid RequirementId { get; set; }
        public Guid UserId { get; set; }
        public bool IsPrimary { get; set; }

        public virtual Requirement Requirement { get; set; }
        public virtual ApplicationPermission User { get; set; }
    }
}
