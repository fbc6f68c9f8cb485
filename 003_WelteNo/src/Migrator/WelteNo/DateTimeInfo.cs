namespace WelteNo
{
    /// <summary>
    /// How a site writes dates and times.
    /// </summary>
    public class DateTimeInfo
    {
        public string ShortDatePattern { get; set; }

        /// <summary>
        /// The time format.
        /// </summary>
        public string Format { get; set; }
    }
}
