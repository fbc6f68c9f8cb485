/*
 * Declares the permission changes that can be made on a SharePoint securable object. Each method
 * takes a function that yields the object rather than the object itself, plus a principal and a
 * role name where the change needs them.
 */
using System;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Permissions
{
    /// <summary>
    /// Changes the permissions of a web, list or list item.
    /// </summary>
    internal interface IItemPermisionService
    {
        bool ChangeInheritance(Func<SecurableObject> getItem, PermissionInheritanceAction action);

        void DeleteAllPermissions(Func<SecurableObject> getItem);

        bool DeleteAllUserPermissions(Func<SecurableObject> getItem, Principal principal);

        bool DeletePermissions(Func<SecurableObject> getItem, string principalName, string roleName);

        void GrantPermissions(Func<SecurableObject> getItem, string principalName, string roleName);
    }
}
