// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): runs a CAML view on an in-memory
// list: scope, <Where> (Eq, Neq, Gt, Lt, Geq, Leq, Contains, BeginsWith, IsNull, IsNotNull, In, And, Or), <OrderBy>,
// RowLimit and paging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal static class CamlEvaluator
    {
        public class Page
        {
            public List<ItemNode> Items { get; set; }
            public ListItemCollectionPosition Next { get; set; }
        }

        public static Page Run(ListNode list, CamlQuery query, string userLogin)
        {
            var view = string.IsNullOrWhiteSpace(query.ViewXml) ? new XElement("View") : XElement.Parse(query.ViewXml);
            if (view.Name.LocalName != "View") view = new XElement("View", view);
            var folder = string.IsNullOrEmpty(query.FolderServerRelativeUrl) ? list.RootFolder.ServerRelativeUrl : UrlUtility.Normalize(query.FolderServerRelativeUrl);
            var scope = (string)view.Attribute("Scope") ?? "";
            var where = view.Descendants().FirstOrDefault(e => e.Name.LocalName == "Where");
            var userId = list.Web.EnsureUser(userLogin).Id;

            IEnumerable<ItemNode> items = list.Items.Where(i => InScope(i, folder, scope));
            if (where != null && where.HasElements) items = items.Where(i => Matches(where.Elements().First(), i, userId));
            items = Order(items, view.Descendants().FirstOrDefault(e => e.Name.LocalName == "OrderBy"));

            var position = query.ListItemCollectionPosition == null ? null : query.ListItemCollectionPosition.PagingInfo;
            var after = position == null ? 0 : int.Parse(position.Split('&').First(p => p.StartsWith("p_ID=")).Substring(5));
            var all = items.ToList();
            var start = after == 0 ? 0 : all.FindIndex(i => i.Id == after) + 1;
            var rowLimit = view.Descendants().FirstOrDefault(e => e.Name.LocalName == "RowLimit");
            var limit = rowLimit == null ? int.MaxValue : int.Parse(rowLimit.Value.Trim());
            var page = all.Skip(start).Take(limit).ToList();
            var more = start + page.Count < all.Count;
            return new Page
            {
                Items = page,
                Next = more ? new ListItemCollectionPosition { PagingInfo = "Paged=TRUE&p_ID=" + page.Last().Id } : null,
            };
        }

        private static bool InScope(ItemNode item, string folder, string scope)
        {
            var directly = string.Equals(item.Folder.ServerRelativeUrl, folder, StringComparison.OrdinalIgnoreCase);
            var below = UrlUtility.IsSameOrUnder(item.Folder.ServerRelativeUrl, folder);
            switch (scope)
            {
                case "RecursiveAll": return below;
                case "Recursive": return below && item.FileSystemObjectType != 1;
                case "FilesOnly": return directly && item.FileSystemObjectType != 1;
                default: return directly;
            }
        }

        private static IEnumerable<ItemNode> Order(IEnumerable<ItemNode> items, XElement orderBy)
        {
            var keys = orderBy == null ? new List<XElement>() : orderBy.Elements().Where(e => e.Name.LocalName == "FieldRef").ToList();
            if (keys.Count == 0) return items.OrderBy(i => i.Id);
            IOrderedEnumerable<ItemNode> ordered = null;
            foreach (var key in keys)
            {
                var name = (string)key.Attribute("Name");
                var descending = string.Equals((string)key.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                Func<ItemNode, IComparable> selector = i => Comparable(i.Get(name));
                ordered = ordered == null
                    ? (descending ? items.OrderByDescending(selector) : items.OrderBy(selector))
                    : (descending ? ordered.ThenByDescending(selector) : ordered.ThenBy(selector));
            }
            return ordered;
        }

        private static IComparable Comparable(object value)
        {
            if (value is FieldLookupValue) return ((FieldLookupValue)value).LookupValue ?? "";
            if (value is FieldUrlValue) return ((FieldUrlValue)value).Url ?? "";
            return value as IComparable ?? "";
        }

        private static bool Matches(XElement condition, ItemNode item, int userId)
        {
            var op = condition.Name.LocalName;
            // Beyond the operators handled here, SharePoint also evaluates Includes, NotIncludes,
            // DateRangesOverlap and Membership; this stub does not.
            switch (op)
            {
                case "And": return condition.Elements().All(c => Matches(c, item, userId));
                case "Or": return condition.Elements().Any(c => Matches(c, item, userId));
            }
            var fieldRef = condition.Elements().First(e => e.Name.LocalName == "FieldRef");
            var lookupId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            var actual = item.Get((string)fieldRef.Attribute("Name"));
            if (op == "IsNull") return IsEmpty(actual);
            if (op == "IsNotNull") return !IsEmpty(actual);
            var values = op == "In"
                ? condition.Descendants().Where(e => e.Name.LocalName == "Value").ToList()
                : condition.Elements().Where(e => e.Name.LocalName == "Value").ToList();
            return ActualValues(actual, lookupId).Any(a => values.Any(v => Compare(op, a, v, userId)));
        }

        private static bool IsEmpty(object value)
        {
            return value == null || (value is string && (string)value == "") || (value is Array && ((Array)value).Length == 0);
        }

        private static IEnumerable<object> ActualValues(object actual, bool lookupId)
        {
            var many = actual as System.Collections.IEnumerable;
            var values = actual is string || many == null ? new[] { actual } : many.Cast<object>();
            return values.Select(v =>
            {
                var lookup = v as FieldLookupValue;
                if (lookup != null) return lookupId ? (object)lookup.LookupId : lookup.LookupValue;
                var url = v as FieldUrlValue;
                return url != null ? url.Url : v;
            });
        }

        private static bool Compare(string op, object actual, XElement value, int userId)
        {
            var type = (string)value.Attribute("Type") ?? "Text";
            // SharePoint shifts <Today/> by its OffsetDays attribute and reads <Now/> as the
            // current time; this stub ignores OffsetDays and does not evaluate <Now/>.
            var expectedText = value.Elements().Any(e => e.Name.LocalName == "Today") ? DateTime.Today.ToString("s")
                : value.Elements().Any(e => e.Name.LocalName == "UserID") ? userId.ToString(CultureInfo.InvariantCulture)
                : value.Value;
            if (actual == null) return op == "Neq" && expectedText != "";
            int order;
            switch (type)
            {
                case "Integer":
                case "Counter":
                case "Number":
                case "Currency":
                case "Lookup":
                case "User":
                    double number;
                    if (!double.TryParse(Convert.ToString(actual, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                        goto default;
                    order = number.CompareTo(double.Parse(expectedText, CultureInfo.InvariantCulture));
                    break;
                case "DateTime":
                    var includeTime = string.Equals((string)value.Attribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase);
                    var date = Convert.ToDateTime(actual, CultureInfo.InvariantCulture);
                    var expected = DateTime.Parse(expectedText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    order = includeTime ? date.CompareTo(expected) : date.Date.CompareTo(expected.Date);
                    break;
                case "Boolean":
                    var flag = actual is bool ? (bool)actual : Convert.ToString(actual) == "1";
                    order = flag == (expectedText == "1" || string.Equals(expectedText, "true", StringComparison.OrdinalIgnoreCase)) ? 0 : 1;
                    break;
                default:
                    var text = Convert.ToString(actual, CultureInfo.InvariantCulture);
                    order = string.Compare(text, expectedText, StringComparison.OrdinalIgnoreCase);
                    break;
            }
            switch (op)
            {
                case "Eq":
                case "In": return order == 0;
                case "Neq": return order != 0;
                case "Gt": return order > 0;
                case "Lt": return order < 0;
                case "Geq": return order >= 0;
                case "Leq": return order <= 0;
                case "Contains": return Convert.ToString(actual, CultureInfo.InvariantCulture).IndexOf(expectedText, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return Convert.ToString(actual, CultureInfo.InvariantCulture).StartsWith(expectedText, StringComparison.OrdinalIgnoreCase);
                default: throw ServerErrors.Argument(string.Format("Unknown CAML operator <{0}>.", op));
            }
        }
    }
}
