/*
 * Resizes images held in streams to a given width, keeping the aspect ratio and re-encoding as
 * JPEG, and builds URL strings. ResizeImageSmall uses the thumbnail routine and turns any
 * exception into a null result, while ResizeImageLarge draws with high-quality bicubic settings
 * and lets exceptions propagate. Both rewind the input before reading it, and both return a stream
 * positioned at its start. URLCombine joins two parts with a single slash, and MakeAsRelativeUrl
 * keeps only the path of an absolute URL.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace WelteNo.Common.Administration
{
    public static class AdministrationHelper
    {
        public static Stream ResizeImageSmall(Stream OriginalImage, int NewWidth)
        {

            try
            {
                // Rewinding is needed because the caller may already have read the stream, which
                // would leave Image.FromStream at its end.
                OriginalImage.Seek(0, SeekOrigin.Begin);
                Image image = Image.FromStream(OriginalImage, true, true);
                // When the width already matches, the input stream itself is returned, rewound,
                // rather than a copy, so disposing the result also disposes the input.
                if (image.Width == NewWidth)
                {
                    OriginalImage.Seek(0, SeekOrigin.Begin);
                    image.Dispose();
                    return OriginalImage;
                }
                // The height comes from integer math, multiplying before dividing: a 1200x800
                // image at width 300 gives 300*800/1200 = 200.
                Image imageNew = image.GetThumbnailImage(NewWidth, NewWidth * image.Height / image.Width, null, IntPtr.Zero);
                var streamNew = new MemoryStream();
                imageNew.Save(streamNew, ImageFormat.Jpeg); // jpeg better than png for size
                imageNew.Dispose();
                image.Dispose();
                streamNew.Seek(0, SeekOrigin.Begin);
                return streamNew;
            }
            catch
            {
                // Callers must check for null, because any exception from decoding or resizing
                // ends here.
                return null;
            }
        }

        public static Stream ResizeImageLarge(Stream OriginalImage, int NewWidth)
        {
            OriginalImage.Seek(0, SeekOrigin.Begin);
            Image image = Image.FromStream(OriginalImage, true, true);
            // Same integer math as the small variant, so fractions truncate: 1000x333 at width 500
            // gives 500*333/1000 = 166.
            int NewHeight = NewWidth * image.Height / image.Width;
            Bitmap imageNew = new System.Drawing.Bitmap(NewWidth, NewHeight);
            using (Graphics gr = Graphics.FromImage(imageNew))
            {
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
                gr.DrawImage(image, new Rectangle(0, 0, NewWidth, NewHeight));
            }
            MemoryStream streamNew = new MemoryStream();
            imageNew.Save(streamNew, ImageFormat.Jpeg); // jpeg better than png for size
            imageNew.Dispose();
            image.Dispose();
            streamNew.Seek(0, SeekOrigin.Begin);
            return streamNew;
        }
        public static string URLCombine(string baseUrl, string relativeUrl)
        {
            // An empty part returns the other part unchanged, with no slash added. For "a/" and
            // "/b", trimming both sides gives "a/b".
            if (baseUrl.Length == 0) return relativeUrl;
            if (relativeUrl.Length == 0) return baseUrl;
        
            return string.Format("{0}/{1}", baseUrl.TrimEnd(new char[] { '/', '\\' }), relativeUrl.TrimStart(new char[] { '/', '\\' }));
        }
        public static string MakeAsRelativeUrl(string urlToProcess)
        {

            Uri relativeUri = new Uri(urlToProcess);
            return relativeUri.AbsolutePath;
        }

    }
}
