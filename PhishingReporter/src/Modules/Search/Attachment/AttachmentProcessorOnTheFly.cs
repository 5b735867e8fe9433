/*
 * Keeps an attachment's bytes in memory and reports their length and their MD5 or SHA-512 hash
 * without writing a temporary file. SetAttachment must run before the getters. Until then _content
 * is null, and each getter turns the resulting exception into 0 or an empty string.
 */
using System.Security.Cryptography;
using System.Text;
using PhishingReporter.Extensions;
using Microsoft.Office.Interop.Outlook;

namespace PhishingReporter.Modules.Search.Attachment
{
    public class AttachmentProcessorOnTheFly : IAttachmentProcessor
    {
        private byte[] _content;

        public void SetAttachment(Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            _content = attachment.GetAttachmentContent();
        }

        public long GetSize()
        {
            try
            {
                return _content.Length;
            }
            catch
            {
                return 0;
            }
        }

        public string GetMd5()
        {
            try
            {
                byte[] hash;
                using (MD5 md5 = MD5.Create())
                {
                    hash = md5.ComputeHash(_content);
                }
                return GetStringFromHash(hash);
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetSha512()
        {
            try
            {
                using (SHA512 sha512 = SHA512.Create())
                {
                    byte[] hash = sha512.ComputeHash(_content);
                    return GetStringFromHash(hash);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte hashByte in hash)
            {
                // "X2" writes each byte as two uppercase hex digits, so 0x0A becomes "0A". This
                // matches the on-disk processor's output, and the final ToUpper changes nothing.
                result.Append(hashByte.ToString("X2"));
            }

            return result.ToString().ToUpper();
        }
    }
}
