namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// The state of a Google Cloud Print job (the values of the service's job summary).
    /// </summary>
    public enum JobState
    {
        Draft = 1,
        Queued,
        InProgress,
        Pause,
        Done,
        Cancelled,
        Error,
        Expired
    }
}
