/*
 * Joins a Process to a user by their ids, with IsPrimary marking the primary owner.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ProcessOwner
    {
        public Guid ProcessId { get; set; }
        public Guid UserId { get; set; }
        public bool IsPrimary { get; set; }

        public virtual Process Process { get; set; }
    }
}
