/*
 * Converts a JSON string to XML text with Json.NET and returns the outer XML. Empty input is
 * rejected before parsing, and a parse error is rethrown carrying only the original message.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Newtonsoft.Json;

namespace WelteNo {
    public class ConvertJsonToXmlInput : WFActionInput {
        public String Json { get; set; }
    }

    public class ConvertJsonToXmlOutput : WFActionOutput {
        public String OutputValue { get; set; }
    }

    [WFAction(ID = "{8F60DDD1-61D6-482C-8896-A5D3E6A1E997}")]
    public class ConvertJsonToXml : DirectActionWF<ConvertJsonToXmlInput, ConvertJsonToXmlOutput> {
        public ConvertJsonToXml(ConvertJsonToXmlInput input) : base(input) {
            Json = input.Json;
        }

        public String Json { get; protected set; }

        protected void ValidateArguments() {
            if (String.IsNullOrEmpty(Json)) {
                throw new Exception("Input JSON cannot be empty");
            }
        }
        

        protected override async Task<ConvertJsonToXmlOutput> ActionBody() {
            ValidateArguments();
            var xml = "";
            try
            {
                // DeserializeXmlNode needs a single root property: {"a":{"b":1}} gives
                // <a><b>1</b></a>, while an object with two top-level properties throws.
                xml = JsonConvert.DeserializeXmlNode(Json).OuterXml;
            }
            catch(Exception ex)
            {
                // Only the message is carried over; the original exception type and stack are not
                // passed on.
                throw new Exception(ex.Message);
            }

            WriteToLog("JSON string has been successfully converted to XML.");

            return new ConvertJsonToXmlOutput() {
                Succeded = true,
                OutputValue = xml
            };
        }
    }
}
