/*
 * Labels a property as an action input with a caption and description, both fixed when the
 * attribute is applied.
 */
using System;

namespace FenmeBex.Activities.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class WFInputParameterAttribute : Attribute
    {
        public WFInputParameterAttribute(string caption, string description)
        {
            Caption = caption;
            Description = description;
        }

        public string Caption { get; private set; }
        public string Description { get; private set; }
    }
}
