// Stand-in for ActiveDs.ADS_CHASE_REFERRALS_ENUM (Active DS Type Library, Windows COM): which referrals are followed.
namespace ActiveDs
{
    public enum ADS_CHASE_REFERRALS_ENUM
    {
        ADS_CHASE_REFERRALS_SUBORDINATE = 0x20,
        ADS_CHASE_REFERRALS_EXTERNAL = 0x40,
    }
}
