namespace WelteNo.Common
{
    /// <summary>
    /// A MailChimp list (audience): its id and name.
    /// </summary>
    public class MailChimpListData
    {
        public string id { get; set; }

        public string name { get; set; }
    }
}
