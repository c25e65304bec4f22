/*
 * Holds one component row: its evaluation period key and navigation, a number, name, description,
 * audit fields, a soft-delete flag and its owner links.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// A component of one evaluation period, numbered within it.
    /// </summary>
    public class Component
    {
        public Component()
        {
            // The owner set starts empty so owners can be added right away, and a HashSet ignores
            // the same owner instance added twice.
            ComponentOwners = new HashSet<ComponentOwner>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual EvaluationPeriod EvaluationPeriod { get; set; }
        public virtual ICollection<ComponentOwner> ComponentOwners { get; set; }
    }
}
