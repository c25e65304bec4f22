/*
 * Pairs a ReasonableAssuranceEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class ReasonableAssurance
    {
        public ReasonableAssuranceEnum Type { get; set; }
        public string Label { get; set; }
    }
}
