using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PecuniaCommunication.Data
{
    /// <summary>
    /// A set made from file masks separated by ';' (e.g. *.docx;*.pdf), matched against file names.
    /// </summary>
    public partial class PatternSet
    {
        public PatternSet()
        {
        }

        public PatternSet(string masks)
        {
            foreach (var mask in (masks ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Trim()).Where(m => m.Length > 0))
            {
                Add(mask, false);
            }
        }

        /// <summary>
        /// Whether letters must match in case; the masks ignore it otherwise.
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// For a search through folders: whether it follows symbolic links. Matching a name does not use it.
        /// </summary>
        public bool MayTraverseSymbolicLinks { get; set; }

        /// <summary>
        /// For a search through folders: whether it goes into subfolders. Matching a name does not use it.
        /// </summary>
        public bool RecursiveSearch { get; set; }

        /// <summary>
        /// Whether a name matches one of the masks; every name matches an empty set.
        /// </summary>
        public bool IsMatch(string name)
        {
            if (!CaseSensitive)
            {
                return Satisfied(name);
            }
            return Count == 0 || this.Any(p => new Regex(p.Regex.ToString(), p.Regex.Options & ~RegexOptions.IgnoreCase).IsMatch(name));
        }
    }
}
