using FenmeBex.Activities.Common;
using System.Threading.Tasks;
using System.Web.Helpers;

namespace WelteNo
{
    public class SetFtpServerOptionsInput : WFActionInput
    {
        /// <summary>
        /// host[:port]
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// 0 FTPS, 1 FTP, 2 SFTP (see FtpClientFactory).
        /// </summary>
        public int IsEnableSsl { get; set; }
    }

    public class SetFtpServerOptionsOutput : WFActionOutput
    {
    }

    /// <summary>
    /// Saves the FTP server the FTP actions of the workflow instance use (store property FtpOptions).
    /// </summary>
    [WFAction(ID = "{591C2A04-879E-4AC6-A728-DC40A7CB8553}")]
    public class SetFtpServerOptions : DirectActionWF<SetFtpServerOptionsInput, SetFtpServerOptionsOutput>
    {
        [WFStoreProperty]
        public string FtpOptions { get; protected set; }
        public SetFtpServerOptionsInput input { get; protected set; }

        public SetFtpServerOptions(SetFtpServerOptionsInput input)
           : base(input)
        {
            this.input = input;
        }

        protected override async Task<SetFtpServerOptionsOutput> ActionBody()
        {
            FtpOptions = Json.Encode(new { input.ServerAddress, input.IsEnableSsl });

            SaveStoreProperties();

            WriteToLog("FTP options have been saved.");
            return new SetFtpServerOptionsOutput() { Succeded = true };
        }
    }
}
