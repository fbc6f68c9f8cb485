namespace WelteNo.Common.Administration
{
    /// <summary>
    /// A user's profile as the e-mail macros read it.
    /// </summary>
    public interface IUserProfileModel
    {
        string Title { get; }
        string Department { get; }
        string AccountName { get; }
        string JobTitle { get; }
        string Manager { get; }
        string MobilePhone { get; }
        string WorkPhone { get; }
        string WorkEmail { get; }
        string FirstName { get; }
        string LastName { get; }
        string Office { get; }
    }
}
