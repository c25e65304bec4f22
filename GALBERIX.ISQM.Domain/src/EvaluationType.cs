/*
 * Pairs an EvaluationTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class EvaluationType
    {
        public EvaluationTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}
