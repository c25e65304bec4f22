/*
 * A join row that links one Requirement to one Standard by their ids, with navigations to both
 * ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class RequirementStandard
    {
        public Guid RequirementId { get; set; }
        public Guid StandardId { get; set; }

        public virtual Requirement Requirement { get; set; }
        public virtual Standard Standard { get; set; }
    }
}
