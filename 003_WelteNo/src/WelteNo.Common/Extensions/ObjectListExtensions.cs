using System.Collections.Generic;

namespace WelteNo.Common.Extensions
{
    public static class ObjectListExtensions
    {
        /// <summary>
        /// The values as text, separated by ';'.
        /// </summary>
        public static string ToSemiColonString(this IEnumerable<object> values)
        {
            return string.Join(";", values);
        }
    }
}
