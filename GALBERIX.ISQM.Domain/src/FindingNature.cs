/*
 * Pairs a FindingNatureEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class FindingNature
    {
        public FindingNatureEnum Type { get; set; }
        public string Label { get; set; }
    }
}
