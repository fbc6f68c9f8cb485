using FenmeBex.Activities.Common;

namespace WelteNo {
  /// <summary>
  /// "A credentials utility to assign the input LoginPass or Token to an authentication target"
  /// </summary>
  public class SetAuthenticationInput : WFActionInput {
    /// <summary>
    /// Gets or sets the login pass token.
    /// </summary>
    /// <value>The login pass token.</value>
    public string TokenOrLoginPass { get; set; }

    /// <summary>
    /// Gets or sets the auth target.
    /// </summary>
    /// <value>The auth target.</value>
    public AuthTargets AuthTarget { get; set; }



  }
}
