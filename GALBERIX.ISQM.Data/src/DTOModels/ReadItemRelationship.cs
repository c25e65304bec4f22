/*
 * Flattens one parent-child link between items into a single row. It repeats each side's id, name,
 * identifier, description and type, and adds an ordinal and the evaluation period.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ReadItemRelationship
    {
        public Guid ParentId { get; set; }
        public string ParentName { get; set; }
        public string ParentIdentifier { get; set; }
        public string ParentDescription { get; set; }
        public string ParentType { get; set; }
        public Guid ChildId { get; set; }
        public string ChildName { get; set; }
        public string ChildIdentifier { get; set; }
        public string ChildDescription { get; set; }
        public string ChildType { get; set; }
        public int Ordinal { get; set; }
        public Guid EvaluationPeriodId { get; set; }
    }
}
