// Stand-in for OpenXmlPowerTools.WmlToHtmlConverterSettings (Open-Xml-PowerTools is not served): a plain stand-in, the
// settings SendEmailWithWordBody gives WmlToHtmlConverter. The converter writes AdditionalCss into the page and calls
// ImageHandler for each picture; it fabricates no CSS classes and restricts no languages or numbering formats, so
// FabricateCssClasses, CssClassPrefix and the two Restrict settings change nothing.
using System;
using System.Xml.Linq;

namespace OpenXmlPowerTools
{
    public class WmlToHtmlConverterSettings
    {
        public string AdditionalCss { get; set; }
        public bool FabricateCssClasses { get; set; }
        public string CssClassPrefix { get; set; }
        public bool RestrictToSupportedLanguages { get; set; }
        public bool RestrictToSupportedNumberingFormats { get; set; }

        /// <summary>
        /// Makes the HTML element that shows a picture of the document.
        /// </summary>
        public Func<ImageInfo, XElement> ImageHandler { get; set; }
    }
}
