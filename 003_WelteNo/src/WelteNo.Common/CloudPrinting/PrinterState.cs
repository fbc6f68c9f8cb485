namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// The state of a Google Cloud Print printer (the values of the service's printer summary).
    /// </summary>
    public enum PrinterState
    {
        Idle = 0,
        Processing,
        Stopped,
        Offline
    }
}
