using System;

namespace GALBERIX.ISQM.Logic.Attributes
{
    /// <summary>
    /// Names the object and the right a service method needs. The controllers' role attributes
    /// authorize the request; nothing reads this one at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AuthorizeRightAttribute : Attribute
    {
        public AuthorizeRightAttribute(string objectName, string right)
        {
        }
    }
}
