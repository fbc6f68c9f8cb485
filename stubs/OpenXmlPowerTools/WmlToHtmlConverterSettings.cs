// Stand-in for OpenXmlPowerTools (not served): the settings of WmlToHtmlConverter the callers set. The converter writes
// plain markup, so the CSS class and restriction settings are kept but change nothing.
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
        public Func<ImageInfo, XElement> ImageHandler { get; set; }
    }
}
