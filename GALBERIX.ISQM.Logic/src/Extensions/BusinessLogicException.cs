using GALBERIX.ISQM.Core.Exceptions;

namespace GALBERIX.ISQM.Logic.Extensions
{
    /// <summary>
    /// A change refused by a business rule; reported like any other conflict (409)
    /// </summary>
    public class BusinessLogicException : ConflictException
    {
        public BusinessLogicException(string message) : base(message)
        {
        }
    }
}
