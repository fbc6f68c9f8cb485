namespace FenmeBex.Activities.Common.HWE2013
{
    /// <summary>
    /// The SharePoint credentials an action keeps in its TokenSharePoint, LoginPassSharePoint and TokenSPAutoLogon
    /// store properties without declaring ISPWF (the Word and Office document actions).
    /// </summary>
    public class StoredSharePointCredentials : ISPWF
    {
        private readonly object action;

        public StoredSharePointCredentials(object action)
        {
            this.action = action;
        }

        public string TokenSharePoint
        {
            get { return Stored("TokenSharePoint"); }
        }

        public string LoginPassSharePoint
        {
            get { return Stored("LoginPassSharePoint"); }
        }

        public string TokenSPAutoLogon
        {
            get { return Stored("TokenSPAutoLogon"); }
        }

        private string Stored(string propertyName)
        {
            var property = action.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(action) as string;
        }
    }
}
