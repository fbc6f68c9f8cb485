/*
 * Plain holder pairing a string Content with a System.Type value; no validation or behavior.
 */
using System;

namespace FenmeBex.Activities.Common
{
    public class ActionExecutorOutput
    {
        public string Content { get; set; }
        public Type Type { get; set; }
    }
}
