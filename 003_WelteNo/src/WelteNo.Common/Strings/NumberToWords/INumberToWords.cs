namespace WelteNo.Common.Strings.NumberToWords
{
    /// <summary>
    /// Spells a whole number out in one language.
    /// </summary>
    public interface INumberToWords
    {
        string ToWords(string number);
    }
}
