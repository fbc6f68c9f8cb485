namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Reads and writes the properties of users' profiles.
    /// </summary>
    public interface IUserProfileService
    {
        string GetProperty(string loginName, string propertyName);

        void SetProperty(string loginName, string propertyName, string value);
    }
}
