/*
 * Holds one process row: its evaluation period key, name, identifier, description, narrative,
 * audit fields, a soft-delete flag and its owner links, with no navigation to the period itself.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// A process (component activity) of one evaluation period.
    /// </summary>
    public class Process
    {
        public Process()
        {
            // The owner set starts empty so callers can add owners without a null check.
            ProcessOwners = new HashSet<ProcessOwner>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public string Narrative { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<ProcessOwner> ProcessOwners { get; set; }
    }
}
