/*
 * Decides whether an Outlook folder is a mail folder the user can read, and classifies a folder by
 * its name. To be accessible, the folder's default item type must be mail, and the Read flag of
 * the AccessLevel enum must be set in the folder's access property. That property is read as an
 * integer through the MAPI property accessor.
 */
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhishingReporter.Extensions
{

    public static class FolderExtensions
    {
        public static bool IsFolderAccessible(this MAPIFolder folder)
        {
            return IsFolderSuitable(folder) && IsFolderReadable(GetFolderAccessProperty(folder));
        }

        public static FolderType GetFolderType(this MAPIFolder folder)
        {
            return FolderTypeOperation.GetFolderType(folder.Name);
        }

        private static bool IsFolderSuitable(this MAPIFolder folder)
        {
            return folder.DefaultItemType == OlItemType.olMailItem;
        }

        private static int GetFolderAccessProperty(MAPIFolder folder)
        {
            try
            {
                object propertyValue = folder.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0FF40003");

                return Convert.ToInt32(propertyValue);
            }
            catch (System.Exception e)
            {
                Logging.Logger.LogDebug("GetFolderAccessProperty : " + e.ToString());
                // On failure 0 is used; with no bits set, only a zero-valued level could then
                // count as present.
                return 0;
            }
        }

        private static bool IsFolderReadable(int propertyValue)
        {
            return GetFolderAccessLevels(propertyValue).Any(accessValue =>
                accessValue == (int)AccessLevel.Read);
        }

        private static IEnumerable<int> GetFolderAccessLevels(int folderAccessValue)
        {
            var accessLevels = new List<int>();

            foreach (AccessLevel level in Enum.GetValues(typeof(AccessLevel)))
            {
                // A level counts only when all of its bits are set; for example, the value 3
                // matches levels valued 1, 2 or 3 but not 4.
                if ((folderAccessValue & (int)level) == (int)level)
                {
                    accessLevels.Add((int)level);
                }
            }

            return accessLevels;
        }
    }

}
