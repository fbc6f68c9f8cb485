using System.Linq;

namespace WelteNo.Common
{
    /// <summary>
    /// SharePoint's rules for file and folder names.
    /// </summary>
    public static class SharePointFilenameHelper
    {
        private const string InvalidChars = "\"*:<>?\\|";
        private const string InvalidCharsBefore2016 = InvalidChars + "~#%&{}";

        /// <summary>
        /// Replaces the characters SharePoint does not allow in names with '_' ('/' separates folders and stays);
        /// SharePoint 2016 (version 16) and later allow ~ # % &amp; { }.
        /// </summary>
        public static string ReplaceInvalidFolderNameChars(string filenameOrPath, int serverMajorVersion)
        {
            var invalid = serverMajorVersion >= 16 ? InvalidChars : InvalidCharsBefore2016;
            return new string(filenameOrPath.Select(c => invalid.IndexOf(c) >= 0 ? '_' : c).ToArray());
        }
    }
}
