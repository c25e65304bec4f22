/*
 * Input for a possibility-of-occurrence option: a required name and a type.
 */
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewPossibilityOfOccurrence
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public PossibilityOfOccurrenceTypeEnum Type { get; set; }
    }
}
