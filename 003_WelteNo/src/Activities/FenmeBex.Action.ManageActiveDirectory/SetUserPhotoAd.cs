/*
 * Declares only the data for a photo action: the input carries an account name, a Url and
 * TokenOrLoginPass, and the output adds no fields.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    public class SetUserPhotoAdInput : WFActionInput
    {
        public string UserAccountName { get; set; }
        public string Url { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class SetUserPhotoAdOutput : WFActionOutput
    {
        public SetUserPhotoAdOutput()
        {
        }
    }
}
