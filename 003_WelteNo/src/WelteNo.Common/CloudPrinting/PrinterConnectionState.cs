namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// How a Google Cloud Print printer is connected to the service.
    /// </summary>
    public enum PrinterConnectionState
    {
        Unknown = 0,
        NotConfigured,
        Online,
        Offline
    }
}
