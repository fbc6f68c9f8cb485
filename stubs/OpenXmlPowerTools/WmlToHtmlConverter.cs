// Stand-in for OpenXmlPowerTools.WmlToHtmlConverter (Open-Xml-PowerTools is not served): a plain stand-in, not a full
// Word-to-HTML converter. Over DocumentFormat.OpenXml it turns each paragraph of the document's body into a <p> of its
// runs' text (tabs, line breaks), a bold run into <b>, an italic run into <i>, and each DrawingML picture into what the
// settings' ImageHandler makes of it; styles, numbering, tables and fields are not rendered.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace OpenXmlPowerTools
{
    public static class WmlToHtmlConverter
    {
        private const double EmusPerPoint = 12700;

        public static XElement ConvertToHtml(WordprocessingDocument wordDoc, WmlToHtmlConverterSettings settings)
        {
            var main = wordDoc.MainDocumentPart;
            return new XElement("html",
                new XElement("head", new XElement("meta", new XAttribute("charset", "UTF-8")), new XElement("style", settings.AdditionalCss ?? string.Empty)),
                new XElement("body", main.Document.Body.Descendants<Paragraph>()
                    .Select(p => new XElement("p", Runs(p).Select(r => ConvertRun(main, r, settings)), string.Empty))));
        }

        /// <summary>
        /// The paragraph's own runs, those of its hyperlinks too, but not those of paragraphs inside it (text boxes).
        /// </summary>
        private static IEnumerable<Run> Runs(Paragraph paragraph)
        {
            return paragraph.Descendants<Run>().Where(r => r.Ancestors<Paragraph>().First() == paragraph);
        }

        private static object ConvertRun(MainDocumentPart main, Run run, WmlToHtmlConverterSettings settings)
        {
            object content = run.ChildElements.Select(e => ConvertRunContent(main, e, settings)).ToList();
            if (IsOn(run.RunProperties?.Italic))
                content = new XElement("i", content);
            if (IsOn(run.RunProperties?.Bold))
                content = new XElement("b", content);
            return content;
        }

        private static bool IsOn(OnOffType property)
        {
            return property != null && (property.Val == null || property.Val.Value);
        }

        private static object ConvertRunContent(MainDocumentPart main, OpenXmlElement element, WmlToHtmlConverterSettings settings)
        {
            if (element is Text)
                return element.InnerText;
            if (element is TabChar)
                return "\t";
            if (element is Break || element is CarriageReturn)
                return new XElement("br");
            var drawing = element as Drawing;
            return drawing?.Descendants<A.Blip>().Select(blip => ConvertImage(main, drawing, blip, settings)).FirstOrDefault();
        }

        private static XElement ConvertImage(MainDocumentPart main, Drawing drawing, A.Blip blip, WmlToHtmlConverterSettings settings)
        {
            var part = (ImagePart)main.GetPartById(blip.Embed.Value);
            var properties = drawing.Descendants<DW.DocProperties>().FirstOrDefault();
            var extent = drawing.Descendants<DW.Extent>().FirstOrDefault();
            var content = new MemoryStream();
            using (var stream = part.GetStream())
            {
                stream.CopyTo(content);
            }

            return settings.ImageHandler(new ImageInfo
            {
                Bitmap = new Bitmap(content),
                ContentType = part.ContentType,
                AltText = properties?.Description?.Value ?? properties?.Name?.Value,
                ImgStyleAttribute = extent == null ? null : new XAttribute("style", string.Format(CultureInfo.InvariantCulture,
                    "width: {0}pt; height: {1}pt", extent.Cx.Value / EmusPerPoint, extent.Cy.Value / EmusPerPoint))
            });
        }
    }
}
