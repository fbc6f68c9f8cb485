/*
 * Turns an action's text input into an int, and throws HweException quoting the input when it is
 * not one.
 */
using System.Globalization;
using FenmeBex.Activities.Common;

namespace WelteNo.Common
{
    /// <summary>
    /// Conversions of the values actions get as text.
    /// </summary>
    public static class SharePointUtility
    {
        public static int StringToInt(string value)
        {
            int result;
            // Null counts as empty and surrounding spaces are trimmed, so " 42 " gives 42. "1,000"
            // fails, because NumberStyles.Integer allows no group separators, and so does a value
            // outside the int range.
            if (!int.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                throw new HweException(string.Format("'{0}' is not a whole number.", value));
            }
            return result;
        }
    }
}
