/*
 * Defines a base for image processors that keep a source stream and a name, and leave their
 * Stream-returning image operations to subclasses. Static helpers sit alongside them. One helper
 * accepts or rejects a file by its extension alone. Another sniffs a stream's leading bytes, and
 * for one format its trailing bytes, to choose a FreeImage format. That format can then be mapped
 * to an extension, a compressed flag or a System.Drawing ImageFormat. The sniffer moves the stream
 * position and never puts it back, so callers must rewind before decoding.
 */
using System;
using FreeImageAPI;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace FenmeBex.Activities.Images
{	
	public abstract class ImagesManager{

		public class TargetIsSmallerException : Exception
		{
			public TargetIsSmallerException()
			{
			}
		}

		public enum ProcessSmallerEnum
		{
			Skip = 0,
			Process = 1,
			Copy = 2
		};


		/// <summary>
		/// Both are set by the constructor and read by subclasses; neither is validated.
		/// </summary>
		protected string ImageName;
		protected Stream input;
		public abstract Stream ConvertFile(int FileFormat);
		public abstract Stream ResizeFile(int Width, int Height, bool IsKeepAspectRatio, ProcessSmallerEnum IsProcessSmaller, out bool isNewStream);

		public abstract Stream RotateImage(int angle, int direction);

		public abstract Stream FlipImage(int direction);

		public abstract Stream MakeTransparent(Color transparentColor, int fileFormat);

		public abstract KeyValuePair<string, string> GetExifProperty(int ExifPropertyTag);

		public abstract int GetImageWidth();

		public abstract int GetImageHeight();

		public abstract Stream SetExifProperty(int ExifPropertyTag, string Value);


		/// <summary>
		/// Prefix match: only the first signature.Length bytes of buffer are checked, so a 2-byte
		/// signature matches any header that starts with those bytes. buffer must be at least as
		/// long as signature or indexing throws.
		/// </summary>
		protected static bool Compare(byte[] buffer, byte[] signature)
		{
			for (int i = 0; i < signature.Length; i++)
			{
				if (buffer[i] != signature[i])
				{
					return false;
				}
			}
			return true;
		}

		public static bool IsFileFormatSupported(string filename)
		{
			string ext = string.Empty;

			// For a null filename GetExtension yields null and ToLower throws; the catch leaves
			// ext empty, so the method returns false instead of throwing.
			try { ext = Path.GetExtension(filename).ToLower(); }
			catch { };

			// Only the lowercased extension counts, so "photo.JPG" matches ".jpg". A name without
			// an extension gives an empty string and false. File contents are never read.
			switch (ext)
			{
				case ".bmp":
				case ".dds":
				case ".exr":
				case ".gif":
				case ".jbig":
				case ".jbg":
				case ".ico":
				case ".iff":
				case ".jpeg":
				case ".jng":
				case ".jp2":
				case ".jpe":
				case ".jpf":
				case ".jpx":
				case ".jif":
				case ".jfif":
				case ".jfi":
				case ".jpg":
				case ".jpm":
				case ".j2k":
				case ".mj2":
				case ".mng":
				case ".pgm":
				case ".pbm":
				case ".pcx":
				case ".pfm":
				case ".pcd":
				case ".pct":
				case ".pict":
				case ".pic":
				case ".png":
				case ".psd":
				case ".ppm":
				case ".ras":
				case ".sgi":
				case ".tga":
				case ".tif":
				case ".tiff":
				case ".tpic":
				case ".wbmp":
				case ".xbm":
				case ".xpm":
				case ".3fr":
				case ".ari":
				case ".arw":
				case ".bay":
				case ".cap":
				case ".cr2":
				case ".crw":
				case ".dcr":
				case ".dcs":
				case ".drf":
				case ".eip":
				case ".erf":
				case ".fff":
				case ".iiq":
				case ".k25":
				case ".kdc":
				case ".mef":
				case ".mos":
				case ".mrw":
				case ".nef":
				case ".nrw":
				case ".orf":
				case ".ptx":
				case ".pef":
				case ".pxn":
				case ".r3d":
				case ".raf":
				case ".raw":
				case ".rwl":
				case ".rw2":
				case ".rwz":
				case ".sr2":
				case ".srf":
				case ".srw":
				case ".dng":
				case ".x3f":
					{
						return true;
					}
			}
			return false;
		}

		/// <summary>
		/// Sequential layout with Pack = 1 leaves no padding, so Marshal.SizeOf is the sum of the
		/// field sizes, 18 bytes, and the struct maps directly onto raw header bytes.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		protected struct TgaHeader
		{
			public byte idLength;
			public byte cmapType;
			public TgaType imageType;
			public ushort cmapIndex;
			public ushort cmapLength;
			public byte cmapEntrySize;
			public ushort xOrigin;
			public ushort yOrigin;
			public ushort imageWidth;
			public ushort imageHeight;
			public byte pixelDepth;
			public byte imageDesc;

			/// <summary>
			/// Pins the array so its address stays fixed while PtrToStructure copies it, then frees
			/// the handle. dataIn must hold at least 18 bytes.
			/// </summary>
			public static TgaHeader Deserizalize(byte[] dataIn)
			{
				var gch = System.Runtime.InteropServices.GCHandle.Alloc(dataIn, System.Runtime.InteropServices.GCHandleType.Pinned);
				TgaHeader header = (TgaHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(
									gch.AddrOfPinnedObject(), typeof(TgaHeader));
				gch.Free();
				return header;
			}
		}

		/// <summary>
		/// Accepts '#' followed by six hex digits, or a color name. For "#FF8000" the pairs "FF",
		/// "80" and "00" parse to R=255, G=128, B=0, with alpha 255. Any failure inside the try,
		/// including a null value, is rethrown as a plain Exception carrying the format hint.
		/// </summary>
		public static Color GetColor(string colorValue)
		{
			try
			{
				if (colorValue.StartsWith("#"))
				{
					// "#FFF" or "#FF00FF00" fail here before any parsing; the throw just routes
					// into the catch below.
					if (colorValue.Length != 7)
					{
						throw new Exception();
					}
					int R = Int32.Parse(colorValue.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
					int G = Int32.Parse(colorValue.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
					int B = Int32.Parse(colorValue.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
					return System.Drawing.Color.FromArgb(R, G, B);
				}
				else
				{
					return System.Drawing.Color.FromName(colorValue);
				}
			}
			catch
			{
				throw new Exception(String.Format("Color value '{0}' is invalid. It should be either hexadecimal value ('#FF00FF') or color name ('Magenta').", colorValue));
			}
		}

		/// <summary>
		/// Reads from the current position in stages of 4, 8 and 12 bytes and tests shorter
		/// signatures first, so only as many bytes as needed are read. The length guards use the
		/// stream's total Length, not the bytes remaining. Each Read is assumed to fill the
		/// requested count.
		/// </summary>
		public static FREE_IMAGE_FORMAT GetImageFormat(Stream stm)
		{
			if (stm.Length < 4) return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
			byte[] header = new byte[12];
			byte[] bmSig = new byte[] { 0x42, 0x4D };
			byte[] bmSigCut = new byte[] { 0x42, 0x41 };
			byte[] hdrSig = new byte[] { 0x23, 0x3F };
			byte[] j2kSig = new byte[] { 0xFF, 0x4F };
			byte[] jpgSig = new byte[] { 0xFF, 0xD8 };
			byte[] koalaSig = new byte[] { 0x00, 0x60 };
			byte[] pnmSigPfm = new byte[] { 0x50, 0x66 };
			byte[] pnmSigPf = new byte[] { 0x50, 0x46 };
			byte[] pnmSigPbm = new byte[] { 0x50, 0x31 };
			byte[] pnmSigPgm = new byte[] { 0x50, 0x32 };
			byte[] pnmSigPpm = new byte[] { 0x50, 0x33 };
			byte[] pnmSigRaw = new byte[] { 0x50, 0x34 };
			byte[] pnmSigRs = new byte[] { 0x50, 0x35 };
			byte[] pnmSigRf = new byte[] { 0x50, 0x36 };
			byte[] sgiSig = new byte[] { 0x01, 0xDA };
			// Only bytes 0-3 are filled at this point; the rest of header is still zero.
			stm.Read(header, 0, 4);
			if (Compare(header, jpgSig)) return FREE_IMAGE_FORMAT.FIF_JPEG;
			if (Compare(header, bmSig)) return FREE_IMAGE_FORMAT.FIF_BMP;
			if (Compare(header, bmSigCut)) return FREE_IMAGE_FORMAT.FIF_BMP;
			if (Compare(header, hdrSig)) return FREE_IMAGE_FORMAT.FIF_HDR;
			if (Compare(header, j2kSig)) return FREE_IMAGE_FORMAT.FIF_J2K;
			if (Compare(header, koalaSig)) return FREE_IMAGE_FORMAT.FIF_KOALA;
			if (Compare(header, sgiSig)) return FREE_IMAGE_FORMAT.FIF_SGI;
			// All four PNM tests share this first byte, so the guard skips them for other headers.
			// Each format accepts two different second bytes.
			if (header[0] == 0x50)
			{
				if (Compare(header, pnmSigPbm) || Compare(header, pnmSigRaw)) return FREE_IMAGE_FORMAT.FIF_PBM;
				if (Compare(header, pnmSigPgm) || Compare(header, pnmSigRs)) return FREE_IMAGE_FORMAT.FIF_PGM;
				if (Compare(header, pnmSigPpm) || Compare(header, pnmSigRf)) return FREE_IMAGE_FORMAT.FIF_PPM;
				if (Compare(header, pnmSigPfm) || Compare(header, pnmSigPf)) return FREE_IMAGE_FORMAT.FIF_PFM;
			}
			byte[] psdSig = new byte[] { 0x38, 0x42, 0x50, 0x53 };
			byte[] exrSig = new byte[] { 0x76, 0x2f, 0x31, 0x01 };
			byte[] tiffSigLittleEndian = new byte[] { 0x49, 0x49, 0x2a, 0x00 };
			byte[] tiffSigBigEndian = new byte[] { 0x4D, 0x4D, 0x00, 0x2A };
			byte[] rasSig = new byte[] { 0x59, 0xA6, 0x6A, 0x95 };
			if (Compare(header, psdSig)) return FREE_IMAGE_FORMAT.FIF_PSD;
			if (Compare(header, exrSig)) return FREE_IMAGE_FORMAT.FIF_EXR;
			if (Compare(header, tiffSigLittleEndian) || Compare(header, tiffSigBigEndian)) return FREE_IMAGE_FORMAT.FIF_TIFF;
			if (Compare(header, rasSig)) return FREE_IMAGE_FORMAT.FIF_RAS;

			byte[] pictSig = new byte[] { 0x00, 0x11, 0x02, 0xFF, 0x0C, 0x00 };
			byte[] gifSig = new byte[] { 0x47, 0x49, 0x46 };
			byte[] xbmSig = new byte[] { 0x23, 0x64, 0x65, 0x66, 0x69, 0x6E };
			// A stream shorter than 8 bytes stops here, so it never reaches the GIF, ICO, PICT,
			// XBM, PNG, DDS, JP2, TGA or PCX tests.
			if (stm.Length < 8)
				return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
			else
				stm.Read(header, 4, 4);

			// Besides the 3-byte prefix, bytes 3, 4 and 5 must each fall inside the given ranges;
			// otherwise the header falls through to later tests.
			if (Compare(header, gifSig) && header[3] >= 0x30 && header[3] <= 0x39 && header[4] >= 0x30 && header[4] <= 0x39 && header[5] >= 0x61 && header[5] <= 0x7a)
				return FREE_IMAGE_FORMAT.FIF_GIF;
			// The 4-byte prefix alone is not enough: byte 4 or byte 5 must also be nonzero.
			if (Compare(header, new byte[] { 0x00, 0x00, 0x01, 0x00 }) && (header[4] > 0 || header[5] > 0))
					return FREE_IMAGE_FORMAT.FIF_ICO;
				
			if (Compare(header, pictSig)) return FREE_IMAGE_FORMAT.FIF_PICT;
			if (Compare(header, xbmSig)) return FREE_IMAGE_FORMAT.FIF_XBM;

			byte[] pngSig = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			byte[] ddsSig = new byte[] { 0x44, 0x44, 0x53, 0x20, 0x7C, 0x00, 0x00, 0x00};
			if (Compare(header, pngSig)) return FREE_IMAGE_FORMAT.FIF_PNG;
			if (Compare(header, ddsSig)) return FREE_IMAGE_FORMAT.FIF_DDS;
			
			// From here header holds all 12 bytes that the jp2 signature compares.
			if (stm.Length < 12)
				return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
			else
				stm.Read(header, 8, 4);
			byte[] jp2Sig = new byte[] { 0x00, 0x00, 0x00, 0x0C, 0x6A, 0x50, 0x20, 0x20, 0x0D, 0x0A, 0x87, 0x0A };
			if (Compare(header, jp2Sig)) return FREE_IMAGE_FORMAT.FIF_JP2;
			// The TGA tests need seeking, so on a non-seekable stream only the PCX test remains.
			// First the last 18 bytes are compared with the trailing signature.
			if (stm.CanSeek)
			{
				byte[] tgaSig = new byte[] { 
					0x54, 0x52, 0x55, 
					0x45, 0x56, 0x49, 
					0x53, 0x49, 0x4F, 
					0x4E, 0x2D, 0x58, 
					0x46, 0x49, 0x4C, 
					0x45, 0x2E, 0x00 
				};
				stm.Seek(-tgaSig.Length, SeekOrigin.End);
				byte[] sig = new byte[tgaSig.Length];
				stm.Read(sig, 0, sig.Length);
				if (Compare(sig, tgaSig))
					return FREE_IMAGE_FORMAT.FIF_TARGA;

				// Failing that, the stream is rewound to offset 0, not to where sniffing began,
				// and 18 bytes are read as a TgaHeader. The type must be one of the six listed
				// kinds and the depth 8, 16, 24 or 32. For example, type 2 with depth 24 gives
				// FIF_TARGA, while type 2 with depth 15 falls through.
				sig = new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(TgaHeader))];
				stm.Seek(0, SeekOrigin.Begin);
				stm.Read(sig, 0, sig.Length);
				TgaHeader tgaHeader = TgaHeader.Deserizalize(sig);
				switch (tgaHeader.imageType)
				{
					case TgaType.Map:
					case TgaType.Rgb:
					case TgaType.Mono:
					case TgaType.RleMap:
					case TgaType.RleRgb:
					case TgaType.RleMono:
						switch (tgaHeader.pixelDepth)
						{
							case 8:
							case 16:
							case 24:
							case 32:
								return FREE_IMAGE_FORMAT.FIF_TARGA;
						}
						break;
				}
			}

			// This single-byte test runs last so that any earlier match wins. header still holds
			// the first bytes read, even after the TGA reads.
			if (header[0] == 10)
				return FREE_IMAGE_FORMAT.FIF_PCX;

			return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
		}

		/// <summary>
		/// Consumes bytes through GetImageFormat, so the stream must be repositioned before the
		/// image itself is read.
		/// </summary>
		protected static bool IsFileFormatSupported(Stream stream)
		{
			return GetImageFormat(stream) != FREE_IMAGE_FORMAT.FIF_UNKNOWN;
		}

		/// <summary>
		/// Only the listed formats get an extension; any other, such as FIF_RAS or FIF_UNKNOWN,
		/// yields an empty string.
		/// </summary>
		public static string GetExtension(FREE_IMAGE_FORMAT fmt)
		{
			switch (fmt)
			{
				case FREE_IMAGE_FORMAT.FIF_BMP: return ".bmp";
				case FREE_IMAGE_FORMAT.FIF_DDS: return ".dds";
				case FREE_IMAGE_FORMAT.FIF_EXR: return ".exr";
				case FREE_IMAGE_FORMAT.FIF_GIF: return ".gif";
				case FREE_IMAGE_FORMAT.FIF_HDR: return ".hdr";
				case FREE_IMAGE_FORMAT.FIF_ICO: return ".ico";
				case FREE_IMAGE_FORMAT.FIF_IFF: return ".iff";
				case FREE_IMAGE_FORMAT.FIF_J2K: return ".j2k";
				case FREE_IMAGE_FORMAT.FIF_JNG: return ".jng";
				case FREE_IMAGE_FORMAT.FIF_JP2: return ".jp2";
				case FREE_IMAGE_FORMAT.FIF_JPEG: return ".jpg";
				case FREE_IMAGE_FORMAT.FIF_MNG: return ".mng";
				case FREE_IMAGE_FORMAT.FIF_PCX: return ".pcx";
				case FREE_IMAGE_FORMAT.FIF_PNG: return ".png";
				case FREE_IMAGE_FORMAT.FIF_PSD: return ".psd";
				case FREE_IMAGE_FORMAT.FIF_TARGA: return ".tga";
				case FREE_IMAGE_FORMAT.FIF_TIFF: return ".tiff";
				default: return String.Empty;
			}
		}

		/// <summary>
		/// The eight listed formats give false; every other value, FIF_UNKNOWN included, gives
		/// true.
		/// </summary>
		public static bool IsCompressed(FREE_IMAGE_FORMAT ft)
		{
			switch (ft)
			{
				case FREE_IMAGE_FORMAT.FIF_BMP:
				case FREE_IMAGE_FORMAT.FIF_RAS:
				case FREE_IMAGE_FORMAT.FIF_TARGA:
				case FREE_IMAGE_FORMAT.FIF_TIFF:
				case FREE_IMAGE_FORMAT.FIF_PSD:
				case FREE_IMAGE_FORMAT.FIF_HDR:
				case FREE_IMAGE_FORMAT.FIF_SGI:
				case FREE_IMAGE_FORMAT.FIF_EXR:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Only BMP, JPEG, PNG, TIFF and GIF have a counterpart here; any other format throws
		/// NotImplementedException.
		/// </summary>
		public static ImageFormat GetImageFormat(FREE_IMAGE_FORMAT fmt)
		{
			switch (fmt)
			{
				case FREE_IMAGE_FORMAT.FIF_BMP: return System.Drawing.Imaging.ImageFormat.Bmp;
				case FREE_IMAGE_FORMAT.FIF_JPEG: return System.Drawing.Imaging.ImageFormat.Jpeg;
				case FREE_IMAGE_FORMAT.FIF_PNG: return System.Drawing.Imaging.ImageFormat.Png;
				case FREE_IMAGE_FORMAT.FIF_TIFF: return System.Drawing.Imaging.ImageFormat.Tiff;
				case FREE_IMAGE_FORMAT.FIF_GIF: return System.Drawing.Imaging.ImageFormat.Gif;

				default: throw new System.NotImplementedException();
			}
		}

		/// <summary>
		/// Backed by byte so it fills exactly the one-byte imageType slot in TgaHeader. Unlisted
		/// raw values still deserialize; they simply match no case in the sniffer.
		/// </summary>
		protected enum TgaType : byte
		{
			Null = 0,
			Map = 1,
			Rgb = 2,
			Mono = 3,
			RleMap = 9,
			RleRgb = 10,
			RleMono = 11,
			CompMap = 32,
			CompMap4 = 33
		}

		/// <summary>
		/// Stores both arguments as given, without checks.
		/// </summary>
		public ImagesManager(Stream stream, string Name)
		{
			input = stream;
			ImageName = Name;
		}
	}
}
