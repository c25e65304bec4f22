/*
 * A named standard with audit fields and three collections: its citations, and the link rows that
 * tie it to objectives and to requirements.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class Standard
    {
        public Standard()
        {
            // All three sets start empty so a new Standard can be given citations and links before
            // saving, with no null checks.
            Citations = new HashSet<Citation>();
            ObjectiveStandards = new HashSet<ObjectiveStandard>();
            RequirementStandards = new HashSet<RequirementStandard>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<Citation> Citations { get; set; }
        public virtual ICollection<ObjectiveStandard> ObjectiveStandards { get; set; }
        public virtual ICollection<RequirementStandard> RequirementStandards { get; set; }
    }
}
