namespace WelteNo.Common
{
    /// <summary>
    /// The parts of a string before and after an index.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The characters before the index.
        /// </summary>
        public static string Left(this string value, int index)
        {
            return value.Substring(0, index);
        }

        /// <summary>
        /// The characters from the index on.
        /// </summary>
        public static string Right(this string value, int index)
        {
            return value.Substring(index);
        }
    }
}
