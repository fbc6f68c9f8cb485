/*
 * Removes one entry from a dictionary received as JSON, matching either by key or by value. The
 * constructor keeps the raw JContainer, and ValidateArguments converts it with TryGetDictionary.
 * It also requires a non-empty Item and forces a string type when matching by name. ActionBody
 * parses Item into a typed value with DictionaryHelper.ParseValueById and removes the matching key
 * or the first entry with an equal value. It throws when nothing matches and otherwise returns the
 * same, now smaller, dictionary.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Dictionary;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{4EF0732C-724B-454B-A20A-C294CE90F2D5}")]
    public class RemoveDictionaryItem : DirectActionWF<RemoveDictionaryItemInput, RemoveDictionaryItemOutput>
    {   
        /// <summary>
        /// Dictionary to remove the item from
        /// </summary>
        private Dictionary<string, object> InputDictionary { get; set; }
        /// <summary>
        /// Raw JSON input kept until ValidateArguments converts it into InputDictionary.
        /// </summary>
        private JContainer InputDictionaryTmp { get; set; }
        /// <summary>
        /// Item to remove
        /// </summary>
        public string Item { get; protected set; }
        /// <summary>
        /// Item value type
        /// </summary>
        public ParameterItemKind Type { get; protected set; }
        /// <summary>
        /// Find and remove by value type
        /// </summary>
        public NameOrValueKind NameOrValue { get; protected set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="input"></param>
        public RemoveDictionaryItem(RemoveDictionaryItemInput input) : base(input)
        {            
            InputDictionaryTmp = input.InputDictionary;

            Item = input.Item;
            Type = (ParameterItemKind)input.Type;
            NameOrValue = (NameOrValueKind)input.NameOrValue;
        }

        /// <summary>
        /// Action's arguments validation
        /// </summary>
        protected void ValidateArguments()
        {
            // If conversion fails, InputDictionary stays null and the next check throws.
            if (TryGetDictionary(InputDictionaryTmp, out Dictionary<string, object> localDict))
                InputDictionary = localDict;

            if (InputDictionary is null)
                throw new ParameterEmptyException(nameof(InputDictionary));

            if (string.IsNullOrEmpty(Item))
                throw new ParameterEmptyException(nameof(Item));

            // Keys are strings, so name matching always parses Item as text whatever Type was
            // supplied.
            if(NameOrValue == NameOrValueKind.Name)
                Type = ParameterItemKind.String;
        }

        protected override async Task<RemoveDictionaryItemOutput> ActionBody()
        {
            ValidateArguments();
            object value = DictionaryHelper.ParseValueById(Item, Type);

            if (NameOrValue == NameOrValueKind.Name)
            {
                // Keys are compared through value.ToString(), so the parsed string must match a
                // key exactly as stored.
                if (!InputDictionary.ContainsKey(value.ToString()))
                    throw new HweException($"The dictionary doesn't contain an item with name '{value.ToString()}'.");

                InputDictionary.Remove(value.ToString());
                WriteToLog($"Item with name '{value.ToString()}' has been removed from the dictionary.");
            }
            else
            {
                // Matching uses object.Equals, so a value matches only when its runtime type's
                // Equals accepts the stored value; two nulls compare equal.
                var removeList = InputDictionary.Where(x => object.Equals(x.Value, value));
                if (!removeList.Any())
                    throw new HweException($"The dictionary doesn't contain an item with value '{value}' of type '{Type}'.");

                // Only the first match in enumeration order is removed; other entries with the
                // same value stay.
                InputDictionary.Remove(removeList.First().Key);
                WriteToLog($"Item with value '{value}' has been removed from the dictionary.");
            }

            // Returns the input dictionary instance itself after removal, not a copy.
            return new RemoveDictionaryItemOutput() 
            { 
                Succeded = true,
                OutputDictionary = InputDictionary
            };
        }

        /// <summary>
        /// Selects key matching (0) or value matching (1); the constructor casts the input's raw
        /// value to it.
        /// </summary>
        public enum NameOrValueKind
        {
            Name = 0,
            Value = 1
        }
    }
}
