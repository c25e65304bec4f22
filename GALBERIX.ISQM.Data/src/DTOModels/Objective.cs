/*
 * Holds an objective in an evaluation period, with its name, identifier, description, version and
 * category text, an int lock field, audit stamps and a soft-delete flag.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Objective
    {
        /// <summary>
        /// All three join collections (citations, owners and standards) start empty, so a new
        /// objective can take links without null checks.
        /// </summary>
        public Objective()
        {
            ObjectiveCitations = new HashSet<ObjectiveCitation>();
            ObjectiveOwners = new HashSet<ObjectiveOwner>();
            ObjectiveStandards = new HashSet<ObjectiveStandard>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public string Version { get; set; }
        public string Category { get; set; }
        public int OptimisticLockField { get; set; }

        public virtual ICollection<ObjectiveCitation> ObjectiveCitations { get; set; }
        public virtual ICollection<ObjectiveOwner> ObjectiveOwners { get; set; }
        public virtual ICollection<ObjectiveStandard> ObjectiveStandards { get; set; }
    }
}
