/*
 * Joins an Objective to a user by their ids, with IsPrimary marking the primary owner.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ObjectiveOwner
    {
        public Guid ObjectiveId { get; set; }
        public Guid UserId { get; set; }
        public bool IsPrimary { get; set; }

        public virtual Objective Objective { get; set; }
    }
}
