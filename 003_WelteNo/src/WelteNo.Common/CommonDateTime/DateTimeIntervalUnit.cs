namespace WelteNo.Common.CommonDateTime
{
    /// <summary>
    /// Unit in which the date actions measure an interval.
    /// </summary>
    public enum DateTimeIntervalUnit
    {
        Minutes = 0,
        Hours = 1,
        Days = 2,
        Weeks = 3,
        Months = 4,
        Years = 5,
    }
}
