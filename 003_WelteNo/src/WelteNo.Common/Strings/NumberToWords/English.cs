/*
 * Spells whole numbers out with the grammar of the "en" culture.
 */
namespace WelteNo.Common.Strings.NumberToWords
{
    public class English : NumberToWordsConverter
    {
        public English() : base("en")
        {
        }
    }
}
