/*
 * Workflow action that posts a message to Yammer, optionally to a named group and with an image
 * URL. ActionBody restores the stored properties so that TokenYammer is filled, then requires a
 * non-blank message and token. It hands all three values to the client's Post call. An invalid
 * token logs the token page and is rethrown.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;

namespace WelteNo
{
  public class PostToYammerInput : WFActionInput
  {
    public string MessageText { get; set; }
    public string GroupName { get; set; }
    public string ImageUrl { get; set; }
    public string TokenOrLoginPass { get; set; }
  }

  public class PostToYammerOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{D814526A-62BE-471A-842F-F04E25185D8E}")]
  public class PostToYammer : DirectActionWF<PostToYammerInput, PostToYammerOutput>, ISPWF
  {
    public string MessageText { get; protected set; }
    /// <summary>
    /// GroupName and ImageUrl are not validated; they reach Post as given, even when null or empty.
    /// </summary>
    public string GroupName { get; protected set; }
    public string ImageUrl { get; protected set; }
    public string TokenOrLoginPass { get; protected set; }

    /// <summary>
    /// The SharePoint store properties are declared beside the Yammer token, but only TokenYammer
    /// is read in ActionBody.
    /// </summary>
    [WFStoreProperty] public string TokenYammer { get; protected set; }
    [WFStoreProperty] public string TokenSharePoint { get; protected set; }
    [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
    [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

    public PostToYammer(PostToYammerInput input) : base(input)
    {
      MessageText = input.MessageText;
      GroupName = input.GroupName;
      ImageUrl = input.ImageUrl;
      TokenOrLoginPass = input.TokenOrLoginPass;
    }

    protected void ValidateArguments()
    {
      if (string.IsNullOrWhiteSpace(MessageText))
        throw new ParameterEmptyException("MessageText");

      if (string.IsNullOrWhiteSpace(TokenYammer))
      {
        WriteToLog("You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl);
        throw new HweException("You must specify a valid Yammer authentication token.");
      }
    }

    protected override async Task<PostToYammerOutput> ActionBody()
    {
      // Must precede ValidateArguments, otherwise TokenYammer is still empty and validation always
      // throws.
      RestoreStoreProperties();
      ValidateArguments();

      try
      {
        YammerClient yam = new YammerClient(TokenYammer, 1000);
        yam.Post(MessageText, GroupName, ImageUrl);
      }
      catch (InvalidYammerTokenException)
      {
        WriteToLog(YammerClient.OwnAuthenticationUrl);
        throw;
      }
      // The logged value is the message text itself.
      WriteToLog("Yammer Post sent with message Id '" + MessageText + "'.");
      return new PostToYammerOutput() { Succeded = true };
    }
  }
}
