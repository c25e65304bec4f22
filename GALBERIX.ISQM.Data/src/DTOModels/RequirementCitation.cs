/*
 * A join row that links one Requirement to one Citation by their ids, with navigations to both
 * ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class RequirementCitation
    {
        public Guid RequirementId { get; set; }
        public Guid CitationId { get; set; }

        public virtual Citation Citation { get; set; }
        public virtual Requirement Requirement { get; set; }
    }
}
