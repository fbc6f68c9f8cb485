/*
 * Selects which URL shortener provider is used: Google or Bitly.
 */
namespace WelteNo
{
    public enum ShortenerEnum
    {
        Google, Bitly
    }
}
