/*
 * Pairs a FindingStatusEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class FindingStatus
    {
        public FindingStatusEnum Type { get; set; }
        public string Label { get; set; }
    }
}
