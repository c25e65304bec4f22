/*
 * Holds a requirement in an evaluation period, with its name, identifier, description, audit
 * stamps and a soft-delete flag. Citations, owners and standards attach through join rows in
 * collections that start empty, so links can be added without null checks.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Requirement
    {
        public Requirement()
        {
            RequirementCitations = new HashSet<RequirementCitation>();
            RequirementOwners = new HashSet<RequirementOwner>();
            RequirementStandards = new HashSet<RequirementStandard>();
        }

        public Guid Id { get; set; }
        /// <summary>
        /// Unlike Objective, a requirement has no version, category or lock field.
        /// </summary>
        public Guid EvaluationPeriodId { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<RequirementCitation> RequirementCitations { get; set; }
        public virtual ICollection<RequirementOwner> RequirementOwners { get; set; }
        public virtual ICollection<RequirementStandard> RequirementStandards { get; set; }
    }
}
