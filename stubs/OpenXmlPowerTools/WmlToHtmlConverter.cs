// Stand-in for OpenXmlPowerTools (not served): a small Word-to-HTML converter over the OpenXml SDK. Paragraphs
// (headings by their Heading1..6 styles), runs with bold, italic and underline, breaks, tables, hyperlinks and
// pictures (handed to the settings' ImageHandler); other formatting is dropped.
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Blip = DocumentFormat.OpenXml.Drawing.Blip;
using DocProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties;

namespace OpenXmlPowerTools
{
    public static class WmlToHtmlConverter
    {
        public static XElement ConvertToHtml(WordprocessingDocument wordDoc, WmlToHtmlConverterSettings settings)
        {
            var head = new XElement("head", new XElement("meta", new XAttribute("charset", "UTF-8")));
            if (!string.IsNullOrEmpty(settings.AdditionalCss))
            {
                head.Add(new XElement("style", settings.AdditionalCss));
            }
            var body = new XElement("body", wordDoc.MainDocumentPart.Document.Body.Elements().Select(e => Block(wordDoc.MainDocumentPart, e, settings)));
            return new XElement("html", head, body);
        }

        private static object Block(MainDocumentPart part, OpenXmlElement element, WmlToHtmlConverterSettings settings)
        {
            var paragraph = element as Paragraph;
            if (paragraph != null)
            {
                var style = paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? "";
                var name = style.StartsWith("Heading") && style.Length == 8 && char.IsDigit(style[7]) ? "h" + style[7] : "p";
                return new XElement(name, paragraph.Elements().Select(e => Inline(part, e, settings)));
            }
            var table = element as Table;
            if (table != null)
            {
                return new XElement("table", table.Elements<TableRow>().Select(row => new XElement("tr",
                    row.Elements<TableCell>().Select(cell => new XElement("td", cell.Elements().Select(e => Block(part, e, settings)))))));
            }
            return null;
        }

        private static object Inline(MainDocumentPart part, OpenXmlElement element, WmlToHtmlConverterSettings settings)
        {
            var hyperlink = element as Hyperlink;
            if (hyperlink != null)
            {
                var target = part.HyperlinkRelationships.FirstOrDefault(r => r.Id == hyperlink.Id?.Value)?.Uri.OriginalString;
                return new XElement("a", new XAttribute("href", target ?? "#" + hyperlink.Anchor?.Value), hyperlink.Elements<Run>().Select(r => Inline(part, r, settings)));
            }
            var run = element as Run;
            if (run == null)
            {
                return null;
            }
            object content = run.Elements().Select(e => RunContent(part, e, settings)).ToList();
            var properties = run.RunProperties;
            if (properties?.Underline != null) content = new XElement("u", content);
            if (properties?.Italic != null) content = new XElement("i", content);
            if (properties?.Bold != null) content = new XElement("b", content);
            return content;
        }

        private static object RunContent(MainDocumentPart part, OpenXmlElement element, WmlToHtmlConverterSettings settings)
        {
            if (element is Text) return element.InnerText;
            if (element is TabChar) return "\t";
            if (element is Break) return new XElement("br");
            var drawing = element as Drawing;
            var blip = drawing?.Descendants<Blip>().FirstOrDefault();
            if (blip == null || settings.ImageHandler == null)
            {
                return null;
            }
            var imagePart = (ImagePart)part.GetPartById(blip.Embed.Value);
            var image = new MemoryStream();
            using (var stream = imagePart.GetStream())
            {
                stream.CopyTo(image);
            }
            return settings.ImageHandler(new ImageInfo
            {
                Bitmap = new Bitmap(image),
                ContentType = imagePart.ContentType,
                AltText = drawing.Descendants<DocProperties>().FirstOrDefault()?.Description?.Value ?? "",
            });
        }
    }
}
