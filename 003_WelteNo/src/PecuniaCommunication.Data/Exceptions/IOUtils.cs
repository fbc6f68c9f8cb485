using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PecuniaCommunication.Data
{
  internal static class IOUtils
  {
    /// <summary>
    /// Any exception here is swallowed, and invalidFilenameChars then stays null.
    /// </summary>
    static IOUtils()
    {
      try
      {
        invalidFilenameChars = BuildInvalidFilenameCharsArray();
      }
      catch
      {
        // ignored
      }
    }

    /// <summary>
    /// Builds an invalid filename char array from the invalid path chars plus a few additional chars.
    /// </summary>
    private static char[] BuildInvalidFilenameCharsArray()
    {
      var invalidFilenameChars = new List<char>();

      // Starts from the invalid path chars and adds the wildcard and separator chars. Chars
      // already in the list are skipped, so the array holds no duplicates.
      invalidFilenameChars.AddRange(Path.GetInvalidPathChars());

      char[] additionalChars = new char[]
      {
        ':', '*', '?', '\\', '/'
      };

      foreach (char c in additionalChars)
      {
        if (!invalidFilenameChars.Contains(c))
        {
          invalidFilenameChars.Add(c);
        }
      }

      char[] result = new char[invalidFilenameChars.Count];

      invalidFilenameChars.CopyTo(result);

      return result;
    }

    /// <summary>
    /// Determines whether a name is a valid filename.
    /// </summary>
    /// <param name="name">A file name</param>
    /// <returns>True if the name is a valid filename</returns>
    public static bool IsValidFileName(string name)
    {
      // name must not be null.
      foreach (char invalidChar in invalidFilenameChars)
      {
        if (name.IndexOf(invalidChar) >= 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Normalizes a filename
    /// </summary>
    /// <param name="name">A file name</param>
    /// <returns>The normalized file name</returns>
    public static string NormalizeFilename(string name)
    {
      // Valid names come back unchanged. Otherwise each invalid char becomes '_' and the length is
      // kept, e.g. "a:b/c" gives "a_b_c".
      if (IsValidFileName(name))
      {
        return name;
      }

      foreach (char invalidChar in invalidFilenameChars)
      {
        name = name.Replace(invalidChar, '_');
      }

      return name;
    }

    /// <summary>
    /// A place to cache the invalid chars array.
    /// </summary>
    private static readonly char[] invalidFilenameChars;
  }
}
