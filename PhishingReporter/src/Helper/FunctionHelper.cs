/*
 * Runs a callback and swallows any exception. SafeCallAction just returns, while SafeCallFunction
 * returns default(T), which is null for reference types or 0 for numbers, so a failure looks the
 * same as a default result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PhishingReporter.Extensions;
using Logger = PhishingReporter.Logging.Logger;

namespace PhishingReporter.Helper
{
    public class FunctionHelper
    {
        public static void SafeCallAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public static T SafeCallFunction<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
