namespace WelteNo.Common.Permissions
{
    /// <summary>
    /// What to do with the permissions an object inherits from its parent.
    /// </summary>
    public enum PermissionInheritanceAction
    {
        ResetToParent,
        Stop,
    }
}
