/*
 * Pairs a FindingDeficiencyTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class FindingDeficiencyType
    {
        public FindingDeficiencyTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}
