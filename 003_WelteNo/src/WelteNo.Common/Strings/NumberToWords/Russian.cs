/*
 * Spells whole numbers out with the grammar of the "ru" culture.
 */
namespace WelteNo.Common.Strings.NumberToWords
{
    public class Russian : NumberToWordsConverter
    {
        public Russian() : base("ru")
        {
        }
    }
}
