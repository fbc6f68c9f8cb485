// Stand-in for ActiveDs.ADS_NAME_TYPE_ENUM (Active DS Type Library, Windows COM): the name formats translated between.
namespace ActiveDs
{
    public enum ADS_NAME_TYPE_ENUM
    {
        ADS_NAME_TYPE_1779 = 1,
        ADS_NAME_TYPE_CANONICAL = 2,
    }
}
