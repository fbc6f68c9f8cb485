/*
 * Reads and changes role assignments on SharePoint securable objects. Every operation receives a
 * delegate and calls it inside each SP.NewQuery().ExecuteQuery batch, so every round trip builds
 * its own reference to the object. Load calls go through the ClientContext taken from the
 * SharePoint object. The usual order is: load HasUniqueRoleAssignments, break inheritance if the
 * object still inherits, then add or remove assignments in a later batch. Principal lookup goes
 * through SP.EnsurePrincipal, and role definitions are read from SP.web.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Lists;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteNo.Common.Permissions
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Provides methods for working with permissions in SharePoint REST API.
    /// </summary>
    internal class SharePointItemPermissionService
        : IItemPermisionService
    {
        /// <summary>
        /// SP supplies new queries, the web and principal lookups. context is the ClientContext
        /// used for every Load.
        /// </summary>
        private readonly SharePoint SP;
        private readonly ClientContext context;

        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="sp">A SharePoint object to work with.</param>
        public SharePointItemPermissionService(SharePoint sp)
        {
            SP = sp ?? throw new ArgumentNullException(nameof(sp));
            // A SharePoint object without a client context is rejected here, so later Load calls
            // can rely on it.
            context = sp.cnt ?? throw new ArgumentException("The SharePoint object must contain valid ClientContext");
        }

        /// <summary>
        /// Enables or disables inheritance of permissions
        /// </summary>
        /// <param name="getItem">A delegate which provides the list item.</param>
        /// <param name="action">Desired permission inheritance action.</param>
        /// <returns><c>true</c> if inheritance was changed; otherwise, <c>false</c>.</returns>
        public bool ChangeInheritance(
            Func<SecurableObject> getItem,
            PermissionInheritanceAction action)
        {
            if (getItem == null)
            {
                throw new ArgumentNullException(nameof(getItem));
            }

            // This becomes true only when a change is sent to the server. Asking for the state the
            // item already has returns false.
            bool res = false;
            SecurableObject listItem = null;

            SP.NewQuery().ExecuteQuery(
                () =>
                {
                    listItem = getItem();
                    // Only HasUniqueRoleAssignments is loaded, since that is all the switch below
                    // reads.
                    context.Load(listItem, item => item.HasUniqueRoleAssignments);
                });

            var currentInheritance = listItem.HasUniqueRoleAssignments;
            switch (action)
            {
                // Resetting only happens when the item has unique assignments. An item that
                // already inherits is left untouched.
                case PermissionInheritanceAction.ResetToParent:
                    if (currentInheritance)
                    {
                        res = true;

                        SP.NewQuery().ExecuteQuery(
                            () => getItem().ResetRoleInheritance());
                    }

                    break;
                // Breaking with copyRoleAssignments true keeps the inherited assignments as the
                // item's own. clearSubscopes false leaves unique permissions on child objects as
                // they are.
                case PermissionInheritanceAction.Stop:
                    if (!currentInheritance)
                    {
                        res = true;

                        SP.NewQuery().ExecuteQuery(
                            () => getItem().BreakRoleInheritance(copyRoleAssignments: true, clearSubscopes: false));
                    }

                    break;
                default:
                    // This is reached only after the first query has already run.
                    throw new ArgumentException($"The '{nameof(action)}' contains invalid enum value: {action}");
            }

            return res;
        }

        /// <summary>
        /// Deletes all item permissions and enables inheritance from its parent
        /// </summary>
        /// <param name="getItem">A delegate which provides the list item.</param>
        public void DeleteAllPermissions(Func<SecurableObject> getItem)
        {
            if (getItem == null)
            {
                throw new ArgumentNullException(nameof(getItem));
            }

            SecurableObject item = null;
            SP.NewQuery().ExecuteQuery(() =>
                                        {
                                            item = getItem();
                                            context.Load(item, i => i.HasUniqueRoleAssignments);
                                        });

            // This list stays empty when the item inherits, so the final batch then deletes
            // nothing.
            var itemsToDelete = new List<RoleAssignment>();

            if (item.HasUniqueRoleAssignments)
            {
                SP.NewQuery().ExecuteQuery(() =>
                                            {
                                                item = getItem();
                                                context.Load(item.RoleAssignments);
                                            });

                // Each assignment costs one extra round trip to load its bindings. For example,
                // three assignments mean 1 + 3 queries before the delete batch. The loop variable
                // is read inside the lambda, which runs before the next pass.
                for (var i = 0; i < item.RoleAssignments.Count; i++)
                {
                    var hasFullControl = false;

                    SP.NewQuery().ExecuteQuery(() =>
                                                {
                                                    context.Load(item.RoleAssignments[i].RoleDefinitionBindings);
                                                });

                    foreach (var role in item.RoleAssignments[i].RoleDefinitionBindings)
                    {
                        // Assignments holding any Administrator-type binding are kept, so those
                        // principals keep full control of the item.
                        if (role.RoleTypeKind == RoleType.Administrator)
                        {
                            hasFullControl = true;
                            break; // stop checking other roles
                        }
                    }

                    if (!hasFullControl)
                    {
                        itemsToDelete.Add(item.RoleAssignments[i]);
                    }
                }
            }
            else
            {
                // Here the item inherits, and inheritance is broken without copying the parent's
                // assignments. No assignment is then queued for deletion.
                SP.NewQuery().ExecuteQuery(
                    () => getItem().BreakRoleInheritance(copyRoleAssignments: false, clearSubscopes: false));
            }

            // All collected deletions are sent together in one batch, after every assignment has
            // been inspected.
            SP.NewQuery().ExecuteQuery(() => itemsToDelete.ForEach(itd => itd.DeleteObject()));
        }

        /// <summary>
        /// Deletes all item permissions for the provided user/group and enables inheritance from its parent
        /// </summary>
        /// <param name="getItem">A delegate which provides the list item.</param>
        /// <param name="principal">A principal to remove permissions for</param>
        /// <returns>The number of permissions revoked for principal</returns>
        public bool DeleteAllUserPermissions(Func<SecurableObject> getItem, Principal principal)
        {
            if (getItem == null)
            {
                throw new ArgumentNullException(nameof(getItem));
            }

            if (principal == null)
            {
                // A null principal is reported as not found rather than as an argument error.
                throw new HweException("User or group not found.");
            }

            SecurableObject item = null;
            RoleAssignment roleAssignment = null;

            try
            {
                SP.NewQuery().ExecuteQuery(() =>
                                            {
                                                item = getItem();
                                                context.Load(item, items => items.HasUniqueRoleAssignments);
                                                // GetByPrincipal is queued in the same batch as the
                                                // inheritance flag. If the server answers with
                                                // ArgumentException, this is taken as no assignment
                                                // for the principal and the method returns false.
                                                roleAssignment = item.RoleAssignments.GetByPrincipal(principal);
                                            });
            }
            catch (ServerException e) when (e.ServerErrorTypeName == "System.ArgumentException")
            {
                return false;
            }

            bool res = false;

            if (roleAssignment != null)
            {
                if (!item.HasUniqueRoleAssignments)
                {
                    // Copying the inherited assignments before breaking means only this
                    // principal's assignment is removed. Other principals keep their access.
                    SP.NewQuery().ExecuteQuery(
                        () => getItem().BreakRoleInheritance(copyRoleAssignments: true, clearSubscopes: false));
                }

                // The assignment reference obtained in the first batch is reused for the delete in
                // a new batch.
                SP.NewQuery().ExecuteQuery(() => roleAssignment.DeleteObject());

                res = true;
            }

            return res;
        }

        /// <summary>
        /// Deletes permissions for the provided user/group with the provided role
        /// </summary>
        /// <param name="getItem">A delegate which provides the list item.</param>
        /// <param name="principalName">A user/group name.</param>
        /// <param name="roleName">A role to remove.</param>
        /// <returns></returns>
        public bool DeletePermissions(
            Func<SecurableObject> getItem,
            string principalName,
            string roleName)
        {
            if (getItem == null)
            {
                throw new ArgumentNullException(nameof(getItem));
            }

            if (string.IsNullOrWhiteSpace(principalName))
            {
                throw new ArgumentException("The principalName cannot be empty or whitespace.", nameof(principalName));
            }

            if (string.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentException("The roleName cannot be empty or whitespace.", nameof(roleName));
            }

            var principal = SP.EnsurePrincipal(principalName);
            if (principal == null)
            {
                throw new HweException($"User or group with name '{principalName}' not found.");
            }

            SecurableObject item = null;

            SP.NewQuery().ExecuteQuery(() =>
                                        {
                                            item = getItem();
                                            context.Load(item, items => items.HasUniqueRoleAssignments);

                                            // The role definition is loaded only to check it
                                            // exists. It is not kept. The message is handed to
                                            // ExecuteQuery together with this batch.
                                            var roleDef = SP.web.RoleDefinitions.GetByName(roleName);
                                            context.Load(roleDef);
                                        },
                                        $"Could not find role definition '{roleName}'.");

            // Inheritance is broken, copying the current assignments, even when the principal
            // later turns out to lack the role and the method returns false.
            if (!item.HasUniqueRoleAssignments)
            {
                SP.NewQuery().ExecuteQuery(
                    () => getItem().BreakRoleInheritance(copyRoleAssignments: true, clearSubscopes: false));
            }

            RoleAssignment principalAssigment = null;

            // Any failure while loading the principal's assignment counts as the principal having
            // no roles here, which leads to a false result.
            try
            {
                RoleAssignment loadedAssignment = null;
                SP.NewQuery().ExecuteQuery(() =>
                                            {
                                                var theItem = getItem();
                                                loadedAssignment = theItem.RoleAssignments.GetByPrincipal(principal);
                                                context.Load(loadedAssignment, ra => ra.RoleDefinitionBindings);
                                            });
                principalAssigment = loadedAssignment;
            }
            catch
            {
                // no any roles for the principal assigned
            }

            bool res = false;

            if (principalAssigment != null)
            {
                // SingleOrDefault throws if two bindings share the name. It returns null when the
                // principal holds other roles but not this one.
                var roleDefinition = principalAssigment.RoleDefinitionBindings.SingleOrDefault(rd => rd.Name == roleName);
                if (roleDefinition != null)
                {
                    SP.NewQuery().ExecuteQuery(() =>
                                                {
                                                    // The binding is removed from the assignment and
                                                    // Update is sent in the same batch, so only that
                                                    // role is dropped and the assignment itself remains.
                                                    principalAssigment.RoleDefinitionBindings.Remove(roleDefinition);
                                                    principalAssigment.Update();
                                                });

                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Grants permissions for the provided user/group with the provided role
        /// </summary>
        /// <param name="getItem">A delegate which provides the list item.</param>
        /// <param name="principalName">A user/group name.</param>
        /// <param name="roleName">A role to assign</param>
        public void GrantPermissions(
            Func<SecurableObject> getItem,
            string principalName,
            string roleName)
        {
            if (getItem == null)
            {
                throw new ArgumentNullException(nameof(getItem));
            }

            if (string.IsNullOrWhiteSpace(principalName))
            {
                throw new ArgumentException("The principalName cannot be empty or whitespace.", nameof(principalName));
            }

            if (string.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentException("The roleName cannot be empty or whitespace.", nameof(roleName));
            }

            var principal = SP.EnsurePrincipal(principalName);
            if (principal == null)
            {
                throw new HweException($"User or group with name '{principalName}' not found.");
            }

            RoleDefinition roleDef = null;
            SecurableObject item = null;

            SP.NewQuery().ExecuteQuery(
                () =>
                {
                    item = getItem();
                    context.Load(item, items => items.HasUniqueRoleAssignments);

                    // Unlike DeletePermissions, the loaded definition is kept here, because the
                    // new binding below needs it.
                    roleDef = SP.web.RoleDefinitions.GetByName(roleName);
                    context.Load(roleDef);
                },
                "Error getting role definition '" + roleName + "'.");

            if (!item.HasUniqueRoleAssignments)
            {
                // Breaking inheritance copies the existing assignments first, so granting adds to
                // the current access instead of replacing it.
                SP.NewQuery().ExecuteQuery(
                    () => getItem().BreakRoleInheritance(copyRoleAssignments: true, clearSubscopes: false));
            }

            SP.NewQuery().ExecuteQuery(
                () =>
                {
                    // The binding collection is built on the client around the loaded definition.
                    // Add then queues a new assignment for the principal with that single role.
                    var roleCollection = new RoleDefinitionBindingCollection(context) { roleDef };
                    getItem().RoleAssignments.Add(principal, roleCollection);
                });
        }
    }
}
