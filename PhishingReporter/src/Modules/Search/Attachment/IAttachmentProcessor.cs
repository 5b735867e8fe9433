namespace PhishingReporter.Modules.Search.Attachment
{
    /// <summary>
    /// Reads size and hashes of one attachment at a time; SetAttachment points it at the next one.
    /// </summary>
    public interface IAttachmentProcessor
    {
        void SetAttachment(Microsoft.Office.Interop.Outlook.Attachment attachment);
        long GetSize();
        string GetMd5();
        string GetSha512();
    }
}
