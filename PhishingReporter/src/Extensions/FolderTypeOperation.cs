/*
 * Maps default folder display names, in English and Turkish, to FolderType values through a static
 * dictionary that the static constructor fills once.
 */
using PhishingReporter.Dto;
using System.Collections.Generic;

namespace PhishingReporter.Extensions
{
    public static class FolderTypeOperation
    {
        /// <summary>
        /// Keys are exact display names, so supporting another language means adding its names
        /// here.
        /// </summary>
        private static readonly Dictionary<string, FolderType> FolderTypesByName;

        static FolderTypeOperation()
        {
            if (IsFolderTypesByNameNull())
            {
                FolderTypesByName = new Dictionary<string, FolderType>
                {
                    { "Inbox", FolderType.Inbox },
                    { "Gelen Kutusu", FolderType.Inbox },
                    { "Junk Email", FolderType.JunkEmail },
                    { "Gereksiz E-posta", FolderType.JunkEmail },
                    { "Drafts", FolderType.Drafts },
                    { "Taslaklar", FolderType.Drafts },
                    { "Sent Items", FolderType.SentItems },
                    { "Gönderilmiş Öğeler", FolderType.SentItems },
                    { "Deleted Items", FolderType.DeletedItems },
                    { "Silinmiş Öğeler", FolderType.DeletedItems }
                };
            }
        }

        /// <summary>
        /// The lookup uses the dictionary's default case-sensitive comparer. "Inbox" gives Inbox,
        /// while "inbox" or a renamed folder gives Others. A null name throws from TryGetValue.
        /// </summary>
        public static FolderType GetFolderType(string folderName)
        {
            //folder name english or another language and turn to custom FolderType
            return !FolderTypesByName.TryGetValue(folderName, out FolderType type) ? FolderType.Others : type;
        }

        private static bool IsFolderTypesByNameNull()
        {
            return FolderTypesByName == null;
        }
    }
}
