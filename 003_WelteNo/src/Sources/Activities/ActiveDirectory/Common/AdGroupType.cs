namespace WelteNo.Common.ActiveDirectory
{
    /// <summary>
    /// Specifies AD group type to create or assign.
    /// </summary>
    public enum AdGroupType
    {
        /// <summary>
        /// Explicitly sets "Keep existing" is no group type is specified.
        /// </summary>
        KeepExisting = 0,

        /// <summary>
        /// Security group type. Available only in a mixed domain or native domain environment.
        /// </summary>
        UniversalSecurity = 1,

        /// <summary>
        /// Security group type. Available only in a mixed domain or native domain environment.
        /// </summary>
        GlobalSecurity = 2,

        /// <summary>
        /// Security group type.
        /// </summary>
        DomainLocalSecurity = 3,

        /// <summary>
        /// Distribution group type.
        /// </summary>
        UniversalDistribution = 4,

        /// <summary>
        /// Distribution group type. Available only in a mixed domain or native domain environment.
        /// </summary>
        GlobalDistribution = 5,

        /// <summary>
        /// Distribution group type.
        /// </summary>
        DomainLocalDistribution = 6,
    }
}
