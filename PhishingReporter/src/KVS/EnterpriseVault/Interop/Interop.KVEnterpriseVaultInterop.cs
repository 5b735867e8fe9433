#pragma warning disable 1591

namespace KVS.EnterpriseVault.Interop {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Embedded interop type. The CLR treats it as equivalent to the enum of this name in the type
    /// library named by the GUID, so neither may change. Member values cross COM as plain integers
    /// and must stay equal to the library's constants.
    /// </summary>
    [TypeIdentifier("F87EA563-D721-4AF4-99A0-4962ABF25A61", "KVS.EnterpriseVault.Interop.EV_API_DELETION_LEVEL")]
    public enum EV_API_DELETION_LEVEL {
        
        DELETION_LEVEL_SOFT_DELETE = 0,
        
        DELETION_LEVEL_HARD_DELETE = 1,
        
        DELETION_LEVEL_COMPLIANCE = 2,
    }
    
    /// <summary>
    /// This interface contains all methods and properties to access and manage items.
    /// </summary>
    [Guid("D96AF252-8216-4907-AF6B-7DBC93028694")]
    [TypeIdentifier()]
    [ComImport()]
    public interface IItem {
        
        /// <summary>
        /// The ArchiveID of the item which may be used to identify the item in other API calls.
        /// </summary>
        /// <returns>
        /// Return value String
        /// </returns>
        [DispId(1)]
        string ArchiveId {
            // InternalCall with the Runtime code type means there is no managed body; the runtime
            // forwards the call to the COM object. The DispId must match the type library, because
            // it identifies this member in dispatch calls.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            // Getter and setter share DispId 1; COM tells them apart by the kind of call (get or
            // put), not by the ID.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            set;
        }
        
        /// <summary>
        /// The unique ID of the item within the Enterprise Vault.
        /// </summary>
        /// <returns>
        /// Return value String
        /// </returns>
        [DispId(2)]
        string Id {
            // The BSTR returned by COM is converted to a managed string on return.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(2)]
            set;
        }
        
        /// <summary>
        /// Deletes an item.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        void Delete();

