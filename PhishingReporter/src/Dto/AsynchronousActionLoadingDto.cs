namespace PhishingReporter.Dto
{
    /// <summary>
    /// The loading indicator of the running button action, if any.
    /// </summary>
    public class AsynchronousActionLoadingDto
    {
        public static AsynchronousActionLoadingDto Current { get; set; }

        public void LoadingStop()
        {
            if (Current == this)
            {
                Current = null;
            }
        }
    }
}
