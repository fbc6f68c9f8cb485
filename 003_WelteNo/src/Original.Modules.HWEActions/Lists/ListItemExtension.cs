/*
 * Saves a list item with SystemUpdate when its context reports server library version 16.0.5626 or
 * later, and with Update otherwise.
 */
using System;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    public static class ListItemExtension
    {
        public static void SystemUpdateIfAvailable(this ListItem listItem)
        {
            if (listItem == null) throw new ArgumentNullException(nameof(listItem));

            // The revision is dropped, so 16.0.5626.1200 compares equal to the threshold.
            var serverVersion = new Version(
                listItem.Context.ServerLibraryVersion.Major,
                listItem.Context.ServerLibraryVersion.Minor,
                listItem.Context.ServerLibraryVersion.Build);

            if (serverVersion >= new Version(16, 0, 5626))
            {
                listItem.SystemUpdate();
            }
            else
            {
                listItem.Update();
            }
        }
    }
}
