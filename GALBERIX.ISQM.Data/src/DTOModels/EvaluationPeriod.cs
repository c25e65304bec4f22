/*
 * Defines an evaluation period by its description and its start and end dates. It carries flags
 * for frozen, evaluated and rolled forward, plus audit stamps and a soft-delete flag. The
 * components and responses linked to the period are held in collections that start empty.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class EvaluationPeriod
    {
        public EvaluationPeriod()
        {
            Components = new HashSet<Component>();
            Responses = new HashSet<Response>();
        }

        public Guid Id { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsFrozen { get; set; }
        public bool Evaluated { get; set; }
        public bool HasRolledForward { get; set; }

        public virtual ICollection<Component> Components { get; set; }
        public virtual ICollection<Response> Responses { get; set; }
    }
}
