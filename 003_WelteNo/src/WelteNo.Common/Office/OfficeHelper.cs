using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WelteNo.Common.Office
{
    /// <summary>
    /// Helpers of the Office document actions: the document property parts as XML, and a Word document's content
    /// controls.
    /// </summary>
    public static class OfficeHelper
    {
        /// <summary>
        /// How a value written into a content control is read: as plain text or as HTML.
        /// </summary>
        public enum InputValueEnum
        {
            PlainText,
            Html
        }

        private static readonly XNamespace CorePropertiesNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
        private static readonly XNamespace CoreNamespace = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace TermsNamespace = "http://purl.org/dc/terms/";
        private static readonly XNamespace ExtendedNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";
        private static readonly XNamespace SchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// The core properties a document may lack, by name, with the namespace each belongs to.
        /// </summary>
        private static readonly Dictionary<string, XNamespace> CoreProperties = new Dictionary<string, XNamespace>(StringComparer.OrdinalIgnoreCase)
        {
            { "title", CoreNamespace }, { "subject", CoreNamespace }, { "creator", CoreNamespace }, { "description", CoreNamespace },
            { "identifier", CoreNamespace }, { "language", CoreNamespace }, { "keywords", CorePropertiesNamespace },
            { "category", CorePropertiesNamespace }, { "contentStatus", CorePropertiesNamespace }, { "lastModifiedBy", CorePropertiesNamespace },
            { "revision", CorePropertiesNamespace }, { "version", CorePropertiesNamespace }, { "created", TermsNamespace }, { "modified", TermsNamespace }
        };

        public static string LogErrorFormatUnsupportedOffice()
        {
            return "Error: The document format is not supported. Use a Word document (.docx).";
        }

        /// <summary>
        /// The part's XML; an empty core or extended properties part gives an empty properties element.
        /// </summary>
        public static XDocument GetXDocument(this OpenXmlPart part)
        {
            if (part == null)
            {
                return null;
            }
            using (var stream = part.GetStream(FileMode.OpenOrCreate, FileAccess.Read))
            {
                if (stream.Length > 0)
                {
                    return XDocument.Load(stream);
                }
            }
            if (part is CoreFilePropertiesPart)
            {
                return new XDocument(new XElement(CorePropertiesNamespace + "coreProperties",
                    new XAttribute(XNamespace.Xmlns + "cp", CorePropertiesNamespace), new XAttribute(XNamespace.Xmlns + "dc", CoreNamespace),
                    new XAttribute(XNamespace.Xmlns + "dcterms", TermsNamespace), new XAttribute(XNamespace.Xmlns + "xsi", SchemaInstanceNamespace)));
            }
            return part is ExtendedFilePropertiesPart ? new XDocument(new XElement(ExtendedNamespace + "Properties")) : null;
        }

        public static void SaveXDocument(this OpenXmlPart part, XDocument document)
        {
            using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
            {
                document.Save(stream);
            }
        }

        /// <summary>
        /// The value of a property (an element of the properties part, by name in any case); null where it has none.
        /// </summary>
        public static string GetPropertyValue(this XDocument properties, string propertyId)
        {
            return FindProperty(properties, propertyId)?.Value;
        }

        public static string GetExtentedPropertyValue(this XDocument properties, string propertyId)
        {
            return properties.GetPropertyValue(propertyId);
        }

        /// <summary>
        /// Sets a property the part has, or a core property it lacks; false where the part has no such property.
        /// </summary>
        public static bool SetPropertyValue(this XDocument properties, string propertyId, string value)
        {
            var property = FindProperty(properties, propertyId);
            XNamespace ns;
            if (property == null && properties.Root.Name == CorePropertiesNamespace + "coreProperties" && CoreProperties.TryGetValue(propertyId, out ns))
            {
                property = new XElement(ns + CoreProperties.Keys.First(k => k.Equals(propertyId, StringComparison.OrdinalIgnoreCase)));
                if (ns == TermsNamespace)
                {
                    property.Add(new XAttribute(SchemaInstanceNamespace + "type", "dcterms:W3CDTF"));
                }
                properties.Root.Add(property);
            }
            if (property == null)
            {
                return false;
            }
            property.Value = value ?? "";
            return true;
        }

        /// <summary>
        /// The content controls of a Word document: its body's, then its headers' and footers'.
        /// </summary>
        public static IEnumerable<SdtElement> ContentControls(this WordprocessingDocument document)
        {
            var main = document.MainDocumentPart;
            return main.Document.Descendants<SdtElement>()
                .Concat(main.HeaderParts.SelectMany(p => p.Header.Descendants<SdtElement>()))
                .Concat(main.FooterParts.SelectMany(p => p.Footer.Descendants<SdtElement>()));
        }

        private static XElement FindProperty(XDocument properties, string propertyId)
        {
            return properties?.Root?.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(propertyId, StringComparison.OrdinalIgnoreCase));
        }
    }
}
