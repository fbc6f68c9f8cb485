/*
 * Workflow action that joins the values of a JSON-supplied collection into one string using
 * Delimiter. The constructor keeps the raw JContainer. Validation converts it to a dictionary
 * through TryGetDictionary and rejects an empty one. ActionBody then joins each value's ToString
 * in the dictionary's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using FenmeBex.Activities.Common;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{B59037AD-4DB4-4F6B-893A-6F9A1D69F9DE}")]
    public class JoinText : DirectActionWF<JoinTextInput, JoinTextOutput>
    {
        public string Delimiter { get; protected set; }
        public int StartIndex { get; protected set; }
        public int ItemsCount { get; protected set; }
        Dictionary<string, object> Input { get; set; }
        JContainer InputTmp { get; set; }

        #region Inputs
        public JoinText(JoinTextInput input)
            : base(input)
        {
            Delimiter = input.Delimiter;
            StartIndex = input.StartIndex;
            ItemsCount = input.ItemsCount;
            InputTmp = input.Input;
        }
        #endregion

        protected void ValidateArguments()
        {
            Dictionary<string, object> inputDictionary;
            if (TryGetDictionary(InputTmp, out inputDictionary))
                Input = inputDictionary;
            if (Input.Count == 0)
                throw new ParameterEmptyException("Input");
        }

        protected override async Task<JoinTextOutput> ActionBody()
        {
            ValidateArguments();
           
            string[] input = Input.Select(pair => pair.Value.ToString())
                .ToArray();
            string result = null;
            // A positive ItemsCount joins that many values from StartIndex; zero or negative joins
            // from StartIndex to the end. With values a, b, c, d, delimiter "," and StartIndex 1,
            // ItemsCount 0 gives "b,c,d" and ItemsCount 2 gives "b,c". A range past the end makes
            // string.Join throw.
            if (ItemsCount > 0)
                result = string.Join(Delimiter, input, StartIndex, ItemsCount);
            else
                result = string.Join(Delimiter, input, StartIndex, input.Length - StartIndex);
            WriteToLog("The input strings have been joined.");

            return new JoinTextOutput() { Succeded = true, OutputText = result };
        }
    }
}
