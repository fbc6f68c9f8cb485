/*
 * Marks a property with an optional friendly name and description, once per property, not passed
 * to overrides.
 */
using System;

namespace FenmeBex.Activities.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class WFExpressivePropertyAttribute : Attribute
    {
        /// <summary>
        /// Leaves FriendlyName null.
        /// </summary>
        public WFExpressivePropertyAttribute()
        {
        }

        public WFExpressivePropertyAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; set; }
        public string Description { get; set; }
    }
}
