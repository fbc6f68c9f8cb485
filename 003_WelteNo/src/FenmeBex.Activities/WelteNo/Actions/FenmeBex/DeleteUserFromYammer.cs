/*
 * Workflow action that deletes a Yammer user identified by email address. The address comes from
 * the input; the token is a store property that ActionBody restores before validating. Validation
 * rejects a blank address or token, logging the token page in the token case. An invalid token
 * reported by the client is logged the same way and rethrown.
 */
using WelteNo.Common.Social;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;

namespace WelteNo
{
  public class DeleteUserFromYammerInput : WFActionInput
  {
    public string EmailAddress { get; set; }
  }

  public class DeleteUserFromYammerOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{7D4A9639-F717-4000-B6B9-CDF8EBD6E53A}")]
  public class DeleteUserFromYammer : DirectActionWF<DeleteUserFromYammerInput, DeleteUserFromYammerOutput>
  {
    public string EmailAddress { get; protected set; }

    /// <summary>
    /// Not set by the constructor; it is filled only by RestoreStoreProperties.
    /// </summary>
    [WFStoreProperty]
    public string TokenYammer { get; protected set; }

    public DeleteUserFromYammer(DeleteUserFromYammerInput input) : base(input)
    {
      EmailAddress = input.EmailAddress;
    }

    protected void ValidateArguments()
    {
      // Blank or whitespace-only addresses throw ParameterEmptyException before any client is
      // created.
      if (string.IsNullOrWhiteSpace(EmailAddress))
        throw new ParameterEmptyException("EmailAddress");

      if (string.IsNullOrWhiteSpace(TokenYammer))
      {
        WriteToLog("You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl);
        throw new HweException("You must specify a valid Yammer authentication token.");
      }
    }

    protected override async Task<DeleteUserFromYammerOutput> ActionBody()
    {
      // Order matters: validating first would always see an empty TokenYammer.
      RestoreStoreProperties();
      ValidateArguments();

      try
      {
        YammerClient yam = new YammerClient(TokenYammer, 1000);
        yam.DeleteUser(EmailAddress);
      }
      catch (InvalidYammerTokenException)
      {
        // Logs only the token page, then rethrows with the original stack; the deleted message is
        // not logged.
        WriteToLog(YammerClient.OwnAuthenticationUrl);
        throw;
      }
      WriteToLog("User '" + EmailAddress + "' has been deleted.");
      return new DeleteUserFromYammerOutput() { Succeded = true };
    }
  }
}
