/*
 * Builds a new dictionary that keeps, for each distinct value, only the first entry in the input's
 * enumeration order, along with its key. A Hashtable records non-null values already seen, and a
 * separate flag covers null, which a Hashtable cannot hold as a key. Example: {a:1, b:2, c:1,
 * d:null, e:null} becomes {a:1, b:2, d:null}. The input dictionary is left unchanged.
 */
using FenmeBex.Activities.Common;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelteNo
{
    public class RemoveDuplicatesFromDictionaryInput : WFActionInput
    {
        /// <summary>
        /// Dictionary to cleanup
        /// </summary>
        public JContainer InputDictionary { get; set; }
    }

    public class RemoveDuplicatesFromDictionaryOutput : WFActionOutput
    {
        /// <summary>
        /// Dictionary with duplication items removed
        /// </summary>
        public Dictionary<string, object> OutputDictionary { get; set; }
    }


    [WFAction(ID = "{B235B7AD-5409-4517-AD36-C071A26238F4}")]
    public class RemoveDuplicatesFromDictionary : DirectActionWF<RemoveDuplicatesFromDictionaryInput, RemoveDuplicatesFromDictionaryOutput>
    {
        /// <summary>
        /// Dictionary to cleanup from duplication items
        /// </summary>
        private Dictionary<string, object> InputDictionary { get; set; }
        /// <summary>
        /// Raw JSON input, converted to InputDictionary during validation; a failed conversion
        /// leaves InputDictionary null and validation throws.
        /// </summary>
        private JContainer InputDictionaryTmp { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="input"></param>
        public RemoveDuplicatesFromDictionary(RemoveDuplicatesFromDictionaryInput input) : base(input)
        {            
            InputDictionaryTmp = input.InputDictionary;
        }

        /// <summary>
        /// Action's arguments validation
        /// </summary>
        protected void ValidateArguments()
        {
            if (TryGetDictionary(InputDictionaryTmp, out Dictionary<string, object> localDict))
                InputDictionary = localDict;

            if (InputDictionary is null)
                throw new ParameterEmptyException(nameof(InputDictionary));
        }

        protected override async Task<RemoveDuplicatesFromDictionaryOutput> ActionBody()
        {
            ValidateArguments();
            // The result is a separate dictionary; the keys come from the input, so no duplicate
            // key can occur here.
            Dictionary<string, object> OutputDictionary = new Dictionary<string, object>();
            // Used as a set: values are keys and the stored value is always null; equality follows
            // each value's GetHashCode and Equals.
            Hashtable hash = new Hashtable();
            bool nullSeen = false;

            foreach (var item in InputDictionary)
            {
                // Hashtable rejects null keys, so null values are tracked by nullSeen, and only
                // the first null-valued entry survives.
                if (item.Value == null)
                {
                    if (!nullSeen)
                    {
                        nullSeen = true;
                        OutputDictionary.Add(item.Key, item.Value);
                    }
                }
                else if (!hash.ContainsKey(item.Value))
                {
                    hash.Add(item.Value, null);
                    OutputDictionary.Add(item.Key, item.Value);
                }
            }

            // Logged on every run, even when no value was repeated.
            WriteToLog("Duplicate values have been removed from the dictionary.");

            return new RemoveDuplicatesFromDictionaryOutput()
            {
                Succeded = true,
                OutputDictionary = OutputDictionary
            };
        }
    }
}