        /// <summary>
        /// If the vault is inactive and KVP is configured, DeletionLevel specifies the type of deletion: soft delete, hard delete, or compliance delete.
        /// </summary>
        /// <returns>
        /// Return value DELETION_LEVEL
        /// </returns>
        [DispId(15)]
        EV_API_DELETION_LEVEL DeletionLevel {
            // The level crosses COM as the integer behind the enum, so only 0, 1 and 2 correspond
            // to declared members.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(15)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(15)]
            set;
        }
    }
}
namespace Microsoft.Office.Interop.Outlook {
    using System.Collections;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the Outlook interface ID and must match the type library. Every DispId here must
    /// match the library member it binds to.
    /// </summary>
    [ComImport()]
    [Guid("0006304B-0000-0000-C000-000000000046")]
    public interface AddressEntry {
        
        
        /// <summary>
        /// Returns or sets a String indicating the e-mail address of the AddressEntry. Read-write.
        /// </summary>
        [DispId(12291)]
        string Address {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12291)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(12291)]
            set;
        }
        
        /// <summary>
        /// Returns the ContactItem associated with an AddressEntry object, if it has as associated ContactItem in the Contacts folder. Read-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(64240)]
        ContactItem GetContact();
        
        /// <summary>
        /// Returns an ExchangeUser object that represents the address entry user. Read-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(64241)]
        ExchangeUser GetExchangeUser();
        
        /// <summary>
        /// Returns an OlAddressEntryUserType constant representing the type of the AddressEntry. Read-only.
        /// </summary>
        [DispId(64242)]
        OlAddressEntryUserType AddressEntryUserType {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(64242)]
            get;
        }
    }

    /// <summary>
    /// PropertyAccessor has only a getter, matching its read-only note, so assigning it does not
    /// compile.
    /// </summary>
    [ComImport()]
    [Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment {
        
        
        /// <summary>
        /// Returns a String representing the file name of an attachment. Read-only.
        /// </summary>
        [DispId(14084)]
        string FileName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(14084)]
            get;
        }

        /// <summary>
        /// Saves the specified attachment to the file system.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(104)]
        void SaveAsFile([MarshalAs(UnmanagedType.BStr)] [In()] string Path);
        
        /// <summary>
        /// Returns the PropertyAccessor object associated with the object. Read-only for an Attachment object.
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64253)]
            get;
        }
    }

    /// <summary>
    /// Deriving from IEnumerable lets foreach walk the COM collection through the object's own
    /// enumerator.
    /// </summary>
    [ComImport()]
    [Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments : IEnumerable {
        
        
        /// <summary>
        /// Gets the number of Attachment objects in the collection. Read-only Integer.
        /// </summary>
        [DispId(80)]
        int Count {
            // Valid positions run from 1 to Count, so Count is also the highest index.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(80)]
            get;
        }
        
        /// <summary>
        /// DispId 0 is the default member, which makes this the indexer. The index is marshaled as
        /// a VARIANT, so an integer position starting at 1 is passed as is.
        /// </summary>
        [DispId(0)]
        Attachment this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }

        /// <summary>
        /// Creates a new attachment.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(101)]
        Attachment Add([MarshalAs(UnmanagedType.Struct)] [In()] object Source, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object Type, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object Position, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object DisplayName);
    }

    /// <summary>
    /// Only the members the add-in calls are declared. Each binds to the Outlook member with the
    /// same DispId.
    /// </summary>
    [ComImport()]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder {
        
        
        /// <summary>
        /// Returns or sets an OlItemType constant representing the type of item that forms the default form when any new items are created in the folder, including when new items are created by replying to or forwarding other Microsoft Outlook items. The constant that represents the item type that ultimately is used to create new items depends on interaction between the DefaultMessageClass property and the DefaultItemType property of the Folder object.
        /// </summary>
        [DispId(12550)]
        OlItemType DefaultItemType {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(12550)]
            get;
        }
        
        /// <summary>
        /// Returns a Folders object representing all of the subfolders within the folder, not including subfolders of subfolders. Read-only.
        /// </summary>
        [DispId(8451)]
        Folders Folders {
            // Direct children only, as noted, so walking a whole tree takes recursion, which both
            // reporters do.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(8451)]
            get;
        }
        
        /// <summary>
        /// Returns the Items collection representing all items in the folder.
        /// </summary>
        [DispId(12544)]
        Items Items {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(12544)]
            get;
        }
        
        /// <summary>
        /// Returns or sets a value indicating the folder's display name. Read/write.
        /// </summary>
        [DispId(12289)]
        string Name {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12289)]
            get;
            // A setter is declared, so assigning Name renames the folder in its store.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(12289)]
            set;
        }
        
        /// <summary>
        /// Returns a String representing the fully qualified path of the parent folder. Read-only.
        /// </summary>
        [DispId(64145)]
        string FullFolderPath {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(64145)]
            get;
        }
        
        /// <summary>
        /// Returns the PropertyAccessor object associated with the object. Read-only for a Folder object.
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64253)]
            get;
        }
    }

    /// <summary>
    /// Values 2 and 3 are not members. Keep the gap rather than renumbering, because these numbers
    /// are the library's constants.
    /// </summary>
    public enum OlAttachmentType {
        
        olByValue = 1,
        
        olByReference = 4,
        
        olEmbeddeditem = 5,
        
        olOLE = 6,
    }

    /// <summary>
    /// Contiguous from 0 (none) to 25. The numbers, not the names, are what COM stores, so none may
    /// change.
    /// </summary>
    public enum OlCategoryColor {
        olCategoryColorNone = 0,
        
        olCategoryColorRed = 1,

        olCategoryColorOrange = 2,

        olCategoryColorPeach = 3,

        olCategoryColorYellow = 4,

        olCategoryColorGreen = 5,

        olCategoryColorTeal = 6,

        olCategoryColorOlive = 7,

        olCategoryColorBlue = 8,

        olCategoryColorPurple = 9,

        olCategoryColorMaroon = 10,

        olCategoryColorSteel = 11,

        olCategoryColorDarkSteel = 12,

        olCategoryColorGray = 13,

        olCategoryColorDarkGray = 14,

        olCategoryColorBlack = 15,

        olCategoryColorDarkRed = 16,

        olCategoryColorDarkOrange = 17,

        olCategoryColorDarkPeach = 18,

        olCategoryColorDarkYellow = 19,

        olCategoryColorDarkGreen = 20,

        olCategoryColorDarkTeal = 21,

        olCategoryColorDarkOlive = 22,

        olCategoryColorDarkBlue = 23,

        olCategoryColorDarkPurple = 24,

        olCategoryColorDarkMaroon = 25,
    }

    /// <summary>
    /// olNotExchange is 3, which sits between the Exchange kinds, not at the end. Compare with
    /// named members rather than ranges: "&gt;= olNotExchange" would also match
    /// olAdditionalExchangeMailbox (4).
    /// </summary>
    public enum OlExchangeStoreType {
        
        olPrimaryExchangeMailbox = 0,
        
        olExchangeMailbox = 1,
        
        olExchangePublicFolder = 2,
        
        olNotExchange = 3,
        
        olAdditionalExchangeMailbox = 4,
    }

    /// <summary>
    /// Values jump from 7 to 11. They are passed to COM as these exact integers, so they must not
    /// be compacted.
    /// </summary>
    public enum OlItemType {

        olMailItem = 0,

        olAppointmentItem = 1,

        olContactItem = 2,

        olTaskItem = 3,

        olJournalItem = 4,

        olNoteItem = 5,

        olPostItem = 6,

        olDistributionListItem = 7,

        olMobileItemSMS = 11,

        olMobileItemMMS = 12,
    }

    /// <summary>
    /// olMSG (3) and olMSGUnicode (9) are separate formats with separate values.
    /// </summary>
    public enum OlSaveAsType {
        
        olTXT = 0,
        
        olRTF = 1,
        
        olTemplate = 2,
        
        olMSG = 3,
        
        olDoc = 4,
        
        olHTML = 5,
        
        olVCard = 6,
        
        olVCal = 7,
        
        olICal = 8,
        
        olMSGUnicode = 9,
        
        olMHTML = 10,
    }

    [ComImport()]
    [Guid("00063045-0000-0000-C000-000000000046")]
    public interface Recipient {
        
        /// <summary>
        /// Returns a String indicating the email address for the recipient.
        /// </summary>
        [DispId(12291)]
        string Address {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12291)]
            get;
        }

        /// <summary>
        /// Returns or sets an AddressEntry object associated with a Recipient object.
        /// </summary>
        [DispId(121)]
        AddressEntry AddressEntry {
            // The getter and setter share DispId 121, like the other read-write properties here.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(121)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(121)]
            set;
        }

        /// <summary>
        /// Returns a String indicating the display name of the recipient.
        /// </summary>
        [DispId(12289)]
        string Name {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12289)]
            get;
        }
        
        /// <summary>
        /// Returns or sets an OlMeetingRecipientType constant indicating the type of recipient.
        /// </summary>
        [DispId(3093)]
        int Type {
            // Declared as int rather than an enum, so the raw constant is read or written as a
            // number. The caller decides which enumeration that number belongs to.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3093)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3093)]
            set;
        }
        
        /// <summary>
        /// Returns the PropertyAccessor object associated with the object. Read-only for Recipient objects.
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64253)]
            get;
        }
    }

    [ComImport()]
    [Guid("00063087-0000-0000-C000-000000000046")]
    public interface Selection : IEnumerable {
        
        
        /// <summary>
        /// Returns the number of objects in the collection. Read-only Integer.
        /// </summary>
        [DispId(80)]
        int Count {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(80)]
            get;
        }
        
        /// <summary>
        /// Returns object through IDispatch because a selection can hold different kinds of items.
        /// Cast with "as" and check for null before use.
        /// </summary>
        [DispId(0)]
        object this[[MarshalAs(UnmanagedType.Struct)] [In()] object Index] {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(0)]
            get;
        }
    }

    [Guid("00063001-0000-0000-C000-000000000046")]
    [ComImport()]
    public interface _Application {
        /// <summary>
        /// The reporters reach this through the add-in module and write a line to the report when
        /// it is null, rather than failing.
        /// </summary>
        [DispId(61451)]
        NameSpace Session {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(61451)]
            get;
        }

        /// <summary>
        /// Returns an Explorer object for the current window, or if there is no Explorer object available ,returns Nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(273)]
        Explorer ActiveExplorer();
        
        /// <summary>
        /// Returns an Inspector object for the current (typically topmost) window. If there is no Inspector object available, returns Nothing. Note that the ActiveInspector method returns only Inspector objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(274)]
        Inspector ActiveInspector();

        /// <summary>
        /// Creates a new Outlook item.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(266)]
        object CreateItem([In()] OlItemType ItemType);

        /// <summary>
        /// Creates a new Outlook item from an existing item (template). An Outlook item can be based on an OFT file, MSG file, etc. The item is already filled with some default values if there are any, otherwise it looks like a regular item.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(267)]
        object CreateItemFromTemplate([MarshalAs(UnmanagedType.BStr)] [In()] string TemplatePath, [Optional()] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.Struct)] [In()] object InFolder);

        /// <summary>
        /// Returns the NameSpace object of the specified type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(272)]
        NameSpace GetNamespace([MarshalAs(UnmanagedType.BStr)] [In()] string Type);
    }
}
#pragma warning restore 1591
