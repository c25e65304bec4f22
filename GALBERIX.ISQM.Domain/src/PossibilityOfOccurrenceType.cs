/*
 * Pairs a PossibilityOfOccurrenceTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class PossibilityOfOccurrenceType
    {
        public PossibilityOfOccurrenceTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}
