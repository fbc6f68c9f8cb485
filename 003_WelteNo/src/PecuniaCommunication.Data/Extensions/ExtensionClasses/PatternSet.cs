using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PecuniaCommunication.Data
{
  /// <summary>
  /// Represents a collection of Patterns indexed by its mask.
  /// </summary>
  public partial class PatternSet : Set<string, Pattern>, ICloneable
  {
    /// <summary>
    /// Convenience method to add new plain mask
    /// </summary>
    public void Add(string mask, bool as_regex)
    {
      this.Add(new Pattern(mask, as_regex));
    }

    /// <summary>
    /// Creates a deep copy of the instance
    /// </summary>
    public object Clone()
    {
      PatternSet result = new PatternSet();

      foreach(Pattern pattern in this)
      {
        // Each pattern is rebuilt from mask and flag, so the copy shares no Regex with this set.
        result.Add(pattern.Mask, pattern.AsRegex);
      }

      return result;
    }

    /// <summary>
    /// Method might be used to learn if the set is empty
    /// or there's at least one pattern in the set that matches a string
    /// </summary>
    public bool Satisfied(string path)
    {
     // An empty set accepts every path.
     if(0 >= this.Count)
     {
       return true;
     }
     
     foreach(Pattern pattern in this)
     {
       if(true == pattern.Regex.IsMatch(path))
       {
         return true;
       }
     }

     return false;
    }

    /// <summary>
    /// Gets the string presentation
    /// </summary>
    public override string ToString()
    {
      const string sep = "; ";
      const int n = 5;
      const string trailer = "...";
      /// Учтем в длине буферной строки диапазон меток "..."

      int length = n*("*.eeee".Length+sep.Length) - sep.Length, counter = 0;
      StringBuilder sb = new StringBuilder(n*"*.eeee".Length + trailer.Length);
      bool exceeded = false;

      foreach(Pattern pattern in this.Items)
      {
        // At most six masks are appended, since exceeded turns true only when a seventh is
        // reached.
        exceeded = (n < counter);
        if(true == exceeded)
        {
          break;
        }

        sb.Append(pattern.Mask);
        sb.Append(sep);

        counter++;
      }

      /// Remove last SEP
      if(sep.Length < sb.Length)
      {
        sb.Remove(sb.Length - sep.Length, sep.Length);
      }

      /// Too long string is cut up
      if(length < sb.Length)
      {
        sb.Remove(length, sb.Length - length);
        exceeded = true;
      }

      if(true == exceeded)
      {
        sb.Append(trailer);
      }

      return sb.ToString();
    }
  }
}
