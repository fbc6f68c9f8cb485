// Stand-in for Microsoft.SharePoint.Client (CSOM): a field (column) of an in-memory web or list.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Field : ClientObject
    {
        internal Field(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal FieldNode Node
        {
            get { return NodeAs<FieldNode>(); }
        }

        public Guid Id { get { return Node.Id; } }
        public string InternalName { get { return Node.InternalName; } }
        /// <summary>
        /// Title, Hidden and ReadOnlyField can only be read here; in CSOM they also have setters,
        /// which Field.Update writes.
        /// </summary>
        public string Title { get { return Node.Title; } }
        public FieldType FieldTypeKind { get { return Node.TypeKind; } }
        public string TypeAsString { get { return Node.TypeAsString; } }
        public bool ReadOnlyField { get { return Node.ReadOnly; } }
        public bool Hidden { get { return Node.Hidden; } }
        public string SchemaXml { get { return Node.SchemaXml; } }
    }
}
