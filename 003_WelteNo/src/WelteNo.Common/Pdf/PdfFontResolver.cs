using System;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace WelteNo.Common.Pdf
{
    /// <summary>
    /// Gives PDFsharp the machine's TrueType fonts (under /usr/share/fonts, e.g. Debian's DejaVu): a family is the
    /// file name without spaces and style (DejaVuSans-Bold.ttf is "DejaVu Sans" bold). A family the machine lacks is
    /// drawn with the fonts PDFsharp carries itself.
    /// </summary>
    public class PdfFontResolver : IFontResolver
    {
        private const string FontsFolder = "/usr/share/fonts";
        private static readonly object Sync = new object();

        /// <summary>
        /// Makes PDFsharp use this resolver, once.
        /// </summary>
        public static void Register()
        {
            lock (Sync)
            {
                if (GlobalFontSettings.FontResolver != null)
                {
                    return;
                }
                GlobalFontSettings.FontResolver = new PdfFontResolver();
                GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (!Directory.Exists(FontsFolder))
            {
                return null;
            }
            var family = familyName.Replace(" ", "");
            var files = Directory.GetFiles(FontsFolder, family + "*.ttf", SearchOption.AllDirectories);
            var styles = isBold && isItalic ? new[] { "-BoldOblique", "-BoldItalic" } : isBold ? new[] { "-Bold" } : isItalic ? new[] { "-Oblique", "-Italic" } : new[] { "", "-Regular" };
            var file = styles.Select(style => files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), family + style, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(f => f != null);
            return file == null ? null : new FontResolverInfo(file);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
