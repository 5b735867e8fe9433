namespace PhishingReporter.Dto
{
    public class InvestigationAttachmentDto
    {
        /// <summary>
        /// Size in bytes; null or 0 when the filter has none.
        /// </summary>
        public long? Size { get; set; }
        public string Name { get; set; }
        public string Md5 { get; set; }
        public string Sha512 { get; set; }
        public string Extension { get; set; }
    }
}
