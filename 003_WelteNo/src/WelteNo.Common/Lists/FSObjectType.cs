/*
 * String forms of FSObjType values, compared against item field text.
 */
namespace WelteNo.Common.Lists
{
    public static class FSObjectType
    {
        public static readonly string File = "0";
        public static readonly string Folder = "1";
    }
}
