namespace WelteNo.Common.Exchange
{
    /// <summary>
    /// The advanced properties of a calendar item: reminder (minutes before the start), importance (0 low, 1 normal,
    /// 2 high), whether responses are requested and new times may be proposed, and the categories separated by ';'.
    /// </summary>
    public class ExchangeAppointmentModel
    {
        public int Reminder { get; set; }
        public int Importance { get; set; }
        public bool IsResponseRequested { get; set; }
        public bool AllowNewTimeProposal { get; set; }
        public string Categories { get; set; }
    }
}
