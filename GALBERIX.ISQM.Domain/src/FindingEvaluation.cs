/*
 * Pairs a FindingEvaluationEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class FindingEvaluation
    {
        public FindingEvaluationEnum Type { get; set; }
        public string Label { get; set; }
    }
}
