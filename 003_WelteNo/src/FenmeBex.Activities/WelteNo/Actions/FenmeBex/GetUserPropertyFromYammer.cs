/*
 * Workflow action that looks up a Yammer user by email and returns one named member of the
 * profile, as a string, in OutputValue. ActionBody validates the email, the property name and the
 * token, then fetches the profile through the client. GetPropertyFromUser resolves the name by
 * reflection, trying a public property first and a public field second. A bad token logs the token
 * page and rethrows. An unknown name throws HweException.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using System.Threading.Tasks;

namespace WelteNo
{
  public class GetUserPropertyFromYammerInput : WFActionInput
  {
    public string EmailAddress { get; set; }
    public string PropertyName { get; set; }
  }

  public class GetUserPropertyFromYammerOutput : WFActionOutput
  {
    public string OutputValue { get; set; }
  }

  [WFAction(ID = "{51D46C3F-2198-4B5E-9224-A4D71E4A2525}")]

  public class GetUserPropertyFromYammer : DirectActionWF<GetUserPropertyFromYammerInput, GetUserPropertyFromYammerOutput>
  {
    public string EmailAddress { get; protected set; }
    public string PropertyName { get; protected set; }

    [WFStoreProperty]
    public string TokenYammer { get; protected set; }

    public GetUserPropertyFromYammer(GetUserPropertyFromYammerInput input) : base(input)
    {
      EmailAddress = input.EmailAddress;
      PropertyName = input.PropertyName;
    }

    protected void ValidateArguments()
    {
      if (string.IsNullOrWhiteSpace(EmailAddress))
        throw new ParameterEmptyException("EmailAddress");

      if (string.IsNullOrWhiteSpace(PropertyName))
        throw new ParameterEmptyException("PropertyName");

      // Rejects a blank token, logging where a new one can be generated.
      if (string.IsNullOrWhiteSpace(TokenYammer))
      {
        WriteToLog("You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl);
        throw new HweException("You must specify a valid Yammer authentication token.");
      }
    }

    protected override async Task<GetUserPropertyFromYammerOutput> ActionBody()
    {
      ValidateArguments();
      var outputValue = string.Empty;

      try
      {
        YammerClient yam = new YammerClient(TokenYammer, 1000);
        YammerClient.User user = yam.RetrieveUserProfile(EmailAddress);
        // Runs only when the profile call returns without throwing; an unknown name throws from
        // here and skips the success log.
        outputValue = GetPropertyFromUser(user, PropertyName);
      }
      catch (InvalidYammerTokenException)
      {
        WriteToLog(YammerClient.OwnAuthenticationUrl);
        throw;
      }
      WriteToLog("The value of the property '" + PropertyName + "' has been obtained.");
      return new GetUserPropertyFromYammerOutput() { Succeded = true, OutputValue = outputValue };
    }



    /// <summary>
    /// GetProperty and GetField use their default binding, so the lookup is case-sensitive and sees
    /// only public members. A name matching a property returns the property's value; a name
    /// matching only a field returns the field's value; a misspelled name throws HweException.
    /// </summary>
    protected string GetPropertyFromUser(YammerClient.User user, string PropertyName)
    {
      // GetType on a null user throws NullReferenceException before any lookup.
      var type = user.GetType();
      var prop = type.GetProperty(PropertyName);
      if (prop != null)
      {
        // The cast throws InvalidCastException when the member is not string-typed, such as an int
        // property; a null value is returned as null.
        return (string)prop.GetValue(user);
      }

      var field = type.GetField(PropertyName);
      if (field != null)
      {
        return (string)field.GetValue(user);
      }

      throw new HweException($"Could not find property '{PropertyName}'.");
    }
  }
}
