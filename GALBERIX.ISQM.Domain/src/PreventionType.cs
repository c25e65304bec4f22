/*
 * Pairs a PreventionTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class PreventionType
    {
        public PreventionTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}
