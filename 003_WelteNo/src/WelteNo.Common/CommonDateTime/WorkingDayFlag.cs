using System;

namespace WelteNo.Common.CommonDateTime
{
    /// <summary>
    /// Bits of a SharePoint web's RegionalSettings.WorkDays (Monday to Friday is 62).
    /// </summary>
    [Flags]
    public enum WorkingDayFlag : short
    {
        Saturday = 1,
        Friday = 2,
        Thursday = 4,
        Wednesday = 8,
        Tuesday = 16,
        Monday = 32,
        Sunday = 64,
    }
}
