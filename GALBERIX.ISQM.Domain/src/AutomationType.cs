/*
 * Pairs an AutomationTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class AutomationType
    {
        public AutomationTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}
