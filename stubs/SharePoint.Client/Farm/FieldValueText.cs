// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): field values as the site shows them.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal static class FieldValueText
    {
        /// <summary>
        /// SharePoint formats by the web's regional settings; this stub always uses one fixed
        /// culture.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo(1033);

        public static string Format(object value)
        {
            if (value == null) return "";
            if (value is FieldLookupValue) return ((FieldLookupValue)value).LookupValue;
            if (value is FieldUrlValue) return ((FieldUrlValue)value).Url;
            if (value is bool) return (bool)value ? "Yes" : "No";
            if (value is DateTime) return ((DateTime)value).ToString("g", Culture);
            if (value is string) return (string)value;
            if (value is IEnumerable) return string.Join("; ", ((IEnumerable)value).Cast<object>().Select(Format));
            return Convert.ToString(value, Culture);
        }
    }
}
