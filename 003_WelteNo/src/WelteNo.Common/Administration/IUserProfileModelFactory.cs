using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Makes the profile model of a SharePoint user.
    /// </summary>
    public interface IUserProfileModelFactory
    {
        IUserProfileModel CreateCached(User user);
    }
}
