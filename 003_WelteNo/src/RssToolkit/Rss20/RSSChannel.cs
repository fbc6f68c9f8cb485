using System;
using System.Xml;

namespace RssToolkit.Rss
{
  /// <summary>
  /// Represents the channel of a RSS 2.0 feed: its title, link, description, language and dates.
  /// </summary>
  public class RSSChannel
  {
    #region Properties

    public string Title { get; private set; }

    public string Link { get; private set; }

    public string Description { get; private set; }

    public string Language { get; private set; }

    public DateTime? LastBuildDate { get; private set; }

    public DateTime? PubDate { get; private set; }

    #endregion

    #region Public methods

    /// <summary>
    /// Reads the channel element the reader stands on; its items are skipped.
    /// </summary>
    /// <param name="xr">Reader positioned on a channel element.</param>
    /// <returns>Resulting <see cref="RSSChannel"/> object.</returns>
    public static RSSChannel FromXMLReader(XmlReader xr)
    {
      if (xr == null)
        throw new ArgumentNullException("xr");

      var channel = new RSSChannel();
      if (xr.IsEmptyElement)
        return channel;

      int depth = xr.Depth;
      xr.Read();
      while (!xr.EOF && xr.Depth > depth)
      {
        if (xr.NodeType != XmlNodeType.Element)
        {
          xr.Read();
          continue;
        }

        switch (xr.Name.ToLowerInvariant())
        {
          case RSSCommons.title:
            channel.Title = xr.ReadElementContentAsString();
            break;
          case RSSCommons.link:
            channel.Link = xr.ReadElementContentAsString();
            break;
          case RSSCommons.description:
            channel.Description = xr.ReadElementContentAsString();
            break;
          case RSSCommons.language:
            channel.Language = xr.ReadElementContentAsString();
            break;
          case RSSCommons.lastBuildDate:
            channel.LastBuildDate = RSSCommons.ParseDate(xr.ReadElementContentAsString());
            break;
          case RSSCommons.pubDate:
            channel.PubDate = RSSCommons.ParseDate(xr.ReadElementContentAsString());
            break;
          default:
            xr.Skip();
            break;
        }
      }
      return channel;
    }

    #endregion
  }
}
