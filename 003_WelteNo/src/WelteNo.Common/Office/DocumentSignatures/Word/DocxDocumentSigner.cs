/*
 * Places a signature image on chosen pages of a Word document held in memory. The constructor
 * copies the input into a private stream. SignDocument opens that stream for editing, adds the
 * image once as a part, and works out its size and a single page offset. It then anchors a
 * floating copy at the start of each selected page that PageStarts finds. GetResultDocumentAsync
 * returns a copy of the edited bytes. Each signature shares one position, computed from the page
 * size in the body's own section properties, or US Letter when there is none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace WelteNo.Common.Office.DocumentSignatures.Word
{
    /// <summary>
    /// Signs a Word document: the image floats in front of the text of each chosen page, placed relative to the
    /// page. A .docx keeps no layout, so its pages are those its explicit breaks make: page breaks, paragraphs
    /// that start a page, and section breaks.
    /// </summary>
    public class DocxDocumentSigner : IDocumentSigner
    {
        /// <summary>
        /// 914400 EMUs make an inch, so a point (1/72 inch) is 12700 EMUs and a twip (1/1440 inch)
        /// is 635.
        /// </summary>
        private const long EmusPerPoint = 12700;
        private const long EmusPerTwip = 635;
        /// <summary>
        /// Holds the document from construction on; SignDocument edits it in place and the result
        /// is read from it.
        /// </summary>
        private readonly MemoryStream document = new MemoryStream();

        public DocxDocumentSigner(Stream documentContent)
        {
            documentContent.CopyTo(document);
        }

        public void SignDocument(string imageUrl, Position position, double leftIndent, double topIndent, int scale, int pageInterval, int startPage, int endPage, global::WelteNo.SharePoint sharePoint)
        {
            string imageName;
            using (var image = sharePoint.GetFileFromSharePointOrHttp(imageUrl, out imageName))
            using (var word = WordprocessingDocument.Open(document, true))
            {
                var main = word.MainDocumentPart;
                var imagePart = main.AddImagePart(ImagePartType(imageName ?? imageUrl));
                long width, height;
                using (var bitmap = System.Drawing.Image.FromStream(image))
                {
                    // Pixels over dots per inch give inches, times 914400 EMUs, then scaled by a
                    // percent of at least 1; e.g. 300 px at 96 dpi with scale 50 gives
                    // 300*914400/96*50/100 = 1428750 EMU.
                    width = (long)(bitmap.Width * 914400L / bitmap.HorizontalResolution * Math.Max(1, scale) / 100);
                    height = (long)(bitmap.Height * 914400L / bitmap.VerticalResolution * Math.Max(1, scale) / 100);
                }
                // Image.FromStream has read the stream, so it is rewound before the same bytes are
                // copied into the image part.
                image.Position = 0;
                imagePart.FeedData(image);

                var pageSize = main.Document.Body.Elements<SectionProperties>().LastOrDefault()?.GetFirstChild<PageSize>();
                // Word stores the page size in twips; without one, 12240 by 15840 twips (8.5 by 11
                // inches) is assumed.
                var pageWidth = (long)(pageSize?.Width?.Value ?? 12240) * EmusPerTwip;
                var pageHeight = (long)(pageSize?.Height?.Value ?? 15840) * EmusPerTwip;
                var place = position.ToString();
                // Column and row are 0, 1 or 2 for start, centre and end, read from the enum name.
                // Right and Bottom are reached by falling through the other tests.
                var column = place.EndsWith("Left") ? 0 : place.EndsWith("Center") ? 1 : 2;
                var row = place.StartsWith("Top") ? 0 : place.StartsWith("Middle") ? 1 : 2;
                // The offset is half the free space per step plus the indent in points. E.g.
                // centred on a 7772400 EMU wide page, an image 1428750 wide with a 10 pt indent
                // sits at (7772400-1428750)*1/2 + 127000 = 3298825.
                var x = (pageWidth - width) * column / 2 + (long)(leftIndent * EmusPerPoint);
                var y = (pageHeight - height) * row / 2 + (long)(topIndent * EmusPerPoint);

                var pages = PageStarts(main.Document.Body);
                var interval = Math.Max(1, pageInterval);
                var first = Math.Max(0, startPage - 1);
                // startPage is 1-based and last is exclusive. An endPage below 1 means the last
                // page, and an endPage beyond the page count is cut to that count.
                var last = endPage < 1 ? pages.Count : Math.Min(Math.Max(first, endPage), pages.Count);
                for (var i = first; i < last; i++)
                {
                    // The interval counts from page 1, not from startPage: with interval 2 and
                    // pages 3 to 6, pages 4 and 6 are signed.
                    if ((i + 1) % interval == 0)
                    {
                        // The 1-based page number serves as the drawing's id, so each page's
                        // signature has its own id.
                        pages[i](new Run(new Drawing(Anchor(main.GetIdOfPart(imagePart), (uint)(i + 1), x, y, width, height))));
                    }
                }
                main.Document.Save();
            }
        }

        public Task<Stream> GetResultDocumentAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(document.ToArray()));
        }

        /// <summary>
        /// For each page, in order, where a run goes so that it lies on that page.
        /// </summary>
        private static List<Action<Run>> PageStarts(Body body)
        {
            // Descendants also yields paragraphs inside tables, in document order.
            var paragraphs = body.Descendants<Paragraph>().ToList();
            var pages = new List<Action<Run>>();
            // Starts true so that the first paragraph opens page 1.
            var breakBefore = true;
            foreach (var paragraph in paragraphs)
            {
                var properties = paragraph.ParagraphProperties;
                if (breakBefore || properties?.PageBreakBefore != null)
                {
                    // Index 1 keeps the paragraph properties as the paragraph's first child, where
                    // the schema puts them.
                    pages.Add(run => paragraph.InsertAt(run, properties == null ? 0 : 1));
                }
                // ToList fixes the break runs before any insertion; each page break adds a page
                // whose signature run follows the breaking run.
                foreach (var pageBreak in paragraph.Elements<Run>().Where(r => r.Elements<Break>().Any(b => b.Type?.Value == BreakValues.Page)).ToList())
                {
                    pages.Add(run => pageBreak.InsertAfterSelf(run));
                }
                // A paragraph that carries section properties ends a section, and the next
                // paragraph is taken to start a new page.
                breakBefore = properties?.SectionProperties != null;
            }
            return pages;
        }

        /// <summary>
        /// RelativeHeight grows with id, so each signature has its own stacking order. BehindDoc
        /// false keeps the image in front of the text, and WrapNone lets the text flow as if the
        /// image were not there.
        /// </summary>
        private static DW.Anchor Anchor(string imageId, uint id, long x, long y, long width, long height)
        {
            return new DW.Anchor(
                new DW.SimplePosition { X = 0, Y = 0 },
                new DW.HorizontalPosition(new DW.PositionOffset(x.ToString())) { RelativeFrom = DW.HorizontalRelativePositionValues.Page },
                new DW.VerticalPosition(new DW.PositionOffset(y.ToString())) { RelativeFrom = DW.VerticalRelativePositionValues.Page },
                new DW.Extent { Cx = width, Cy = height },
                new DW.EffectExtent { LeftEdge = 0, TopEdge = 0, RightEdge = 0, BottomEdge = 0 },
                new DW.WrapNone(),
                new DW.DocProperties { Id = id, Name = "Signature " + id },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0, Name = "Signature" }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = imageId }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = width, Cy = height }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            {
                DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0,
                SimplePos = false, RelativeHeight = 251658240 + id, BehindDoc = false, Locked = false, LayoutInCell = true, AllowOverlap = true
            };
        }

        private static ImagePartType ImagePartType(string name)
        {
            // Goes by the extension of the image's file name, or of its URL when no name comes
            // back. Any extension other than png, gif or bmp is taken as JPEG.
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".png":
                    return DocumentFormat.OpenXml.Packaging.ImagePartType.Png;
                case ".gif":
                    return DocumentFormat.OpenXml.Packaging.ImagePartType.Gif;
                case ".bmp":
                    return DocumentFormat.OpenXml.Packaging.ImagePartType.Bmp;
                default:
                    return DocumentFormat.OpenXml.Packaging.ImagePartType.Jpeg;
            }
        }
    }
}
