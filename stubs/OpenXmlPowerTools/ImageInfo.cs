// Stand-in for OpenXmlPowerTools (not served): an image of the document handed to the converter's ImageHandler.
using System.Drawing;
using System.Xml.Linq;

namespace OpenXmlPowerTools
{
    public class ImageInfo
    {
        public Bitmap Bitmap { get; set; }
        public string ContentType { get; set; }
        public string AltText { get; set; }
        public XAttribute ImgStyleAttribute { get; set; }
    }
}
