using System;
using System.Collections.Generic;
using System.Linq;

namespace GALBERIX.ISQM.Core.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Recursively looks for and returns all inner exceptions from an Exception Catch block.
        /// </summary>
        /// <returns>An IEnumerable exception list</returns>
        public static IEnumerable<Exception> GetAllInnerExceptions(this Exception exception)
        {
            // Rejects null up front because the iterator would otherwise yield null as the first
            // element.
            if (exception.IsNullOrDefault()) throw new ArgumentNullException("Schrodinger's Exception");
            var current = exception;
            // The outer exception is always yielded first, followed by each InnerException until
            // one is null or default.
            do
            {
                yield return current;
                current = current.InnerException;
            } while (!current.IsNullOrDefault());
        }

        /// <summary>
        /// Provides a string output complete with line breaks of every single exception message included in a caught Exception chain
        /// </summary>
        /// <returns>a string exception message output</returns>
        public static string GetAllInnerExceptionMessagesToString(this Exception exception, bool includeStackTrace = false)
        {
            var listedExceptions = exception.GetAllInnerExceptions();
            var exceptionMessages = listedExceptions.Aggregate(string.Empty,
                (current, listedException) => current + (listedException.Message + Environment.NewLine));
            // Only the outermost exception's stack trace is appended, after a blank line.
            if (includeStackTrace) exceptionMessages += (Environment.NewLine + exception.StackTrace);
            return exceptionMessages;
        }

        /// <summary>
        /// Formats the type of error exception into a nicer string for appropriate reading and output
        /// </summary>
        /// <returns>A string containing the Exception type thrown</returns>
        public static string FormatExceptionTypeToString(this Exception exception)
        {
            // Takes the text before the first colon of ToString and keeps its last dot segment,
            // e.g. "System.InvalidOperationException: x" gives "InvalidOperationException".
            return exception.ToString().Split(':').First().Split('.').Last();
        }
    }
}
