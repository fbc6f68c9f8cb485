namespace WelteNo.Common.ActiveDirectory
{
    internal static class ADOptionsExtension
    {
        /// <summary>
        /// The current forest: its domains are known to this machine's forest, so an account is looked for in them only.
        /// </summary>
        public static bool ShouldSearchInEntireForest(this ADOptions options)
        {
            return options != null && options.Forest == ForestOptionKind.Current;
        }

        /// <summary>
        /// The current and the trusted forests: accounts of trusted forests are looked for in their Global Catalogs only.
        /// </summary>
        public static bool ShouldSearchInGC(this ADOptions options)
        {
            return options != null && options.Forest == ForestOptionKind.CurrentAndTrused;
        }
    }
}
