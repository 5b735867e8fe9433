namespace PhishingReporter.Dto
{
    /// <summary>
    /// Result of a warning or delete action, sent back by name.
    /// </summary>
    public enum ActionStatus
    {
        Completed,
        CompletedWithError,
        ItemNotFound
    }
}
