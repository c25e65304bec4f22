/*
 * Extends RelatedItem with a finding status kept as a string.
 */
namespace GALBERIX.ISQM.Domain
{
    public class RelatedFinding : RelatedItem
    {
        public string Status { get; set; }
    }
}
