/*
 * Spells whole numbers out with the grammar of the "de" culture.
 */
namespace WelteNo.Common.Strings.NumberToWords
{
    public class German : NumberToWordsConverter
    {
        public German() : base("de")
        {
        }
    }
}
