namespace PhishingReporter.Dto
{
    /// <summary>
    /// The filter a mail matched in an investigation.
    /// </summary>
    public enum InvestigationFilterTag
    {
        HeaderIp,
        HeaderSubject,
        HeaderFrom,
        HeaderTo,
        HeaderCc,
        HeaderBcc,
        HeaderSenderName,
        BodyUrl,
        BodyKeyword,
        BodyRegex,
        AttachmentSize,
        AttachmentName,
        AttachmentMd5,
        AttachmentSha512,
        AttachmentExtension
    }
}
