/*
 * Saves an Outlook attachment into AppSettings.TempPath, then reports its size and its MD5 or
 * SHA-512 hash by reading the saved file back. SetAttachment must run first, because it records
 * the file and a success flag. Every getter checks that flag and returns 0 or an empty string when
 * the save failed or never happened. Failures are logged at debug level and swallowed, not thrown.
 * Hashes come out as uppercase hex with no separators, the same format the in-memory processor
 * produces, so both modes give comparable values.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Logging;

namespace PhishingReporter.Modules.Search.Attachment
{
    public class AttachmentProcessorOnTheDisk : IAttachmentProcessor
    {
        /// <summary>
        /// Set only by a successful SetAttachment. After a later failed call it can still point at
        /// the previous file, which is why every reader checks _isFileExist first.
        /// </summary>
        private FileInfo _attachmentFile;
        private bool _isFileExist;

        public void SetAttachment(Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            try
            {
                // Path.GetFileName keeps only the last path segment, so any directory part of the
                // attachment's name is dropped and the file is written directly in TempPath. "."
                // and ".." are rejected because they name directories, not files.
                var fileName = Path.GetFileName(attachment.FileName);
                if (string.IsNullOrWhiteSpace(fileName) || fileName.Trim() == "." || fileName.Trim() == "..")
                {
                    throw new ArgumentException("Invalid attachment file name: " + attachment.FileName);
                }
                var targetFile = Path.Combine(AppSettings.TempPath, fileName);
                attachment.SaveAsFile(targetFile);
                _attachmentFile = new FileInfo(targetFile);
                _isFileExist = true;
            }
            catch (System.Exception ex)
            {
                // Any failure, including the name check above, leaves the processor in the no-file
                // state instead of throwing to the caller.
                Logger.LogDebug("SetAttachment : " + ex);
                _isFileExist = false;
            }
        }

        public long GetSize()
        {
            if (!_isFileExist) return 0;
            return _attachmentFile.Length;
        }

        public string GetMd5()
        {
            if (!_isFileExist) return string.Empty;
            using (var md5 = new MD5CryptoServiceProvider())
            {
                try
                {
                    // GetFileStream returns null instead of throwing when the file cannot be
                    // opened, hence the null check inside the using block.
                    using (FileStream fileStream = GetFileStream(_attachmentFile.FullName))
                    {
                        if (fileStream == null)
                        {
                            return string.Empty;
                        }
                        byte[] data = md5.ComputeHash(fileStream);
                        fileStream.Close();
                        return GetHashData(data);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogDebug("GetMd5 : " + ex);
                    return string.Empty;
                }
            }
        }

        public string GetSha512()
        {
            if (!_isFileExist) return string.Empty;

            using (var sha512 = new SHA512CryptoServiceProvider())
            {
                try
                {
                    using (FileStream fileStream = GetFileStream(_attachmentFile.FullName))
                    {
                        if (fileStream == null)
                        {
                            return string.Empty;
                        }
                        byte[] data = sha512.ComputeHash(fileStream);
                        fileStream.Close();
                        return GetHashData(data);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogDebug("GetSha512 : " + ex);
                    return string.Empty;
                }
            }
        }

        private FileStream GetFileStream(string path)
        {
            try
            {
                if (!_isFileExist) return null;
                // FileShare.ReadWrite lets the file be opened for reading even while another
                // handle has it open for writing.
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (System.Exception ex)
            {
                Logger.LogDebug("GetFileStream : " + ex);
                return null;
            }

        }
        
        private static string GetHashData(byte[] data)
        {
            // BitConverter gives uppercase byte pairs joined by dashes, so {0xAB, 0x0C} becomes
            // "AB-0C" and then "AB0C" once the dashes are removed. MD5 yields 32 characters and
            // SHA-512 yields 128.
            return BitConverter.ToString(data).Replace("-", "");
        }
    }
}
