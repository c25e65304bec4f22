/*
 * Pairs a ResponseTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class ResponseType
    {
        public ResponseTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}
