// Stand-in for ActiveDs.ADS_NAME_INITTYPE_ENUM (Active DS Type Library, Windows COM): where a name translator binds.
namespace ActiveDs
{
    public enum ADS_NAME_INITTYPE_ENUM
    {
        ADS_NAME_INITTYPE_GC = 3,
    }
}
