// Stand-in for Microsoft.SharePoint.Client (CSOM): the fields of an in-memory web or list.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class FieldCollection : ClientObjectCollection<Field>
    {
        private readonly Func<List<FieldNode>> fields;

        /// <summary>
        /// Only Text and Lookup fields get subtypes here; CSOM also returns FieldNumber, FieldUser
        /// and other subtypes.
        /// </summary>
        internal FieldCollection(ClientRuntimeContext context, Func<List<FieldNode>> fields)
            : base(context, () => fields().Select(f => f.TypeKind == FieldType.Text ? new FieldText(context, () => f)
                : f.TypeKind == FieldType.Lookup ? new FieldLookup(context, () => f) : new Field(context, () => f)).ToList())
        {
            this.fields = fields;
        }

        public Field GetByInternalNameOrTitle(string strName)
        {
            return new Field(Context, () => FieldNode.Find(fields(), strName));
        }

        public Field GetById(Guid id)
        {
            return new Field(Context, () =>
            {
                var field = fields().FirstOrDefault(f => f.Id == id);
                if (field == null) throw ServerErrors.Argument(string.Format("Invalid field name. {{{0}}}", id));
                return field;
            });
        }

        /// <summary>
        /// Adds a field from its schema; a field with the same internal name may not stand twice.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            FieldNode created = null;
            Context.AddQuery(() =>
            {
                // addToDefaultView and options are ignored; CSOM adds the field to the default
                // view when asked.
                var field = FieldNode.FromSchema(schemaXml);
                if (fields().Any(f => string.Equals(f.InternalName, field.InternalName, StringComparison.OrdinalIgnoreCase)))
                    throw ServerErrors.Argument(string.Format("A duplicate field name \"{0}\" was found.", field.InternalName));
                fields().Add(created = field);
            });
            return new Field(Context, () => created);
        }
    }
}
