/*
 * Result type of SetAuthentication, which sets only the inherited Succeded flag.
 */
using FenmeBex.Activities.Common;

namespace WelteNo {
  public class SetAuthenticationOutput : WFActionOutput {
  }
}
