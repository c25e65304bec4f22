/*
 * Joins a Finding to a user by their identifiers, with a navigation back to the finding.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class FindingOwner
    {
        public Guid FindingId { get; set; }
        public Guid UserId { get; set; }

        public virtual Finding Finding { get; set; }
    }
}
