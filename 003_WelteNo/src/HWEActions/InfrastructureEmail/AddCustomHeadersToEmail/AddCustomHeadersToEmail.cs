/*
 * Takes a headers string from the workflow input and hands it to the framework's store-property
 * step. It sends and changes no message itself. It reports success on every run, whatever the
 * value is.
 */
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;

namespace WelteNo
{
    [WFAction(ID = "{3DB9CA67-A197-4C24-B9A1-9086DA5D5A68}")]
    public class AddCustomHeadersToEmail : DirectActionWF<AddCustomHeadersToEmailInput, AddCustomHeadersToEmailOutput>

    {
        [WFStoreProperty]
        public string Headers { get; protected set; }

        public AddCustomHeadersToEmail(AddCustomHeadersToEmailInput input) : base(input)
        {
            Headers = input.Headers;
        }

        protected override async Task<AddCustomHeadersToEmailOutput> ActionBody()
        {
            // Headers is the only property marked WFStoreProperty in this class, and nothing
            // checks it first, so a null or empty value goes to storage unchanged.
            SaveStoreProperties();
            WriteToLog($"Custom e-mail headers have been saved.");
            return new AddCustomHeadersToEmailOutput() { Succeded = true };
        }
    }
}
