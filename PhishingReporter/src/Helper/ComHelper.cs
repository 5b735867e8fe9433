/*
 * Releases COM object references through Marshal.ReleaseComObject, singly or from a list, skipping
 * nulls and swallowing any exception a release throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace PhishingReporter.Helper
{
    public class ComHelper
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/visualstudio/vsto/how-to-avoid-using-two-dots-with-outlook-objects?view=vs-2022
        /// </summary>    
        public static void ReleaseComObject([SuppressMessage("ReSharper", "RedundantNameQualifier")] Object comObject)
        {
            // Any failure during release is discarded, so a caller never sees an error from this
            // method.
            try
            {
                if (comObject != null)
                {
                    Marshal.ReleaseComObject(comObject);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null array is a no-op, and null entries are skipped by the single-object release.
        /// </summary>
        public static void ReleaseComObjects(params object[] comObjectList)
        {
            if (comObjectList == null)
            {
                return;
            }

            // Each entry is released on its own, so one failing release does not stop the rest.
            foreach (object comObject in comObjectList)
            {
                ReleaseComObject(comObject);
            }
        }
    }
}
