using System.Globalization;
using Humanizer;

namespace WelteNo.Common.Strings.NumberToWords
{
    /// <summary>
    /// Spells a whole number out with the grammar of a culture.
    /// </summary>
    public abstract class NumberToWordsConverter : INumberToWords
    {
        private readonly CultureInfo culture;

        protected NumberToWordsConverter(string cultureName)
        {
            culture = new CultureInfo(cultureName);
        }

        public string ToWords(string number)
        {
            return long.Parse(number, CultureInfo.InvariantCulture).ToWords(culture);
        }
    }
}
