/*
 * Builds Word paragraphs from an HTML fragment by walking the parsed tree depth-first. Convert
 * carries bold, italic and underline down to the children and appends runs through Append. Append
 * opens a new paragraph in the shared list whenever none is open. Block elements close the open
 * paragraph before and after their content, so each block's text lands in paragraphs of its own.
 * Images are fetched, added as image parts of the main part and placed inline. Parse resets the
 * list and the open paragraph, so one converter can be reused for several fragments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace WelteNo.Common.Office
{
    /// <summary>
    /// Turns HTML into Word paragraphs: block elements (p, div, h1-h6, li, tr, ...) make paragraphs, headings and
    /// b/strong are bold, i/em italic, u underlined, br a line break, a list item starts with a bullet, and img a
    /// picture read from its URL.
    /// </summary>
    public class HtmlToWordConverter
    {
        /// <summary>
        /// Elements that break the paragraph; td and th are absent, so the cells of one table row
        /// fall into one paragraph.
        /// </summary>
        private static readonly HashSet<string> Blocks = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "blockquote", "pre", "table", "ul", "ol" };
        private readonly global::WelteNo.SharePoint sharePoint;
        private readonly MainDocumentPart mainDocumentPart;
        /// <summary>
        /// Paragraphs built by the current Parse; they are not attached to the document, and the
        /// caller places them.
        /// </summary>
        private readonly List<Paragraph> paragraphs = new List<Paragraph>();
        /// <summary>
        /// The open paragraph that runs are appended to; null means the next run starts a new
        /// paragraph.
        /// </summary>
        private Paragraph paragraph;

        public HtmlToWordConverter(global::WelteNo.SharePoint sharePoint, MainDocumentPart mainDocumentPart)
        {
            this.sharePoint = sharePoint;
            this.mainDocumentPart = mainDocumentPart;
        }

        public IEnumerable<Paragraph> Parse(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            paragraphs.Clear();
            paragraph = null;
            Convert(document.DocumentNode, false, false, false);
            // A copy, so a later Parse that clears the list leaves earlier results intact.
            return paragraphs.ToList();
        }

        private void Convert(HtmlNode node, bool bold, bool italic, bool underline)
        {
            var name = node.Name.ToLowerInvariant();
            if (node.NodeType == HtmlNodeType.Text)
            {
                // Whitespace runs collapse to one space, as HTML renders them; e.g. "a\n   b"
                // becomes "a b".
                var text = Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), @"\s+", " ");
                // Whitespace-only text is dropped unless a paragraph is open. Line breaks between
                // block tags then make no empty paragraphs, while the space between two inline
                // words stays.
                if (text.Trim().Length > 0 || paragraph != null)
                {
                    Append(new Run(Properties(bold, italic, underline), new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
                }
                return;
            }
            // Comments and other non-element nodes are skipped; the document node itself is walked
            // as a container.
            if (node.NodeType != HtmlNodeType.Element && node.NodeType != HtmlNodeType.Document)
            {
                return;
            }
            if (name == "br")
            {
                Append(new Run(new Break()));
                return;
            }
            if (name == "img")
            {
                Append(new Run(Picture(node.GetAttributeValue("src", ""))));
                return;
            }
            var block = Blocks.Contains(name);
            if (block)
            {
                // Closing the paragraph here and after the children gives the block its own
                // paragraph; e.g. "<p>a <b>b</b></p>c" makes one paragraph with "a " and bold "b",
                // then one with "c".
                paragraph = null;
            }
            if (name == "li")
            {
                // The bullet run opens the item's paragraph, so even an empty li gets a line with
                // its bullet.
                Append(new Run(new Text("• ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
            }
            // h followed by a digit covers h1 to h6; the flags only turn on going down the tree,
            // never off.
            bold = bold || name == "b" || name == "strong" || (name.Length == 2 && name[0] == 'h' && char.IsDigit(name[1]));
            italic = italic || name == "i" || name == "em";
            underline = underline || name == "u";
            foreach (var child in node.ChildNodes)
            {
                Convert(child, bold, italic, underline);
            }
            if (block)
            {
                paragraph = null;
            }
        }

        private void Append(Run run)
        {
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                paragraphs.Add(paragraph);
            }
            paragraph.Append(run);
        }

        private static RunProperties Properties(bool bold, bool italic, bool underline)
        {
            // Empty when no flag is set, which leaves the run in the paragraph's default
            // formatting.
            var properties = new RunProperties();
            if (bold) properties.Append(new Bold());
            if (italic) properties.Append(new Italic());
            if (underline) properties.Append(new Underline { Val = UnderlineValues.Single });
            return properties;
        }

        /// <summary>
        /// A picture of the image at a URL, at its own size, in the document's main part.
        /// </summary>
        private Drawing Picture(string url)
        {
            string name;
            using (var image = sharePoint.GetFileFromSharePointOrHttp(url, out name))
            {
                var extension = Path.GetExtension(name ?? url).ToLowerInvariant();
                // Only png and gif get their own part type; any other extension is stored as JPEG.
                var imagePart = mainDocumentPart.AddImagePart(extension == ".png" ? ImagePartType.Png : extension == ".gif" ? ImagePartType.Gif : ImagePartType.Jpeg);
                long width, height;
                using (var bitmap = System.Drawing.Image.FromStream(image))
                {
                    // Pixels over dots per inch, times 914400 EMUs per inch; e.g. 96 by 48 px at
                    // 96 dpi gives 914400 by 457200 EMU, one inch by half an inch.
                    width = (long)(bitmap.Width * 914400L / bitmap.HorizontalResolution);
                    height = (long)(bitmap.Height * 914400L / bitmap.VerticalResolution);
                }
                // Rewound because Image.FromStream has already read the stream.
                image.Position = 0;
                imagePart.FeedData(image);
                // Counted after this part is added, so the id is at least 1 and rises by one with
                // each picture added.
                var id = (uint)mainDocumentPart.ImageParts.Count();
                return new Drawing(new DW.Inline(
                    new DW.Extent { Cx = width, Cy = height },
                    new DW.DocProperties { Id = id, Name = "Picture " + id },
                    new A.Graphic(new A.GraphicData(new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0, Name = name ?? "Picture" }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = mainDocumentPart.GetIdOfPart(imagePart) }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = width, Cy = height }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                    { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })));
            }
        }
    }
}
