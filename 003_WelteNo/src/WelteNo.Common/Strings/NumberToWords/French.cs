/*
 * Spells whole numbers out with the grammar of the "fr" culture.
 */
namespace WelteNo.Common.Strings.NumberToWords
{
    public class French : NumberToWordsConverter
    {
        public French() : base("fr")
        {
        }
    }
}
