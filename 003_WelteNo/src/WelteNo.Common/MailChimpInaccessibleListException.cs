using FenmeBex.Activities.Common;

namespace WelteNo.Common
{
    /// <summary>
    /// The MailChimp account has no list of that name.
    /// </summary>
    public class MailChimpInaccessibleListException : HweException
    {
        public MailChimpInaccessibleListException(string listName)
            : base(string.Format("The MailChimp list '{0}' does not exist or cannot be accessed with this API key.", listName))
        {
        }
    }
}
