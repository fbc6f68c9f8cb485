namespace WelteNo
{
    /// <summary>
    /// Gets a value indicating whether the user must change their password when they next log in.
    /// </summary>
    public enum ChangePasswordNextSignIn : int
    {
        /// <summary>
        /// The user will be required to change their password when the next log in.
        /// </summary>
        Force = 1,
        /// <summary>
        /// The user will not be required to change their password when the next log in.
        /// </summary>
        DoNotForce = 0,
    }
}
