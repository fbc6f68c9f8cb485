/*
 * Holds lowercase RSS element names and a date parser that reads feed dates with the en-US
 * culture.
 */
using System;
using System.Globalization;

namespace RssToolkit.Rss
{
  /// <summary>
  /// Common constants and methods for RSS feed.
  /// </summary>
  public class RSSCommons
  {
    #region Constants

    /// <summary>
    /// Names are lowercase because readers such as RSSFeed lowercase each element name before
    /// comparing.
    /// </summary>
    public const string channel = "channel";
    public const string item = "item";

    public const string link = "link";
    public const string title = "title";
    public const string description = "description";
    public const string lastBuildDate = "lastbuilddate";
    public const string language = "language";
    public const string pubDate = "pubdate";

    #endregion

    #region Public methods

    public static DateTime? ParseDate(string input)
    {
      if (string.IsNullOrEmpty(input))
        throw new ArgumentException("input");

      DateTime dt;
      // A null or empty input throws, while an unparseable one returns null; AssumeUniversal
      // treats a string without a zone as UTC, and the result comes back converted to local time.
      if (DateTime.TryParse(
        input,
        s_culture,
        DateTimeStyles.AllowInnerWhite |
            DateTimeStyles.AllowLeadingWhite |
            DateTimeStyles.AllowTrailingWhite |
            DateTimeStyles.AssumeUniversal,
        out dt))
      {
        return dt;
      }
      return null;
    }

    #endregion

    #region Fields

    private static readonly CultureInfo s_culture = CultureInfo.GetCultureInfo("en-US");

    #endregion
  }
}
