namespace WelteNo
{
    public abstract partial class DirectActionWF<T, V>
    {
        /// <summary>
        /// SharePoint 2013 and 2016 web applications sign users in with claims.
        /// </summary>
        protected bool UseClaims
        {
            get { return true; }
        }
    }
}
