/*
 * A named possibility-of-occurrence option with a required enum type, plus audit fields from
 * BaseMetadata.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class PossibilityOfOccurrence : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public PossibilityOfOccurrenceTypeEnum Type { get; set; }
    }
}
