namespace PhishingReporter.Dto
{
    /// <summary>
    /// Result of a warning or delete action, sent back by name. Values start at 1, since the
    /// request builder leaves default values out.
    /// </summary>
    public enum ActionStatus
    {
        Completed = 1,
        CompletedWithError,
        ItemNotFound
    }
}
