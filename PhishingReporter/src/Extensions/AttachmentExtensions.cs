/*
 * Reads the raw bytes of an Outlook attachment through its MAPI property accessor, using the
 * property tag held in the constant.
 */
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Logging;
using System;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using ExplorerAttachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace PhishingReporter.Extensions
{
    public static class AttachmentExtensions
    {
        private const string PR_ATTACH_DATA_BIN = "http://schemas.microsoft.com/mapi/proptag/0x37010102";

        public static byte[] GetAttachmentContent(this Attachment attachment)
        {
            try
            {
                return (byte[])attachment.PropertyAccessor.GetProperty(PR_ATTACH_DATA_BIN);
            }
            catch (System.Exception e)
            {
                // Any failure is logged at debug level and gives a zero-length array, so callers
                // get no exception and must treat an empty result as unreadable.
                Logger.LogDebug("GetAttachmentContent : " + e.ToString());
                return new byte[] { };
            }
        }
    }
}
