/*
 * Stored entry of the possibility-of-occurrence scale; Type holds a
 * PossibilityOfOccurrenceTypeEnum value as an int, and IsDeleted marks a soft delete.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class PossibilityOfOccurrence
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
