/*
 * Carries an exception's message, stack trace, type name and a return URL as strings.
 */
namespace GALBERIX.ISQM.Domain
{
    public class ParsedException
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string ReturnURL { get; set; }
        public string ExceptionType { get; set; }
    }
}
