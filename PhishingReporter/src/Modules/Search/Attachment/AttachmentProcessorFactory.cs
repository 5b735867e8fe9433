/*
 * Picks the attachment processor from AppSettings.IsProcessAttachmentOnTheFly: when it is false,
 * attachments are saved to disk and read back; when it is true, they are hashed in memory.
 */
namespace PhishingReporter.Modules.Search.Attachment
{
    public static class AttachmentProcessorFactory
    {
        public static IAttachmentProcessor CreateAttachmentProcessor()
        {
            if (!AppSettings.IsProcessAttachmentOnTheFly)
            {
                return new AttachmentProcessorOnTheDisk();
            }

            return new AttachmentProcessorOnTheFly();
        }
    }
}
