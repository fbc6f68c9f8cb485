using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PecuniaCommunication.Data
{
  /// <summary>
  /// Represents a pattern indexable by its mask.
  /// </summary>
  public class Pattern : Tuple<string, Regex, bool>, IIndexable<string>, IXmlSerializable
  {
    /// <summary>
    /// Makes a regex from a mask and regex options
    /// </summary>
    public delegate Regex MakeRegexDelegate(string mask, RegexOptions rx_opt);

    /// <summary>
    /// Well-known RegexOptions
    /// </summary>
    public const RegexOptions RxOptions = RegexOptions.Compiled | RegexOptions.IgnoreCase |
      RegexOptions.Singleline | RegexOptions.CultureInvariant;

    /// <summary>
    /// Make a new regex from the pattern
    /// </summary>
    public static Regex NewRegex(string mask, RegexOptions rx_opt)
    {
      return new Regex(mask, rx_opt);
    }

    /// <summary>
    /// Converts '*' wildcard expression into regex expression
    /// </summary>
    public static Regex MaskToRegex(string mask, RegexOptions rx_opt)
    {
      string s = Regex.Replace(mask, @"(?<!\\)([\.\^])", @"\$1", RegexOptions.Singleline);

      //Для NOT-оператора([!...])
      s = Regex.Replace(s, @"\[\!([^\]]+?)\]", @"[^$1]", RegexOptions.Singleline);

      s = Regex.Replace(s,  @"(?<!\\)\?", ".{1}", RegexOptions.Singleline);
      s = Regex.Replace(s, @"(?<!\\)\*", ".*?", RegexOptions.Singleline);
      s = Regex.Replace(s, @"(?<!\\)([\!\$\+\-\(\)\,\|\&\'\=])", @"\$1", RegexOptions.Singleline);
      s = Regex.Replace(s, @"(?<!\\)\#", "[0-9]{1}", RegexOptions.Singleline);

      return new Regex(string.Format("^{0}$", s), rx_opt);
    }

    /// <summary>
    /// Creates a regex from a mask; the mask is used as regex syntax if as_regex is set
    /// </summary>
    public static Regex CreateRegex(string mask, bool as_regex)
    {
      if (as_regex)
      {
        return NewRegex(mask, Pattern.RxOptions);
      }
      else
      {
        return MaskToRegex(mask, Pattern.RxOptions);
      }
    }

    /// <summary>
    /// Default ctor is needed for serialization
    /// </summary>
    public Pattern()
    {
    }

    /// <summary>
    /// Note: Pattern is serialized as (mask + as_regex)
    /// </summary>
    public Pattern(string mask, bool as_regex) : base(mask, CreateRegex(mask, as_regex), as_regex)
    {
    }

    /// <summary>
    /// Gets the mask. Property is unserializable due to XmlSerializer restrictions.
    /// </summary>
    [XmlIgnore]
    public string Mask { get { return this.V0; } }

    /// <summary>
    /// Gets the inner Regex. Property is unserializable due to XmlSerializer restrictions.
    /// </summary>
    [XmlIgnore]
    public Regex Regex { get { if(string.IsNullOrEmpty(this.V1.ToString())) this.V1 = CreateRegex(this.V0, this.AsRegex); return this.V1; } }

    /// <summary>
    /// Gets the inner regex option. Property is unserializable due to XmlSerializer restrictions.
    /// </summary>
    [XmlIgnore]
    public bool AsRegex { get { return this.V2; } }

    #region Implementation of IIndexable<string>

    /// <summary>
    /// Gets an index for the given object.
    /// </summary>
    /// <returns>An object index (of type string)</returns>
    public string GetIdx()
    {
      return this.Mask;
    }

    #endregion

    #region Implementation of IXmlSerializable

    /// <summary>
    /// Returns null instead of a schema.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }
    
    /// <summary>
    /// Read transformer 
    /// </summary>
    /// <param name="reader">object to read from</param>
    public void ReadXml(XmlReader reader)
    {
      reader.Read();
      string v0 = reader.ReadElementString("V0");
      reader.ReadElementString("V1");

      bool v2 = false;
      if(reader.NodeType == XmlNodeType.Element)
        v2 = reader.ReadElementContentAsBoolean();

      reader.ReadEndElement();

      this.V0 = v0;
      this.V2 = v2;
      this.V1 = CreateRegex(this.V0, v2);
    }

    /// <summary>
    /// Write transformer
    /// </summary>
    /// <param name="writer">object to write to</param>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("V0", this.V0);
      writer.WriteElementString("V1", string.Empty);

      if(this.V2)
        writer.WriteElementString("V2", XmlConvert.ToString(true));
    }

    #endregion
  }
}
