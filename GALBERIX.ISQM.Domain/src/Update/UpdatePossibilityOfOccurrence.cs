/*
 * Carries an edit to a possibility-of-occurrence entry: its ID, a name that must not be null or
 * blank, and its type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdatePossibilityOfOccurrence : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public PossibilityOfOccurrenceTypeEnum Type { get; set; }
    }
}
