#pragma warning disable 1591

namespace KVS.EnterpriseVault.Interop {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;


    /// <summary>
    /// The vault's content management object, created by class ID where it is used. Its type library
    /// is not at hand, so the Guid is the class ID the add-in activates and the DispId is the
    /// property's position.
    /// </summary>
    [ComImport()]
    [TypeIdentifier()]
    [Guid("E4BE20A4-9EF1-4B05-9117-AF43EAB4B295")]
    public interface ContentManagementAPI {

        /// <summary>
        /// The item object on which the archive and item IDs are set before Delete.
        /// </summary>
        [DispId(1)]
        IItem Item {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1)]
            get;
        }
    }
}
// The Outlook types carry no [TypeIdentifier]: a host stand-in that references the add-in implements them, and
// Mono has no type equivalence that would match a copy of them.
namespace Microsoft.Office.Interop.Outlook {
    using System.Collections;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The session: accounts, the current user, default folders and items by entry ID.
    /// </summary>
    [ComImport()]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface NameSpace {

        /// <summary>
        /// Returns an Accounts collection object that represents all the Account objects in the current profile. Read-only.
        /// </summary>
        [DispId(64208)]
        Accounts Accounts {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64208)]
            get;
        }

        /// <summary>
        /// Returns the display name of the currently logged-on user as a Recipient object. Read-only.
        /// </summary>
        [DispId(8449)]
        Recipient CurrentUser {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(8449)]
            get;
        }

        /// <summary>
        /// Returns a Folder object that represents the default folder of the requested type for the current profile.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(8459)]
        MAPIFolder GetDefaultFolder([In()] OlDefaultFolders FolderType);

        /// <summary>
        /// Returns a Microsoft Outlook item identified by the specified entry ID (if valid). Declared dynamic, like every IDispatch result the add-in assigns to a typed variable.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(8457)]
        dynamic GetItemFromID([MarshalAs(UnmanagedType.BStr)] [In()] string EntryIDItem, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object EntryIDStore);
    }

    [ComImport()]
    [Guid("000630C5-0000-0000-C000-000000000046")]
    public interface Account {

        /// <summary>
        /// Returns a String representing the display name of the e-mail Account. Read-only.
        /// </summary>
        [DispId(12289)]
        string DisplayName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12289)]
            get;
        }

        /// <summary>
        /// Returns a String representing the user name for the Account. Read-only.
        /// </summary>
        [DispId(64211)]
        string UserName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(64211)]
            get;
        }

        /// <summary>
        /// Returns a String representing the Simple Mail Transfer Protocol (SMTP) address for the Account. Read-only.
        /// </summary>
        [DispId(64212)]
        string SmtpAddress {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(64212)]
            get;
        }

        /// <summary>
        /// Returns a Recipient object that represents the current user identity for the account. Read-only.
        /// </summary>
        [DispId(64622)]
        Recipient CurrentUser {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64622)]
            get;
        }

        /// <summary>
        /// Returns a Store object that represents the default delivery store for the account. Read-only.
        /// </summary>
        [DispId(64614)]
        Store DeliveryStore {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64614)]
            get;
        }
    }

    /// <summary>
    /// foreach walks the accounts through the collection's own enumerator.
    /// </summary>
    [ComImport()]
    [Guid("000630C4-0000-0000-C000-000000000046")]
    public interface Accounts : IEnumerable {

        /// <summary>
        /// Returns an Integer indicating the count of objects in the specified collection. Read-only.
        /// </summary>
        [DispId(80)]
        int Count {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(80)]
            get;
        }

        /// <summary>
        /// Returns an Account object by its 1-based position or its display name.
        /// </summary>
        [DispId(0)]
        Account this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
    }

    [ComImport()]
    [Guid("000630C7-0000-0000-C000-000000000046")]
    public interface Store {

        /// <summary>
        /// Returns a Categories collection that represents all the categories that are defined for the Store. Read-only.
        /// </summary>
        [DispId(64421)]
        Categories Categories {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64421)]
            get;
        }

        /// <summary>
        /// Returns a Folder object representing the root-level folder of the Store.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(64219)]
        MAPIFolder GetRootFolder();
    }

    [ComImport()]
    [Guid("000630E4-0000-0000-C000-000000000046")]
    public interface Categories {

        /// <summary>
        /// Returns a Category by its 1-based position or its name; null when no category has that name.
        /// </summary>
        [DispId(0)]
        object this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(0)]
            get;
        }

        /// <summary>
        /// Creates a new Category object and appends it to the Categories collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(95)]
        object Add([MarshalAs(UnmanagedType.BStr)] [In()] string Name, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object Color, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object ShortcutKey);
    }

    [ComImport()]
    [Guid("00063003-0000-0000-C000-000000000046")]
    public interface Explorer {

        /// <summary>
        /// Returns or sets a Folder object that represents the current folder displayed in the explorer.
        /// </summary>
        [DispId(8449)]
        MAPIFolder CurrentFolder {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(8449)]
            get;
        }

        /// <summary>
        /// Returns a Selection object that contains the item or items that are selected in the explorer window. Read-only.
        /// </summary>
        [DispId(8706)]
        Selection Selection {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(8706)]
            get;
        }
    }

    [ComImport()]
    [Guid("00063005-0000-0000-C000-000000000046")]
    public interface Inspector {

        /// <summary>
        /// Returns an Object representing the current item being displayed in the inspector. Read-only.
        /// </summary>
        [DispId(8450)]
        object CurrentItem {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(8450)]
            get;
        }
    }

    /// <summary>
    /// The folder object Outlook hands out; it carries the MAPIFolder members, so a Folder is passed wherever a MAPIFolder is taken.
    /// </summary>
    [ComImport()]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface Folder : MAPIFolder {
    }

    [ComImport()]
    [Guid("00063040-0000-0000-C000-000000000046")]
    public interface Folders {

        /// <summary>
        /// Returns an Integer indicating the count of objects in the specified collection. Read-only.
        /// </summary>
        [DispId(80)]
        int Count {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(80)]
            get;
        }

        /// <summary>
        /// Returns a subfolder by its 1-based position or its name.
        /// </summary>
        [DispId(0)]
        MAPIFolder this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
    }

    [ComImport()]
    [Guid("00063041-0000-0000-C000-000000000046")]
    public interface Items : IEnumerable {

        /// <summary>
        /// Returns an Integer indicating the count of objects in the specified collection. Read-only.
        /// </summary>
        [DispId(80)]
        int Count {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(80)]
            get;
        }

        /// <summary>
        /// Returns an item by its 1-based position. Declared dynamic, so a member of the item can be called on it directly.
        /// </summary>
        [DispId(0)]
        dynamic this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(0)]
            get;
        }

        /// <summary>
        /// Applies a filter to the Items collection, returning a new collection containing all of the items from the original that match the filter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(100)]
        Items Restrict([MarshalAs(UnmanagedType.BStr)] [In()] string Filter);
    }

    [ComImport()]
    [Guid("000630C9-0000-0000-C000-000000000046")]
    public interface ExchangeUser {

        /// <summary>
        /// Returns a String value that represents the primary Simple Mail Transfer Protocol (SMTP) address for the ExchangeUser. Read-only.
        /// </summary>
        [DispId(64245)]
        string PrimarySmtpAddress {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(64245)]
            get;
        }
    }

    [ComImport()]
    [Guid("00063021-0000-0000-C000-000000000046")]
    public interface ContactItem {

        /// <summary>
        /// Returns or sets a String representing the e-mail address of the first e-mail entry for the contact.
        /// </summary>
        [DispId(32899)]
        string Email1Address {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(32899)]
            get;
        }
    }

    [ComImport()]
    [Guid("0006302D-0000-0000-C000-000000000046")]
    public interface PropertyAccessor {

        /// <summary>
        /// Returns an Object that represents the value of the property specified by SchemaName. Declared dynamic (a VARIANT), so the add-in assigns it to a string or casts it to bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(64251)]
        dynamic GetProperty([MarshalAs(UnmanagedType.BStr)] [In()] string SchemaName);
    }

    [ComImport()]
    [Guid("0006303B-0000-0000-C000-000000000046")]
    public interface Recipients : IEnumerable {

        /// <summary>
        /// Returns an Integer indicating the count of objects in the specified collection. Read-only.
        /// </summary>
        [DispId(80)]
        int Count {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(80)]
            get;
        }

        /// <summary>
        /// Returns a Recipient by its 1-based position or its name.
        /// </summary>
        [DispId(0)]
        Recipient this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
    }

    /// <summary>
    /// Only the members the add-in calls are declared. The setters are declared where the add-in
    /// assigns the property, for example on the information mail it builds.
    /// </summary>
    [ComImport()]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem {

        /// <summary>
        /// Returns an Attachments object that represents all the attachments for the specified item. Read-only.
        /// </summary>
        [DispId(63509)]
        Attachments Attachments {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(63509)]
            get;
        }

        /// <summary>
        /// Returns or sets a String representing the display list of blind carbon copy (BCC) names for a MailItem.
        /// </summary>
        [DispId(3586)]
        string BCC {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3586)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(3586)]
            set;
        }

        /// <summary>
        /// Returns or sets a String representing the clear-text body of the Outlook item.
        /// </summary>
        [DispId(37120)]
        string Body {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(37120)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(37120)]
            set;
        }

        /// <summary>
        /// Returns or sets a String representing the categories assigned to the Outlook item, separated by commas.
        /// </summary>
        [DispId(36865)]
        string Categories {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(36865)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(36865)]
            set;
        }

        /// <summary>
        /// Returns or sets a String representing the display list of carbon copy (CC) names for a MailItem.
        /// </summary>
        [DispId(3587)]
        string CC {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3587)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(3587)]
            set;
        }

        /// <summary>
        /// Returns a String representing the unique Entry ID of the object. Read-only.
        /// </summary>
        [DispId(61470)]
        string EntryID {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(61470)]
            get;
        }

        /// <summary>
        /// Returns a PropertyAccessor object that supports creating, getting, setting, and deleting properties of the parent MailItem object. Read-only.
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64253)]
            get;
        }

        /// <summary>
        /// Returns a Date indicating the date and time at which the item was received. Read-only.
        /// </summary>
        [DispId(3590)]
        System.DateTime ReceivedTime {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(3590)]
            get;
        }

        /// <summary>
        /// Returns a Recipients collection that represents all the recipients for the Outlook item. Read-only.
        /// </summary>
        [DispId(63508)]
        Recipients Recipients {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(63508)]
            get;
        }

        /// <summary>
        /// Returns or sets an AddressEntry object that corresponds to the user of the account from which the MailItem is sent.
        /// </summary>
        [DispId(64635)]
        AddressEntry Sender {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64635)]
            get;
        }

        /// <summary>
        /// Returns a String indicating the display name of the sender for the Outlook item. Read-only.
        /// </summary>
        [DispId(3098)]
        string SenderName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3098)]
            get;
        }

        /// <summary>
        /// Returns or sets an Account object that represents the account under which the MailItem is to be sent.
        /// </summary>
        [DispId(64209)]
        Account SendUsingAccount {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64209)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(64209)]
            set;
        }

        /// <summary>
        /// Returns or sets a String indicating the subject for the Outlook item.
        /// </summary>
        [DispId(55)]
        string Subject {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(55)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(55)]
            set;
        }

        /// <summary>
        /// Returns or sets a semicolon-delimited String list of display names for the To recipients for the Outlook item.
        /// </summary>
        [DispId(3588)]
        string To {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3588)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(3588)]
            set;
        }

        /// <summary>
        /// Deletes an object from the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(61514)]
        void Delete();

        /// <summary>
        /// Moves a Microsoft Outlook item to a new folder and returns the moved item. Declared dynamic, like every IDispatch result the add-in assigns to a typed variable.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(61492)]
        dynamic Move([MarshalAs(UnmanagedType.Interface)] [In()] MAPIFolder DestFldr);

        /// <summary>
        /// Saves the Microsoft Outlook item to the current folder or, if this is a new item, to the Outlook default folder for the item type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(61512)]
        void Save();

        /// <summary>
        /// Saves the Microsoft Outlook item to the specified path and in the format of the specified file type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(61521)]
        void SaveAs([MarshalAs(UnmanagedType.BStr)] [In()] string Path, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object Type);

        /// <summary>
        /// Sends the e-mail message.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(61557)]
        void Send();
    }

    /// <summary>
    /// Folder kinds GetDefaultFolder takes. The numbers are the library's constants and have gaps.
    /// </summary>
    public enum OlDefaultFolders {

        olFolderDeletedItems = 3,

        olFolderSentMail = 5,

        olFolderInbox = 6,

        olFolderDrafts = 16,

        olFolderJunk = 23,
    }

    /// <summary>
    /// Kind of an AddressEntry; the numbers are the library's constants.
    /// </summary>
    public enum OlAddressEntryUserType {

        olExchangeUserAddressEntry = 0,

        olExchangeRemoteUserAddressEntry = 5,

        olOutlookContactAddressEntry = 10,

        olSmtpAddressEntry = 30,
    }
}
#pragma warning restore 1591
