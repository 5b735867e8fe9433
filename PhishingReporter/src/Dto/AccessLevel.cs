using System;

namespace PhishingReporter.Dto
{
    /// <summary>
    /// Bits of the MAPI access property PR_ACCESS (0x0FF40003).
    /// </summary>
    [Flags]
    public enum AccessLevel
    {
        Modify = 1,
        Read = 2,
        Delete = 4,
        CreateHierarchy = 8,
        CreateContents = 16,
        CreateAssociated = 32
    }
}
