/*
 * Finds tokens made of word characters between percent signs, then either reports each token to a
 * callback or swaps it for the callback's value.
 */
using WelteNo.Common.Email;
using System;
using System.Text.RegularExpressions;

namespace FenmeBex.Activities.Shared.Email
{
    internal class RegexMacroFinder : IMacroFinder
    {
		protected readonly Regex regex = new Regex("%\\w+%", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public void Find(string text, Func<string, bool> isMacro)
        {
			if (text == null) throw new ArgumentNullException(nameof(text));
			if (isMacro == null) throw new ArgumentNullException(nameof(isMacro));

			MatchCollection matches = regex.Matches(text);
			foreach (Match match in matches)
			{
				// The callback's result is ignored; every match, duplicates included, is passed in
				// with its percent signs.
				isMacro(match.Value);
			}
		}

        public string FindAndReplace(string text, Func<string, string> getReplacement)
        {
			if (text == null) throw new ArgumentNullException(nameof(text));
			if (getReplacement == null) throw new ArgumentNullException(nameof(getReplacement));

			return regex
				.Replace(text, (m) =>
				{
					// "%User%" becomes "User".
					var iden = m.Value.Trim(new[] { '%' });
					var rpl = getReplacement(iden);
					// A replacement equal to the bare name keeps the original token, percent signs
					// included.
					if (iden == rpl) return m.Value;

					return rpl;
				});
		}
    }
}
