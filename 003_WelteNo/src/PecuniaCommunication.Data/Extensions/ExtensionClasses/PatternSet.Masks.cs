using System;
using System.Linq;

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
        /// Whether letters must match in case; no caller asks for it, so matching a name ignores case.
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
            return Satisfied(name);
        }
    }
}
