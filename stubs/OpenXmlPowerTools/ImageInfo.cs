// Stand-in for OpenXmlPowerTools.ImageInfo (Open-Xml-PowerTools is not served): a plain stand-in, a picture of a Word
// document as WmlToHtmlConverter hands it to the settings' ImageHandler.
using System.Drawing;
using System.Xml.Linq;

namespace OpenXmlPowerTools
{
    public class ImageInfo
    {
        public Bitmap Bitmap { get; set; }

        /// <summary>
        /// The MIME type of the picture's part, e.g. image/png.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// The picture's description, else its name.
        /// </summary>
        public string AltText { get; set; }

        /// <summary>
        /// The style attribute giving the picture's size on the page (width and height in points).
        /// </summary>
        public XAttribute ImgStyleAttribute { get; set; }
    }
}
