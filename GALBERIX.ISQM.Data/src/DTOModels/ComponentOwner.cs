/*
 * Joins a Component to a user by their identifiers, with IsPrimary marking the primary owner.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ComponentOwner
    {
        public Guid ComponentId { get; set; }
        public Guid UserId { get; set; }
        public bool IsPrimary { get; set; }

        public virtual Component Component { get; set; }
    }
}
