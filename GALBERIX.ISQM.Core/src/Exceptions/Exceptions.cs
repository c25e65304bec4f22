using System;

namespace GALBERIX.ISQM.Core.Exceptions
{
    // The exceptions the layers throw to each other. GlobalExceptionFilter and Startup's exception
    // handler turn them into status codes and redirects.

    /// <summary>
    /// The item asked for does not exist (418 on /api/ paths).
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException() { }
        public NotFoundException(string message) : base(message) { }
        public NotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A save breaks a rule about the item's state or values (409).
    /// </summary>
    public class UpdateConflictException : Exception
    {
        public UpdateConflictException(string message) : base(message) { }
    }

    /// <summary>
    /// A change conflicts with related items (409).
    /// </summary>
    public class ConflictException : Exception
    {
        public ConflictException(string message) : base(message) { }
    }

    /// <summary>
    /// The user's role does not allow the action (redirect to /Forbidden).
    /// </summary>
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException() { }
        public NotAuthorizedException(string message) : base(message) { }
    }

    /// <summary>
    /// The request carries a value that cannot be used (400).
    /// </summary>
    public class BadRequestException : Exception
    {
        public BadRequestException() { }
        public BadRequestException(string message) : base(message) { }
    }

    /// <summary>
    /// A business rule forbids the change.
    /// </summary>
    public class BusinessLogicException : Exception
    {
        public BusinessLogicException(string message) : base(message) { }
    }

    /// <summary>
    /// The user has to sign in again (redirect to /reauthenticate/OpenIdConnect).
    /// </summary>
    public class IdentityChallengeException : Exception
    {
        public IdentityChallengeException(string message) : base(message) { }
    }

    /// <summary>
    /// The sign-in has timed out (511).
    /// </summary>
    public class AuthenticationTimeoutException : Exception
    {
        public AuthenticationTimeoutException(string message) : base(message) { }
    }

    /// <summary>
    /// A signed-in directory user has no permission in the application (redirect to /Forbidden).
    /// </summary>
    public class AzureIdentityUserWithNoPermissionsException : Exception { }

    /// <summary>
    /// No valid licence (redirect to /License).
    /// </summary>
    public class NoLicenseException : Exception { }

    /// <summary>
    /// An import file cannot be taken in (409).
    /// </summary>
    public class ImportException : Exception { }

    /// <summary>
    /// Authentication failed; repositories let it through their catch-all.
    /// </summary>
    public class AuthenticationException : Exception { }

    /// <summary>
    /// The item would repeat one that exists.
    /// </summary>
    public class DuplicateException : Exception { }
}
