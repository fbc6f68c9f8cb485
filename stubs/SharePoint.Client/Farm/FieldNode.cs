// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a field (column) of a web or list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class FieldNode
    {
        public FieldNode(string internalName, string title, FieldType type, bool readOnly = false, bool hidden = false)
        {
            InternalName = internalName;
            Title = title;
            TypeKind = type;
            TypeAsString = type.ToString();
            ReadOnly = readOnly;
            Hidden = hidden;
        }

        /// <summary>
        /// On SharePoint, built-in fields such as Title and ID have the same fixed IDs on every
        /// site; here each new node draws a random ID unless its schema gives one.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public string InternalName { get; }
        public string Title { get; set; }
        public FieldType TypeKind { get; }
        public string TypeAsString { get; private set; }
        public bool ReadOnly { get; }
        public bool Hidden { get; }
        public string Group { get; set; }

        public string SchemaXml
        {
            get
            {
                // Only these six attributes are written; SharePoint's schema XML for a field
                // usually carries more.
                return new XElement("Field", new XAttribute("ID", Id.ToString("B")), new XAttribute("Type", TypeAsString),
                    new XAttribute("Name", InternalName), new XAttribute("StaticName", InternalName),
                    new XAttribute("DisplayName", Title), new XAttribute("Group", Group ?? "")).ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// The field with this internal name, else this title; a missing one is an error.
        /// </summary>
        public static FieldNode Find(List<FieldNode> fields, string internalNameOrTitle)
        {
            var field = fields.FirstOrDefault(f => f.InternalName == internalNameOrTitle)
                ?? fields.FirstOrDefault(f => string.Equals(f.Title, internalNameOrTitle, StringComparison.OrdinalIgnoreCase));
            if (field == null) throw ServerErrors.Argument(string.Format("Column '{0}' does not exist. It may have been deleted by another user.", internalNameOrTitle));
            return field;
        }

        /// <summary>
        /// A field from its schema: Type, Name (or StaticName, else DisplayName without spaces), DisplayName, ID, Group.
        /// </summary>
        public static FieldNode FromSchema(string schemaXml)
        {
            var element = XElement.Parse(schemaXml);
            var typeName = (string)element.Attribute("Type") ?? "Text";
            FieldType type;
            if (!Enum.TryParse(typeName, true, out type)) type = typeName.StartsWith("TaxonomyField") ? FieldType.Invalid : FieldType.Text;
            var title = (string)element.Attribute("DisplayName") ?? (string)element.Attribute("Name");
            var name = (string)element.Attribute("Name") ?? (string)element.Attribute("StaticName") ?? new string(title.Where(char.IsLetterOrDigit).ToArray());
            var field = new FieldNode(name, title, type) { TypeAsString = typeName, Group = (string)element.Attribute("Group") };
            Guid id;
            if (Guid.TryParse((string)element.Attribute("ID"), out id)) field.Id = id;
            return field;
        }

        /// <summary>
        /// A written value in the type of this field: numbers, dates, yes/no, people and lookups by id, links from
        /// "url, description"; a value that does not fit is refused as SharePoint refuses it.
        /// </summary>
        public object Coerce(object value, WebNode web)
        {
            if (value == null || (value is string && (string)value == "" && TypeKind != FieldType.Text && TypeKind != FieldType.Note)) return null;
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                switch (TypeKind)
                {
                    case FieldType.Number:
                    case FieldType.Currency:
                        return Convert.ToDouble(value, culture);
                    case FieldType.Integer:
                    case FieldType.Counter:
                    case FieldType.ModStat:
                        return Convert.ToInt32(value, culture);
                    case FieldType.DateTime:
                        return value is DateTime ? value : DateTime.Parse(Convert.ToString(value, culture), culture);
                    case FieldType.Boolean:
                        return value is bool ? value : Convert.ToString(value) == "1" || string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase);
                    case FieldType.User:
                        return ToUser(value, web);
                    case FieldType.Lookup:
                        return value is FieldLookupValue || value is FieldLookupValue[] ? value : new FieldLookupValue { LookupId = Convert.ToInt32(value, culture) };
                    case FieldType.URL:
                        if (value is FieldUrlValue) return value;
                        var parts = Convert.ToString(value).Split(new[] { ", " }, 2, StringSplitOptions.None);
                        return new FieldUrlValue { Url = parts[0], Description = parts.Length > 1 ? parts[1] : parts[0] };
                    case FieldType.Text:
                    case FieldType.Note:
                    case FieldType.Choice:
                        return value is string ? value : Convert.ToString(value, culture);
                    default:
                        return value;
                }
            }
            catch (FormatException)
            {
                throw ServerErrors.Argument(string.Format("Invalid {0} value: '{1}' for field '{2}'.", TypeKind, value, Title));
            }
        }

        private static FieldUserValue ToUser(object value, WebNode web)
        {
            var lookup = value as FieldLookupValue;
            int id;
            var user = lookup != null ? web.Principals.FirstOrDefault(p => p.Id == lookup.LookupId)
                : int.TryParse(Convert.ToString(value), out id) ? web.Principals.FirstOrDefault(p => p.Id == id)
                : web.EnsureUser(Convert.ToString(value));
            if (user == null) throw ServerErrors.PrincipalNotFound(Convert.ToString(lookup != null ? lookup.LookupId : value));
            return user.UserValue;
        }

        /// <summary>
        /// A SharePoint web has several hundred site columns in many groups; this stub gives only
        /// these, all in Base Columns.
        /// </summary>
        public static IEnumerable<FieldNode> SiteColumns()
        {
            return ListColumns(true).Concat(new[] { new FieldNode("Attachments", "Attachments", FieldType.Attachments, true) })
                .Select(f => { f.Group = "Base Columns"; return f; });
        }

        /// <summary>
        /// SharePoint lists carry many more built-in fields than these, such as Version and GUID.
        /// </summary>
        public static IEnumerable<FieldNode> ListColumns(bool library)
        {
            yield return new FieldNode("ID", "ID", FieldType.Counter, true);
            yield return new FieldNode("Title", "Title", FieldType.Text);
            yield return new FieldNode("ContentType", "Content Type", FieldType.Computed, true);
            yield return new FieldNode("ContentTypeId", "Content Type ID", FieldType.ContentTypeId, true, true);
            yield return new FieldNode("Created", "Created", FieldType.DateTime, true);
            yield return new FieldNode("Modified", "Modified", FieldType.DateTime, true);
            yield return new FieldNode("Author", "Created By", FieldType.User, true);
            yield return new FieldNode("Editor", "Modified By", FieldType.User, true);
            yield return new FieldNode("FileRef", "URL Path", FieldType.Lookup, true, true);
            yield return new FieldNode("FileLeafRef", "Name", FieldType.File, library ? false : true, !library);
            yield return new FieldNode("FileDirRef", "Path", FieldType.Lookup, true, true);
            yield return new FieldNode("FSObjType", "Item Type", FieldType.Lookup, true, true);
            yield return new FieldNode("_ModerationStatus", "Approval Status", FieldType.ModStat, false, true);
            yield return new FieldNode("_ModerationComments", "Approver Comments", FieldType.Note, false, true);
            if (!library) yield return new FieldNode("Attachments", "Attachments", FieldType.Attachments, true);
        }
    }
}
