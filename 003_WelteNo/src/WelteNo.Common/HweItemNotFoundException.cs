using System;
using FenmeBex.Activities.Common;

namespace WelteNo.Common
{
    /// <summary>
    /// A SharePoint object (file, folder, list, item, user, group, term) that the action looks for does not exist.
    /// </summary>
    public class HweItemNotFoundException : HweException
    {
        public HweItemNotFoundException(string message) : base(message)
        {
        }

        public HweItemNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
