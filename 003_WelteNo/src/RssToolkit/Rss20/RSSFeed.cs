/*
 * Parses RSS 2.0 XML into a feed of read-only channels. FromXMLString wraps the text in a reader
 * and hands it to FromXMLReader, which scans every node and passes each channel element to
 * RSSChannel.FromXMLReader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace RssToolkit.Rss
{
  /// <summary>
  /// Represents a RSS 2.0 feed.
  /// </summary>
  public class RSSFeed
  {
    #region Properties

    public ReadOnlyCollection<RSSChannel> Channels { get; private set; }

    #endregion

    #region Private constructor

    /// <summary>
    /// Private, so feeds come only from the parsing factories.
    /// </summary>
    private RSSFeed()
    {

    }

    #endregion

    #region Public methods

    /// <summary>
    /// Parse a plain XML string and initialize an <see cref="RSSFeed"/> object.
    /// </summary>
    /// <param name="xml">XML string to parse.</param>
    /// <returns>Resulting <see cref="RSSFeed"/> object.</returns>
    public static RSSFeed FromXMLString(string xml)
    {
      if (string.IsNullOrEmpty(xml))
        throw new ArgumentException("xml is null or empty");

      using (var s = new System.IO.StringReader(xml))
      using (var xr = System.Xml.XmlReader.Create(s))
        return FromXMLReader(xr);
    }


    public static RSSFeed FromXMLReader(XmlReader xr)
    {
      if (xr == null)
        throw new ArgumentNullException("xr");

      var lstChannels = new List<RSSChannel>();

      while (xr.Read())
      {
        // Lowercasing lets Channel or CHANNEL match as well.
        string name = xr.Name.ToLowerInvariant();
        if (xr.NodeType == XmlNodeType.Element && name == RSSCommons.channel)
        {
          RSSChannel channel = RSSChannel.FromXMLReader(xr);
          if (channel != null)
            lstChannels.Add(channel);
        }
      }
      
      // A document with no usable channel yields null instead of an empty feed, so callers must
      // check for null.
      if (lstChannels.Count == 0)
        return null;

      return new RSSFeed()
      {
        Channels = new ReadOnlyCollection<RSSChannel>(lstChannels),
      };
    }

    #endregion
  }
}
