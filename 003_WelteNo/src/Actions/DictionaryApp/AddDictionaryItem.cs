/*
 * Adds or replaces one named entry in a dictionary that is passed through a workflow. The
 * constructor copies the input and casts the integer codes to enums. ActionBody first calls
 * ValidateArguments, which turns the JSON container into a Dictionary, then parses Item into a
 * typed value and stores it under ItemName. The same dictionary instance that was changed is
 * returned as OutputDictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Development;
using WelteNo.Common.Dictionary;
using Newtonsoft.Json.Linq;

namespace WelteNo
{
    public class AddDictionaryItemInput : WFActionInput
    {
        public string Item { get; set; }
        public JContainer InputDictionary { get; set; }
        public int Type { get; set; }
        public string ItemName { get; set; }
        public Int32 ItemNameExists { get; set; }
    }

    public class AddDictionaryItemOutput : WFActionOutput
    {
        public Dictionary<string, object> OutputDictionary { get; set; }
    }

    [WFAction(ID = "{14F4EE46-1777-4DEA-AA88-A46B74CF035D}")]
    public class AddDictionaryItem : DirectActionWF<AddDictionaryItemInput, AddDictionaryItemOutput>
    {
        /// <summary>
        /// Any integer other than 0 casts to a value that is not DisplayError, so ActionBody
        /// handles it the same way as ReplaceValue.
        /// </summary>
        public enum ItemNameExistsKind : int
        {
            DisplayError = 0, // Display error
            ReplaceValue = 1, // Replace value
        }
        public string Item { get; protected set; }
        public ParameterItemKind Type { get; protected set; }
        public string ItemName { get; protected set; }
        public ItemNameExistsKind ItemNameExists { get; protected set; }
        private Dictionary<string, object> InputDictionary { get; set; }
        /// <summary>
        /// The raw JSON form is kept until ValidateArguments converts it, and InputDictionary stays
        /// null until then.
        /// </summary>
        private JContainer InputDictionaryTmp { get; set; }

        public AddDictionaryItem(AddDictionaryItemInput input)
            : base(input)
        {
            Item = input.Item;
            Type = (ParameterItemKind)input.Type;
            ItemName = input.ItemName;
            ItemNameExists = (ItemNameExistsKind)input.ItemNameExists;
            InputDictionaryTmp = input.InputDictionary;
        }

        protected void ValidateArguments()
        {
            // If the conversion fails, InputDictionary stays null and the next check reports it as
            // empty.
            if (TryGetDictionary(InputDictionaryTmp, out Dictionary<string, object> inputDictionary))
            {
                InputDictionary = inputDictionary;
            }

            if (InputDictionary == null)
                throw new ParameterEmptyException("InputDictionary");

            if (string.IsNullOrEmpty(Item))
                throw new ParameterEmptyException("Item");

            if (string.IsNullOrEmpty(ItemName))
                throw new ParameterEmptyException("ItemName");
        }

        protected override async Task<AddDictionaryItemOutput> ActionBody()
        {
            ValidateArguments();

            // The value is parsed before the name check, so it is computed even when an existing
            // name then raises an error.
            object value = DictionaryHelper.ParseValueById(Item, Type);

            if (InputDictionary.ContainsKey(ItemName))
            {
                if (ItemNameExists == ItemNameExistsKind.DisplayError)
                {
                    throw new HweException(string.Format("An item with the name '{0}' already exists in the dictionary.", ItemName));
                }

                // Indexer assignment overwrites the entry in place, while the Add in the else
                // branch is reached only when the key is absent.
                InputDictionary[ItemName] = value;

                WriteToLog("The value of item with the name '{0}' has been replaced.", ItemName);
            }
            else
            { 
                InputDictionary.Add(ItemName, value);

                WriteToLog("A new item with the name='{0}' has been added to the dictionary.", ItemName);
            }

            return new AddDictionaryItemOutput()
            {
                Succeded = true,
                OutputDictionary = InputDictionary
            };

        } 
    }
}
