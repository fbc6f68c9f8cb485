/*
 * Gives an action class its ID; derived classes do not inherit it.
 */
using System;

namespace FenmeBex.Activities.Common
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class WFActionAttribute : Attribute
    {
        public string ID { get; set; }
    }
}
