namespace PhishingReporter.Dto
{
    /// <summary>
    /// Folder kind sent with a report or an investigation result. Stored marks a mail read from the archive.
    /// </summary>
    public enum FolderType
    {
        Inbox = 1,
        JunkEmail = 2,
        Drafts = 3,
        SentItems = 4,
        DeletedItems = 5,
        Others = 6,
        Stored = 7
    }
}
