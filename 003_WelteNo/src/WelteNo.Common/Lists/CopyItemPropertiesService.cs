/*
 * Builds a map from target-list internal field names to values taken from a SharePoint source list
 * item. Values of simple types are passed through as they are; other types are converted from the
 * item's text form. ConvertAllSourceFieldsToTargetList loads the item's raw and text values and
 * the field collections of both lists, then matches each source field to a target field. Fields
 * needing conversion go through ConvertValue, which handles content type fields by name and
 * otherwise dispatches on field type to the lookup, user, URL, taxonomy or scalar parsers.
 * Conversion errors raise two log events and are then either rethrown or turned into null,
 * depending on IgnoreColumnsWithErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using WelteNo.Common.Strings;


namespace WelteNo.Common.Lists
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Holds the target site wrapper and target list. The list's Fields and ContentTypes are loaded
    /// on first use and reused by later calls on the same instance.
    /// </summary>
    class CopyItemPropertiesService : ICanWriteToLog
    {
        /// <summary>
        /// The list that mapped values are meant for; its field definitions decide which keys
        /// appear and how text is converted.
        /// </summary>
        private readonly List _targetList;
        /// <summary>
        /// Used to resolve content types, ensure principals, query lookup lists and reach the
        /// taxonomy store.
        /// </summary>
        private readonly SharePoint _sp;

        /// <summary>
        /// Receives short, user-facing error messages.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToLog;

        /// <summary>
        /// Receives the full exception text, including the stack trace, when a conversion fails.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        public CopyItemPropertiesService(SharePoint targetSp, List targetList)
        {
            if (targetList == null) throw new ArgumentNullException("targetList");

            if (targetSp == null) throw new ArgumentNullException("targetSp");

            this._targetList = targetList;
            this._sp = targetSp;
        }

        /// <summary>
        /// Returns one entry per writable, visible target field that matches a source field present
        /// in the item's FieldValues. A present but null value is kept as a null entry; a field
        /// missing from FieldValues adds no entry.
        /// </summary>
        public Dictionary<string, object> ConvertAllSourceFieldsToTargetList(List sourceList, ListItem sourceItem)
        {
            // Loads the item and its text values only when they are not yet loaded, so repeated
            // calls on the same item skip the round trip.
            if (!sourceItem.IsObjectPropertyInstantiated("FieldValuesAsText"))
                new RetryableClientQuery(sourceItem.Context).ExecuteQuery(() =>
                {
                    sourceItem.Context.Load(sourceItem);
                    sourceItem.Context.Load(sourceItem, i => i.FieldValuesAsText);
                });


            if (!sourceList.IsObjectPropertyInstantiated("Fields"))
                new RetryableClientQuery(sourceList.Context).ExecuteQuery(() => { sourceList.Context.Load(sourceList.Fields); });


            if (!this._targetList.IsObjectPropertyInstantiated("Fields"))
                new RetryableClientQuery(this._targetList.Context).ExecuteQuery(() =>
                { this._targetList.Context.Load(this._targetList.Fields); });

            // Copied to an array once, so every source field is searched against the same
            // snapshot.
            var targetFields = this._targetList.Fields.ToArray();

            var mapped = new Dictionary<string, object>();
            foreach (var field in sourceList.Fields.ToArray())
            {
                // A target field matches on either title or internal name, and the first match in
                // target order wins. A title match on a different field can therefore be chosen
                // over an internal-name match further down the list.
                var targetField =
                    targetFields.FirstOrDefault(t => t.Title.Equals(field.Title) || t.InternalName.Equals(field.InternalName));
                if (targetField == null || targetField.ReadOnlyField || targetField.Hidden) continue;


                object fieldValue = null;
                if (sourceItem.FieldValues.TryGetValue(field.InternalName, out fieldValue))
                {
                    if (fieldValue != null)
                    {
                        switch (field.FieldTypeKind)
                        {
                            // continue here skips the rest of the loop body, so computed and
                            // attachment fields never reach the map.
                            case FieldType.Computed:
                            case FieldType.Attachments:
                                continue;
                            // These types keep the raw value from FieldValues unchanged.
                            case FieldType.Integer:
                            case FieldType.Text:
                            case FieldType.Note:
                            case FieldType.DateTime:
                            case FieldType.Boolean:
                            case FieldType.Number:
                            case FieldType.Currency:
                            case FieldType.URL:
                            case FieldType.Recurrence:
                            case FieldType.OutcomeChoice:
                                break;
                            // All remaining types, such as Lookup, User and MultiChoice, are
                            // rebuilt from the display text against the target field. If no text
                            // value exists, the raw value is kept. ConvertValue may return null
                            // when errors are ignored.
                            default:
                                string textValue;
                                if (sourceItem.FieldValuesAsText.FieldValues.TryGetValue(field.InternalName, out textValue))
                                {
                                    fieldValue = this.ConvertValue(new ListHelper.FieldValue(textValue), targetField);
                                }
                                break;
                        }
                    }

                    // When several source fields match the same target field, only the first one's
                    // value is kept.
                    if (!mapped.ContainsKey(targetField.InternalName))
                        mapped.Add(targetField.InternalName, fieldValue);
                }
            }

            return mapped;
        }
        /// <summary>
        /// When true, ConvertValue logs a failed conversion and returns null instead of rethrowing.
        /// </summary>
        public bool IgnoreColumnsWithErrors { get; set; }

        /// <summary>
        /// Moves a ContentType entry to ContentTypeId. For example, {ContentType: "0x0101"} becomes
        /// {ContentTypeId: "0x0101"}. If both keys already exist, the existing ContentTypeId is
        /// kept and ContentType is dropped.
        /// </summary>
        public static void FixMap(IDictionary<string, object> map)
        {
            if (map.ContainsKey("ContentType"))
            {
                if (!map.ContainsKey("ContentTypeId"))
                {
                    map.Add("ContentTypeId", map["ContentType"]);
                }
                map.Remove("ContentType");
            }
        }

        /// <summary>
        /// Content type fields are matched by internal name before any type-based conversion.
        /// </summary>
        public object ConvertValue(ListHelper.FieldValue fieldValue, Field field)
        {
            string value = fieldValue.Value;
            var s = field.FieldTypeKind;

            try
            {
                switch (field.InternalName)
                {
                    case "ContentType":
                    case "ContentTypeId":
                        // A value starting with "0x" is taken as an id and returned verbatim. Any
                        // other value is resolved on the site, and the id of the list's content
                        // type with the same name is returned.
                        if (fieldValue.Value.StartsWith("0x"))
                        {
                            return fieldValue.Value; //content type id
                        }
                        else
                        {
                            ContentType contentType = this._sp.GetContentTypeByNameOrId(fieldValue.Value);
                            return this.GetListContentTypeId(contentType.Name);
                        }
                }

                return this.ConvertValyByFieldType(fieldValue, field, value);
            }
            catch (Exception ex)
            {
                // Both log events fire before the decision to rethrow, so failures are logged even
                // when they propagate.
                OnWriteToServerLog("Error converting value, " + ex.ToString());
                this.OnWriteToLog(
                    string.Format("Error converting value for field name='{0}', type='{1}', {2}", field.Title, field.TypeAsString, ex.Message)); // do not localize

                if (!this.IgnoreColumnsWithErrors)
                {
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }
            }

            // Reached only when a conversion failed and IgnoreColumnsWithErrors is true.
            return null;
        }

        /// <summary>
        /// Finds the target list's content type by exact, case-sensitive name and returns its
        /// list-level id. Throws HweException if the list has no content type with that name.
        /// </summary>
        private string GetListContentTypeId(string contentTypeName)
        {
            if (!this._targetList.IsObjectPropertyInstantiated("ContentTypes"))
            {
                this._sp.NewQuery().ExecuteQuery(() =>
                {
                    this._sp.cnt.Load(this._targetList.ContentTypes);
                });
            }

            ContentType listContentType = this._targetList.ContentTypes.ToArray()
                .FirstOrDefault(c => c.Name.Equals(contentTypeName));
            if (listContentType == null)
            {
                throw new HweException(
                    string.Format("Content type '{0}' doesn't exist on the list '{1}'.", contentTypeName,
                        this._targetList.Title)); // do not localize
            }

            return listContentType.Id.StringValue;
        }

        /// <summary>
        /// ConvertValue passes fieldValue.Value as value, so both hold the same text. fieldValue is
        /// still needed for the extra URL values and for the lookup and taxonomy helpers.
        /// </summary>
        private object ConvertValyByFieldType(ListHelper.FieldValue fieldValue, Field field, string value)
        {
            switch (field.FieldTypeKind)
            {
                case FieldType.Boolean:
                    // "yes" and "no" are accepted in any case. Anything else goes to
                    // Boolean.Parse, which accepts "true"/"false" and throws FormatException
                    // otherwise; ConvertValue catches that.
                    if (value.Equals("yes", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (value.Equals("no", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    return Boolean.Parse(value);
                case FieldType.DateTime:
                    // DateTime.Parse, int.Parse and double.Parse all use the current culture, so
                    // date formats and decimal separators depend on the process locale.
                    return DateTime.Parse(value);
                case FieldType.Integer:
                    return int.Parse(value);
                case FieldType.Number:
                    return double.Parse(value);
                case FieldType.MultiChoice:
                    // Splits on ';' or ',' with ' and " as quote characters, then strips leading
                    // '#' from each piece, so "#Red" becomes "Red".
                    return
                        value.QuotedSplit(new char[] {';', ','}, new char[] {'\'', '\"'})
                            .Select(x => x.TrimStart('#')).ToArray();
                case FieldType.User:
                    // Principals for which EnsurePrincipal returns null are skipped silently, so
                    // the returned list can be empty. Each entry carries only the LookupId.
                    List<FieldUserValue> users = new List<FieldUserValue>();
                    foreach (string userPrincipalName in value.QuotedSplit())
                    {
                        var principal = this._sp.EnsurePrincipal(userPrincipalName);
                        if (principal == null)
                        {
                            continue;
                        }

                        FieldUserValue fieldUserValue = new FieldUserValue();
                        fieldUserValue.LookupId = principal.Id;

                        users.Add(fieldUserValue);
                    }

                    return users;
                case FieldType.URL:
                    // msdn: http://msdn.microsoft.com/en-us/library/office/microsoft.sharepoint.client.fieldurlvalue.aspx
                    FieldUrlValue fieldValueUrl = new FieldUrlValue();
                    fieldValueUrl.Url = value;

                    string description;
                    // The description comes from AdditionalValues when present; otherwise it is
                    // left unset.
                    if (fieldValue.AdditionalValues.TryGetValue("Description", out description))
                    {
                        fieldValueUrl.Description = description;
                    }
                    return fieldValueUrl;

                case FieldType.Lookup:
                    FieldLookupValue[] fieldValueLookup = GetLookupValues(field, fieldValue, this._sp);

                    // Zero matches throw and are then handled by ConvertValue. One match returns a
                    // single lookup value; several return the whole array, as a multi-value lookup
                    // expects.
                    if (fieldValueLookup.Length == 0)
                    {
                        throw new Exception(string.Format("Invalid lookup value: " + value));
                    }
                    else if (fieldValueLookup.Length == 1)
                    {
                        return fieldValueLookup[0];
                    }
                    else
                    {
                        return fieldValueLookup;
                    }

                default:
                    // Taxonomy fields are recognised by TypeAsString. Any other unlisted type
                    // returns the text unchanged.
                    if (field.TypeAsString == "TaxonomyFieldType" || field.TypeAsString == "TaxonomyFieldTypeMulti")
                        return ConvertToTaxonomyFieldValue(fieldValue, field, this._sp);
                    return value;
            }
        }

        /// <summary>
        /// Reads the lookup list id ("List") and display column ("ShowField") from the field schema
        /// XML; First throws if either attribute is missing. It then queries that list through a
        /// CAML query built by ListHelper and returns every matching item as a lookup value holding
        /// only its Id.
        /// </summary>
        public FieldLookupValue[] GetLookupValues(Field fld, ListHelper.FieldValue fieldValue, SharePoint SP)
        {
            string srclistGuid =
                XElement.Parse(fld.SchemaXml).Attributes().First(s => s.Name == "List")
                        .Value;
            string targetFieldName = XElement.Parse(fld.SchemaXml).Attributes().First(s => s.Name == "ShowField")
                              .Value;

            List list = SP.GetListByGuid(srclistGuid);
            CamlQuery query = new CamlQuery();
            query.ViewXml = ListHelper.BuildCamlQuery(targetFieldName, fieldValue.Value);
            ListItemCollection itemsCollection = null;
            SP.NewQuery().ExecuteQuery(() =>
            {
                itemsCollection = list.GetItems(query);
                SP.cnt.Load(itemsCollection);
            }, "Could not get items by CAML query.");

            return
                itemsCollection.Select(i => new FieldLookupValue {LookupId = i.Id}).ToArray();
        }


        /// <summary>
        /// Resolves the field's term store and term set from SspId and TermSetId, then looks up
        /// each label. Each label with exactly one matching term contributes "-1;#label|termId;#".
        /// For example, labels A and B with ids g1 and g2 give "-1;#A|g1;#-1;#B|g2;#", and the
        /// trailing ";#" is trimmed afterwards.
        /// </summary>
        public object ConvertToTaxonomyFieldValue(ListHelper.FieldValue fieldValue, Field field, SharePoint SP)
        {
            var taxonomyField = SP.cnt.CastTo<TaxonomyField>(field);

            SP.NewQuery()
                .ExecuteQuery(() => SP.cnt.Load(taxonomyField, ts => ts.SspId, ts => ts.TermSetId),
                    string.Format("Could not load taxonomy field '{0}'.", field.Title));

            // use the SSP Id and TermSetId to get the TermSet
            TermStore termStore = TaxonomySession.GetTaxonomySession(SP.cnt).TermStores.GetById(taxonomyField.SspId);
            TermSet termSet = termStore.GetTermSet(taxonomyField.TermSetId);
            SP.cnt.Load(termSet);
            SP.cnt.ExecuteQuery();

            string[] termLabels = new string[] {fieldValue.Value};
            bool isMulti = field.TypeAsString == "TaxonomyFieldTypeMulti";
            if (isMulti)
            {
                // Only multi-value fields split the text into several labels; a single-value field
                // looks up the whole text as one label.
                termLabels = fieldValue.Value.QuotedSplit().ToArray();
            }

            string strValue = "";
            foreach (string termLabel in termLabels)
            {
                var info = new LabelMatchInformation(SP.cnt);
                info.TermLabel = termLabel.Trim();
                info.TrimUnavailable = false;
                TermCollection terms = null;

                SP.NewQuery().ExecuteQuery(
                    () =>
                    {
                        terms = termSet.GetTerms(info);
                        // Loading at most two terms is enough to tell a unique match from an
                        // ambiguous one.
                        SP.cnt.Load(terms, term => term.Take(2));
                    },
                    string.Format("Could not get term '{0}' from the term set '{1}'.", termLabel.Trim(), termSet.Name));

                // Exactly one term must match. Zero or several matches throw HweException instead
                // of picking a term.
                if (terms.Count == 1)
                {
                    Term term = terms[0];
                    strValue += string.Format("-1;#{0}|{1};#", termLabel, term.Id);
                }
                else if (terms.Count == 0)
                {
                    throw new HweException(string.Format("Could not find term with label '{0}' in the term set '{1}'.",
                        termLabel.Trim(), termSet.Name));
                }
                else
                {
                    throw new HweException(string.Format(
                        "There are multiple terms with label '{0}' in the term set '{1}'.", termLabel.Trim(),
                        termSet.Name));
                }
            }

            if (strValue.EndsWith(";#"))
            {
                strValue = strValue.Substring(0, strValue.Length - 2);
            }

            // An empty result is passed to the collection constructor as null.
            if (string.IsNullOrWhiteSpace(strValue))
            {
                strValue = null;
            }

            TaxonomyFieldValueCollection val = new TaxonomyFieldValueCollection(SP.cnt, strValue, field);
            // A multi-value field returns the unloaded collection. A single-value field loads the
            // first element and returns it, which would fail if the collection were empty.
            if (isMulti)
            {
                return val;
            }

            SP.cnt.Load(val, col => col.Take(1));
            SP.cnt.ExecuteQuery();

            return val[0];
        }

        /// <summary>
        /// Raises the event only when a handler is attached; with no subscribers the message is
        /// dropped.
        /// </summary>
        protected void OnWriteToLog(string message)
        {
            if (WriteToLog != null)
                WriteToLog(this, new WriteToLogEventArgs(message));
        }

        protected void OnWriteToServerLog(string message)
        {
            if (WriteToServerLog != null)
                WriteToServerLog(this, new WriteToLogEventArgs(message));
        }
    }
}
