/*
 * Checks a mail's attachments against a list of attachment filters and returns a tag for each
 * match. Search stores the mail and filters in the inherited Mail and Filters, then runs five
 * checks in a fixed order: size, name, MD5, SHA-512, extension. Each check loops over attachments
 * and, for each one, over the filters that set its field, adding one tag per matching pair, so the
 * same tag can appear more than once. Size and hash values come from an IAttachmentProcessor that
 * is loaded per attachment, while name and extension are read from FileName. COM objects are
 * released after use, and Clean deletes extracted temporary files unless attachments are processed
 * on the fly.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace PhishingReporter.Modules.Search.Attachment
{
    using System.Runtime.InteropServices;
    using System.IO;
    using Helper;
    using Dto;
    using Extensions;
    using Logging;

    [ComVisible(false)]
    public class AttachmentSearchProcessor : SearchProcessor<InvestigationAttachmentDto>
    {
        /// <summary>
        /// A single processor serves every check. SetAttachment must run before each GetSize,
        /// GetMd5 or GetSha512 call so those methods read the current attachment.
        /// </summary>
        private readonly IAttachmentProcessor _attachmentProcessor;

        public AttachmentSearchProcessor()
        {
            _attachmentProcessor = AttachmentProcessorFactory.CreateAttachmentProcessor();
        }

        /// <summary>
        /// Mail and Filters are instance state that the helper methods read, so each call replaces
        /// the previous call's values. Tags come out grouped in check order, with size tags first.
        /// </summary>
        public override List<InvestigationFilterTag> Search(MailItem mail, List<InvestigationAttachmentDto> filters)
        {
            Mail = mail;
            Filters = filters;

            var result = new List<InvestigationFilterTag>();

            var sizeEqualResult = GetSizeEqualResult();
            if (sizeEqualResult.Count > 0)
            {
                result.AddRange(sizeEqualResult);
            }

            var nameEqualResult = GetNameEqualResult();
            if (nameEqualResult.Count > 0)
            {
                result.AddRange(nameEqualResult);
            }

            var md5EqualResult = GetMd5EqualResult();
            if (md5EqualResult.Count > 0)
            {
                result.AddRange(md5EqualResult);
            }

            var sha512EqualResult = GetSha512EqualResult();
            if (sha512EqualResult.Count > 0)
            {
                result.AddRange(sha512EqualResult);
            }

            var extensionEqualResult = GetExtensionEqualResult();
            if (extensionEqualResult.Count > 0)
            {
                result.AddRange(extensionEqualResult);
            }

            // Runs only after all five checks have finished reading the attachments.
            Clean();

            return result;
        }

        private List<InvestigationFilterTag> GetSizeEqualResult()
        {
            var result = new List<InvestigationFilterTag>();
            if (Filters.Count <= 0)
            {
                return result;
            }

            // Skips the walk only when every filter's size is exactly zero. Filters with no size
            // pass this test and are then skipped one at a time below.
            if (Filters.All(p => p.Size == 0))
            {
                return result;
            }

            var attachmentList = Mail.Attachments;
            try
            {
                // The attachment is fetched again for each filter and released after it. For
                // example, 2 attachments and 3 size filters give 6 fetches and up to 6 tags.
                for (int i = 1; i <= attachmentList.Count; i++)
                {
                    foreach (var f in Filters)
                    {
                        if (f.Size == null || !f.Size.IsNumericAndGreaterThenZero())
                        {
                            continue;
                        }

                        var attachment = attachmentList[i];
                        _attachmentProcessor.SetAttachment(attachment);

                        try
                        {
                            Logger.LogDebug($"Attachment-Size | Subject : | {Mail.Subject} | Filter : | {f.Size} Real : | {_attachmentProcessor.GetSize()} | Match : {f.Size == _attachmentProcessor.GetSize()}");
                            if (f.Size == _attachmentProcessor.GetSize())
                            {
                                result.Add(InvestigationFilterTag.AttachmentSize);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(attachment);
                        }
                    }
                }

                return result;
            }
            finally
            {
                // Releases the collection even when a check throws; the exception still propagates
                // out of Search.
                ComHelper.ReleaseComObject(attachmentList);
            }
        }

        private List<InvestigationFilterTag> GetNameEqualResult()
        {
            var result = new List<InvestigationFilterTag>();
            if (Filters.Count <= 0)
            {
                return result;
            }

            // Only a list where every name is null is skipped here. Blank names pass this test and
            // are skipped one at a time below.
            if (Filters.All(p => p.Name == null))
            {
                return result;
            }

            var attachmentList = Mail.Attachments;
            try
            {
                for (int i = 1; i <= attachmentList.Count; i++)
                {
                    foreach (var f in Filters)
                    {
                        if (string.IsNullOrWhiteSpace(f.Name))
                        {
                            continue;
                        }

                        var attachment = attachmentList[i];
                        try
                        {
                            // A case-insensitive substring test. For example, a filter of
                            // "invoice" matches "Invoice_01.PDF". The continue stops a second tag
                            // for the same pair.
                            if (attachment.FileName.IndexOf(f.Name, System.StringComparison.InvariantCultureIgnoreCase) > -1)
                            {
                                result.Add(InvestigationFilterTag.AttachmentName);
                                continue;
                            }

                            if (Path.GetFileNameWithoutExtension(attachment.FileName).IndexOf(f.Name, System.StringComparison.InvariantCultureIgnoreCase) > -1)
                            {
                                result.Add(InvestigationFilterTag.AttachmentName);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(attachment);
                        }
                    }
                }

                return result;
            }
            finally
            {
                ComHelper.ReleaseComObject(attachmentList);
            }
        }

        private List<InvestigationFilterTag> GetMd5EqualResult()
        {
            var result = new List<InvestigationFilterTag>();
            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Md5 == null))
            {
                return result;
            }

            var attachmentList = Mail.Attachments;
            try
            {
                for (int i = 1; i <= attachmentList.Count; i++)
                {
                    foreach (var f in Filters)
                    {
                        if (string.IsNullOrWhiteSpace(f.Md5))
                        {
                            continue;
                        }

                        var attachment = attachmentList[i];
                        _attachmentProcessor.SetAttachment(attachment);
                        try
                        {
                            // The filter is uppercased and compared ordinally, so a match requires
                            // GetMd5 to return uppercase hex.
                            Logger.LogDebug($"Attachment-Md5 | Subject : | {Mail.Subject} | Filter : | {f.Md5.ToUpper()} Real : | {_attachmentProcessor.GetMd5()} | Match : {_attachmentProcessor.GetMd5().Equals(f.Md5.ToUpper())}");
                            if (_attachmentProcessor.GetMd5().Equals(f.Md5.ToUpper()))
                            {
                                result.Add(InvestigationFilterTag.AttachmentMd5);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(attachment);
                        }
                    }
                }

                return result;
            }
            finally
            {
                ComHelper.ReleaseComObject(attachmentList);
            }
        }

        private List<InvestigationFilterTag> GetSha512EqualResult()
        {
            var result = new List<InvestigationFilterTag>();
            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Sha512 == null))
            {
                return result;
            }

            var attachmentList = Mail.Attachments;
            try
            {
                for (int i = 1; i <= attachmentList.Count; i++)
                {
                    foreach (var f in Filters)
                    {
                        if (string.IsNullOrWhiteSpace(f.Sha512))
                        {
                            continue;
                        }

                        var attachment = attachmentList[i];
                        _attachmentProcessor.SetAttachment(attachment);
                        try
                        {
                            // Same comparison as MD5: the filter is uppercased, and GetSha512 must
                            // return uppercase text for a match.
                            Logger.LogDebug($"Attachment-Sha512 | Subject : | {Mail.Subject} | Filter : | {f.Sha512.ToUpper()} Real : | {_attachmentProcessor.GetSha512()} | Match : {_attachmentProcessor.GetSha512().Equals(f.Sha512.ToUpper())}");
                            if (_attachmentProcessor.GetSha512().Equals(f.Sha512.ToUpper()))
                            {
                                result.Add(InvestigationFilterTag.AttachmentSha512);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(attachment);
                        }
                    }
                }

                return result;
            }
            finally
            {
                ComHelper.ReleaseComObject(attachmentList);
            }
        }

        private List<InvestigationFilterTag> GetExtensionEqualResult()
        {
            var result = new List<InvestigationFilterTag>();
            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Extension == null))
            {
                return result;
            }

            var attachmentList = Mail.Attachments;
            try
            {
                for (int i = 1; i <= attachmentList.Count; i++)
                {
                    foreach (var f in Filters)
                    {
                        if (string.IsNullOrWhiteSpace(f.Extension))
                        {
                            continue;
                        }

                        var attachment = attachmentList[i];
                        try
                        {
                            // FileInfo.Extension keeps the leading dot, so "report.PDF" gives
                            // ".PDF".
                            var fi = new FileInfo(attachment.FileName);
                            var extension = fi.Extension;
                            // Accepts a filter with or without the dot. For example, "PDF" lowers
                            // to "pdf", fails the first test against ".pdf", then matches as
                            // ".pdf".
                            if (f.Extension.ToLowerEng().Equals(extension.ToLowerEng()) || ("." + f.Extension.ToLowerEng()).Equals(extension.ToLowerEng()))
                            {
                                result.Add(InvestigationFilterTag.AttachmentExtension);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(attachment);
                        }
                    }
                }

                return result;
            }
            finally
            {
                ComHelper.ReleaseComObject(attachmentList);
            }
        }

        private void Clean()
        {
            // With on-the-fly processing, no files are deleted here.
            if (AppSettings.IsProcessAttachmentOnTheFly)
            {
                return;
            }

            var attachments = Mail.Attachments;
            for (int i = 1; i <= attachments.Count; i++)
            {
                var attachment = attachments[i];

                // Delete temporary extracted attachment file when the process is done
                var extractedFilePath = Path.Combine(AppSettings.TempPath, attachment.FileName);
                // Path.Combine returns FileName unchanged when it is rooted, and ".." segments can
                // point outside the temp folder. This check allows deletion only of paths that
                // resolve inside TempPath.
                if (IsInsideFolder(AppSettings.TempPath, extractedFilePath))
                {
                    FileHelper.DeleteFileIfExists(extractedFilePath);
                }

                ComHelper.ReleaseComObject(attachment);
            }

            ComHelper.ReleaseComObject(attachments);
        }

        /// <summary>
        /// Resolves both paths to full form and makes sure the base ends with a separator, so a
        /// base of C:\Temp does not match C:\Temp2\a.txt. An empty base means the current
        /// directory, and the prefix test ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
