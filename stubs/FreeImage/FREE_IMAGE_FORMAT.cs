// Stand-in for FreeImage.NET (FreeImageAPI): the image format names ImagesManager uses (by name only: no code relies on
// their numbers); no native FreeImage is loaded.
namespace FreeImageAPI
{
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP,
        FIF_ICO,
        FIF_JPEG,
        FIF_JNG,
        FIF_KOALA,
        FIF_IFF,
        FIF_MNG,
        FIF_PBM,
        /// <summary>
        /// From here the numbers differ from FreeImage's, which puts two more members ahead of
        /// FIF_PCX.
        /// </summary>
        FIF_PCX,
        FIF_PGM,
        FIF_PNG,
        FIF_PPM,
        FIF_RAS,
        FIF_TARGA,
        FIF_TIFF,
        FIF_PSD,
        FIF_XBM,
        FIF_DDS,
        FIF_GIF,
        FIF_HDR,
        FIF_SGI,
        FIF_EXR,
        FIF_J2K,
        FIF_JP2,
        FIF_PFM,
        FIF_PICT
    }
}
