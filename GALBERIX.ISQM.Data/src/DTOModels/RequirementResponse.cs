/*
 * A join row that links one Requirement to one Response by their ids, with navigations to both
 * ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class RequirementResponse
    {
        public Guid RequirementId { get; set; }
        public Guid ResponseId { get; set; }

        public virtual Requirement Requirement { get; set; }
        public virtual Response Response { get; set; }
    }
}
