/*
 * Result type that carries the query results as a string dictionary.
 */
using FenmeBex.Activities.Common;
using System.Collections.Generic;

namespace WelteNo
{
    public class FindListItemCamlOutput : WFActionOutput
    {
        public Dictionary<string, string> Output { get; set; }
    }
}
