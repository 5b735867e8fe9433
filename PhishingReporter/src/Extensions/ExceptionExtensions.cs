/*
 * Flattens an exception and its nested exceptions into one sequence, and joins that sequence into
 * a single text block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhishingReporter.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Yields lazily and depth first: the exception itself, then each inner exception's own
        /// tree in order for an AggregateException, otherwise the single InnerException chain. For
        /// example, an AggregateException of A and B, where A wraps C, gives Aggregate, A, C, B.
        /// </summary>
        public static IEnumerable<Exception> GetAllExceptions(this Exception exception)
        {
            yield return exception;

            if (exception is AggregateException aggrEx)
            {
                foreach (var innerEx in aggrEx.InnerExceptions.SelectMany(e => e.GetAllExceptions()))
                {
                    yield return innerEx;
                }
            }
            else if (exception.InnerException != null)
            {
                foreach (var innerEx in exception.InnerException.GetAllExceptions())
                {
                    yield return innerEx;
                }
            }
        }

        public static string ToFormattedString(this Exception exception)
        {
            // Exceptions with blank messages are left out, and each kept exception adds its full
            // ToString text.
            var exceptionParts = exception
                .GetAllExceptions()
                .Where(e => !string.IsNullOrWhiteSpace(e.Message))
                .Select(exceptionPart => exceptionPart.ToString());

            return string.Join(Environment.NewLine, exceptionParts);
        }
    }
}
