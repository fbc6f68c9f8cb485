using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using MetadataExtractor;
using MetadataExtractor.Formats.Xmp;
using XmpCore;
using XmpCore.Options;

namespace WelteNo.Common.Images
{
    /// <summary>
    /// Reads and writes an XMP property of an image. A property is named by its URI, the schema's namespace followed
    /// by the property's name (http://purl.org/dc/elements/1.1/title). The image is read by MetadataExtractor (any
    /// format it knows); a new XMP packet is written into PNG (an iTXt chunk) and JPEG (an APP1 segment) images.
    /// </summary>
    public class XmpPropertiesManager
    {
        private const string PngXmpKeyword = "XML:com.adobe.xmp";
        private const string JpegXmpHeader = "http://ns.adobe.com/xap/1.0/\0";
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n => Enumerable.Range(0, 8)
            .Aggregate((uint)n, (c, k) => (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1)).ToArray();

        private readonly Stream stream;

        public XmpPropertiesManager(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The property's value; null where the image has none.
        /// </summary>
        public Task<string> GetPropertyValueAsync(string propertyUri)
        {
            var xmp = ReadXmp();
            var name = SplitPropertyUri(propertyUri);
            return Task.FromResult(xmp == null ? null : xmp.GetPropertyString(name.Item1, name.Item2));
        }

        /// <summary>
        /// Sets the property in the image's XMP packet (made where the image has none) and writes the image back into
        /// the stream; false for an image format other than PNG and JPEG.
        /// </summary>
        public Task<bool> SetPropertyValueAsync(string propertyUri, string value)
        {
            var xmp = ReadXmp() ?? XmpMetaFactory.Create();
            var name = SplitPropertyUri(propertyUri);
            xmp.SetProperty(name.Item1, name.Item2, value ?? "");
            var packet = XmpMetaFactory.SerializeToBuffer(xmp, new SerializeOptions { UseCompactFormat = true });

            var image = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(image, 0, image.Length);
            var result = IsPng(image) ? WritePng(image, packet) : IsJpeg(image) ? WriteJpeg(image, packet) : null;
            if (result == null)
            {
                return Task.FromResult(false);
            }
            stream.SetLength(0);
            stream.Write(result, 0, result.Length);
            stream.Position = 0;
            return Task.FromResult(true);
        }

        private IXmpMeta ReadXmp()
        {
            stream.Position = 0;
            try
            {
                return ImageMetadataReader.ReadMetadata(stream).OfType<XmpDirectory>().FirstOrDefault()?.XmpMeta;
            }
            catch (ImageProcessingException exc)
            {
                throw new HweException("The file is not an image whose metadata can be read: " + exc.Message, exc);
            }
            finally
            {
                stream.Position = 0;
            }
        }

        /// <summary>
        /// The schema namespace (up to the last '/' or '#') and the property name of a property URI; the namespace is
        /// registered where XMP does not know it yet.
        /// </summary>
        private static Tuple<string, string> SplitPropertyUri(string propertyUri)
        {
            var split = propertyUri.LastIndexOfAny(new[] { '/', '#' }) + 1;
            if (split <= 0 || split == propertyUri.Length)
            {
                throw new ParameterException(string.Format("'{0}' does not name a property: give the schema's namespace followed by the property's name.", propertyUri));
            }
            var ns = propertyUri.Substring(0, split);
            if (XmpMetaFactory.SchemaRegistry.GetNamespacePrefix(ns) == null)
            {
                XmpMetaFactory.SchemaRegistry.RegisterNamespace(ns, "ns" + (XmpMetaFactory.SchemaRegistry.Namespaces.Count + 1));
            }
            return Tuple.Create(ns, propertyUri.Substring(split));
        }

        private static bool IsPng(byte[] image)
        {
            return image.Length > 8 && image.Take(8).SequenceEqual(PngSignature);
        }

        private static bool IsJpeg(byte[] image)
        {
            return image.Length > 2 && image[0] == 0xFF && image[1] == 0xD8;
        }

        /// <summary>
        /// The PNG with its XMP chunks replaced by one with the packet, right after the header chunk.
        /// </summary>
        private static byte[] WritePng(byte[] image, byte[] packet)
        {
            using (var output = new MemoryStream())
            {
                output.Write(image, 0, 8);
                var offset = 8;
                while (offset + 12 <= image.Length)
                {
                    var length = (int)BigEndian(image, offset, 4);
                    var type = Encoding.ASCII.GetString(image, offset + 4, 4);
                    var isXmp = type == "iTXt" && Encoding.ASCII.GetString(image, offset + 8, Math.Min(length, PngXmpKeyword.Length + 1)) == PngXmpKeyword + "\0";
                    if (!isXmp)
                    {
                        output.Write(image, offset, length + 12);
                    }
                    if (type == "IHDR")
                    {
                        var data = Encoding.ASCII.GetBytes(PngXmpKeyword + "\0\0\0\0\0").Concat(packet).ToArray();
                        var chunk = Encoding.ASCII.GetBytes("iTXt").Concat(data).ToArray();
                        output.Write(ToBigEndian((uint)data.Length, 4), 0, 4);
                        output.Write(chunk, 0, chunk.Length);
                        output.Write(ToBigEndian(Crc(chunk), 4), 0, 4);
                    }
                    offset += length + 12;
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The JPEG with its XMP segments replaced by one with the packet, right after the start of the image.
        /// </summary>
        private static byte[] WriteJpeg(byte[] image, byte[] packet)
        {
            var data = Encoding.ASCII.GetBytes(JpegXmpHeader).Concat(packet).ToArray();
            if (data.Length + 2 > 0xFFFF)
            {
                throw new HweException("The XMP metadata is too large for a JPEG segment.");
            }
            using (var output = new MemoryStream())
            {
                output.Write(image, 0, 2);
                output.Write(new byte[] { 0xFF, 0xE1 }, 0, 2);
                output.Write(ToBigEndian((uint)data.Length + 2, 2), 0, 2);
                output.Write(data, 0, data.Length);
                var offset = 2;
                while (offset + 4 <= image.Length && image[offset] == 0xFF && image[offset + 1] != 0xDA)
                {
                    var length = (int)BigEndian(image, offset + 2, 2);
                    var isXmp = image[offset + 1] == 0xE1 && length > JpegXmpHeader.Length
                        && Encoding.ASCII.GetString(image, offset + 4, JpegXmpHeader.Length) == JpegXmpHeader;
                    if (!isXmp)
                    {
                        output.Write(image, offset, length + 2);
                    }
                    offset += length + 2;
                }
                output.Write(image, offset, image.Length - offset);
                return output.ToArray();
            }
        }

        private static uint BigEndian(byte[] bytes, int offset, int count)
        {
            return bytes.Skip(offset).Take(count).Aggregate(0u, (value, b) => (value << 8) | b);
        }

        private static byte[] ToBigEndian(uint value, int count)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(value >> (8 * (count - 1 - i)))).ToArray();
        }

        private static uint Crc(byte[] bytes)
        {
            return bytes.Aggregate(0xFFFFFFFFu, (c, b) => CrcTable[(c ^ b) & 0xFF] ^ (c >> 8)) ^ 0xFFFFFFFFu;
        }
    }
}
