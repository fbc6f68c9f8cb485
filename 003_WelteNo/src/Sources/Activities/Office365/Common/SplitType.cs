/*
 * How a document is split: by number of pages or by bookmark level.
 */
namespace WelteNo
{
    public enum SplitType : int
    {
        NumberOfPages = 0,
        BookmarkLevel = 1,
    }
}
