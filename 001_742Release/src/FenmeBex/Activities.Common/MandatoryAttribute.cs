/*
 * Flags a single property; overrides of it do not inherit it.
 */
using System;

namespace FenmeBex.Activities.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class MandatoryAttribute : Attribute
    {
    }
}
