/*
 * Pairs a ComponentEvaluatorAnswerEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class ComponentEvaluatorAnswer
    {
        public ComponentEvaluatorAnswerEnum Type { get; set; }
        public string Label { get; set; }
    }
}
