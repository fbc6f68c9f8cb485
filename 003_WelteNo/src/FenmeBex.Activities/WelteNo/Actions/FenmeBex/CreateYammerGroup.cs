/*
 * Workflow action that creates a Yammer group from a name, a description and an integer privacy
 * flag. The constructor casts the flag to YammerGroupKind. ActionBody restores stored properties
 * before validating, so the stored token is filled when it is checked. The client then creates the
 * group as private only when the flag equals YammerGroupKind.Private. An invalid token is logged
 * with the token page and rethrown.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using Microsoft.SharePoint.Client;

using FenmeBex.Activities.Common;
using WelteNo.Common.Social;

namespace WelteNo
{
  public class CreateYammerGroupInput : WFActionInput
  {
    public string GroupName { get; set; }
    public string GroupDescription { get; set; }
    /// <summary>
    /// Stored as int on the input and cast to YammerGroupKind in the constructor, so no enum
    /// parsing takes place.
    /// </summary>
    public int GroupPrivate { get; set; }
  }

  public class CreateYammerGroupOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{41A93A51-5C0E-4B26-82F5-8A5860A4669D}")]
  public class CreateYammerGroup : DirectActionWF<CreateYammerGroupInput, CreateYammerGroupOutput>
  {
    public string GroupName { get; protected set; }
    public string GroupDescription { get; protected set; }
    public YammerGroupKind GroupPrivate { get; protected set; }

    [WFStoreProperty]
    public string TokenYammer { get; protected set; }

    public CreateYammerGroup(CreateYammerGroupInput input)
      : base(input)
    {
      GroupName = input.GroupName;
      GroupDescription = input.GroupDescription;
      GroupPrivate = (YammerGroupKind)input.GroupPrivate;
    }

    protected void ValidateArguments()
    {
      // Uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so a name made only of spaces passes
      // and reaches the client.
      if (string.IsNullOrEmpty(GroupName))
        throw new ParameterEmptyException("GroupName");

      if (string.IsNullOrWhiteSpace(TokenYammer))
      {
        WriteToLog("You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl);
        throw new HweException("You must specify a valid Yammer authentication token.");
      }
    }

    protected override async Task<CreateYammerGroupOutput> ActionBody()
    {
      // Must run before ValidateArguments, since TokenYammer is a store property and is empty
      // until it is restored.
      RestoreStoreProperties();
      ValidateArguments();

      try
      {
        YammerClient yam = new YammerClient(TokenYammer, 1000);
        yam.CreateGroup(GroupName, GroupDescription, GroupPrivate == YammerGroupKind.Private);
      }
      catch (InvalidYammerTokenException)
      {
        WriteToLog(YammerClient.OwnAuthenticationUrl);
        throw;
      }
      WriteToLog("Group '" + GroupName + "' has been created.");
      return new CreateYammerGroupOutput() { Succeded = true };
    }
  }
}
