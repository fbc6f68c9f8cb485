/*
 * Input and output shapes for removing an entry from a dictionary: a JSON container, an item
 * string with an Int32 type code and a name-or-value selector, yielding a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using FenmeBex.Activities.Common;
using WelteNo.Common.Development;
using WelteNo.Common.Dictionary;
using Newtonsoft.Json.Linq;

namespace WelteNo
{
    public class RemoveDictionaryItemInput : WFActionInput
    {
        public JContainer InputDictionary { get; set; }
        public string Item { get; set; }
        public Int32 Type { get; set; }
        public Int32 NameOrValue { get; set; }

    }

    public class RemoveDictionaryItemOutput : WFActionOutput
    {
        public Dictionary<string, object> OutputDictionary { get; set; }
    }
}
