/*
 * Workflow action that creates a Yammer user from the email address, full name, job title and
 * department in its input. The constructor copies the input onto properties. ActionBody then
 * restores the stored properties, validates, and calls the Yammer client. The restore has to come
 * before validation, because TokenYammer is not set from the input and would still be empty. A
 * rejected token logs where to get a new one and rethrows, so the success line is never logged.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{61D9C492-D55D-41A7-94F5-DCB82803B860}")]
    public class CreateUserInYammer : DirectActionWF<CreateUserInYammerInput, CreateUserInYammerOutput>
    {
        /// <summary>
        /// Copied once in the constructor. Only EmailAddress is checked for content; the other
        /// three go to CreateUser exactly as given.
        /// </summary>
        public string EmailAddress { get; protected set; }
        public string FullName { get; protected set; }
        public string JobTitle { get; protected set; }
        public string Department { get; protected set; }

        /// <summary>
        /// Never assigned from the input; ActionBody reads it only after RestoreStoreProperties has
        /// run.
        /// </summary>
        [WFStoreProperty]
        public string TokenYammer { get; protected set; }

        public CreateUserInYammer(CreateUserInYammerInput input) : base(input)
        {
            EmailAddress = input.EmailAddress;
            FullName = input.FullName;
            JobTitle = input.JobTitle;
            Department = input.Department;
        }

        protected void ValidateArguments()
        {
            // IsNullOrWhiteSpace, so an address made only of spaces is rejected as empty too.
            if (string.IsNullOrWhiteSpace(EmailAddress))
                throw new ParameterEmptyException("EmailAddress");

            if (string.IsNullOrWhiteSpace(TokenYammer))
            {
                WriteToLog("You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl);
                throw new HweException("You must specify a valid Yammer authentication token.");
            }
        }

        protected override async Task<CreateUserInYammerOutput> ActionBody()
        {
            RestoreStoreProperties();
            ValidateArguments();

            try
            {
                YammerClient yam = new YammerClient(TokenYammer, 1000);
                yam.CreateUser(EmailAddress, FullName, JobTitle, Department);
            }
            catch (InvalidYammerTokenException)
            {
                // Logs the token page and rethrows with the original stack, skipping the success
                // log and the output below.
                WriteToLog(YammerClient.OwnAuthenticationUrl);
                throw;
            }
            WriteToLog("User '" + EmailAddress + "' has been created.");
            return new CreateUserInYammerOutput() { Succeded = true };
        }
    }
}
