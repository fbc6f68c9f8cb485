using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;

namespace WelteNo {
  /// <summary>
  /// Stores the credential passed in TokenOrLoginPass into one store property. The property is
  /// chosen first by the container type found in the string, then by AuthTarget. Any pairing not
  /// listed throws and stores nothing.
  /// </summary>
  [WFAction(ID = "{77DCE326-135F-49FA-AD8B-37FF9618C478}")]
  public class SetAuthentication : DirectActionWF<SetAuthenticationInput, SetAuthenticationOutput> {

    #region Properties

    #region Input
    /// <summary>
    /// Gets or sets the login pass token.
    /// </summary>
    /// <value>The login pass token.</value>
    protected string TokenOrLoginPass { get; set; }

    /// <summary>
    /// Gets or sets the auth target.
    /// </summary>
    /// <value>The auth target.</value>
    public AuthTargets AuthTarget { get; protected set; }
    #endregion

    #region STORES

    /// <summary>
    /// Gets the token share point.
    /// </summary>
    /// <value>The token share point.</value>
    [WFStoreProperty]
    public string TokenSharePoint { get; protected set; }


    /// <summary>
    /// Gets the login and password of SP.
    /// </summary>
    /// <value>The login and password of SP.</value>
    [WFStoreProperty]
    public string LoginPassSharePoint { get; protected set; }

    /// <summary>
    /// Gets the login and password of SPA.
    /// </summary>
    /// <value>The login and password of SPA.</value>
    [WFStoreProperty]
    public string LoginPassSharePointAdmin { get; protected set; }

    /// <summary>
    /// Gets the token SMTP.
    /// </summary>
    /// <value>The token SMTP.</value>
    [WFStoreProperty]
    public string TokenSMTP { get; protected set; }

    /// <summary>
    /// Gets the login, pass email.
    /// </summary>
    /// <value>The login pass email.</value>
    [WFStoreProperty]
    public string LoginPassEmail { get; protected set; }

    /// <summary>
    /// Gets the token yammer.
    /// </summary>
    /// <value>The token yammer.</value>
    [WFStoreProperty]
    public string TokenYammer { get; protected set; }

    /// <summary>
    /// Gets the login and pass Yammer.
    /// </summary>
    /// <value>The login and pass Yammer.</value>
    [WFStoreProperty]
    public string LoginPassYammer { get; protected set; }

    /// <summary>
    /// Gets the token cloud print.
    /// </summary>
    /// <value>The token cloud print.</value>
    [WFStoreProperty]
    public string TokenCloudPrint { get; protected set; }

    /// <summary>
    /// Gets the login and password.
    /// </summary>
    /// <value>The login and password.</value>
    [WFStoreProperty]
    public string LoginPassGoogleCloudPrint { get; protected set; }

    /// <summary>
    /// Gets the token FTP.
    /// </summary>
    /// <value>The token FTP.</value>
    [WFStoreProperty]
    public string TokenFTP { get; protected set; }

    /// <summary>
    /// Gets the login and password FTP.
    /// </summary>
    /// <value>The login and password FTP.</value>
    [WFStoreProperty]
    public string LoginPassFTP { get; protected set; }

    /// <summary>
    /// Gets the google URL shortener.
    /// </summary>
    /// <value>The google URL shortener.</value>
    [WFStoreProperty]
    public string TokenGoogleUrlShortener { get; protected set; }

    /// <summary>
    /// Gets the login pass google URL shortener.
    /// </summary>
    /// <value>The login pass google URL shortener.</value>
    [WFStoreProperty]
    public string LoginPassUrlShortener { get; protected set; }

    /// <summary>
    /// Gets the login and pass exchange.
    /// </summary>
    /// <value>The login and pass exchange.</value>
    [WFStoreProperty]
    public string LoginPassExchange { get; protected set; }

    /// <summary>
    /// Gets the token exchange.
    /// </summary>
    /// <value>The token exchange.</value>
    [WFStoreProperty]
    public string TokenExchange { get; protected set; }

    /// <summary>
    /// Gets the AAD token.
    /// </summary>
    /// <value>The AAD token.</value>
    [WFStoreProperty]
    public string TokenAAD { get; protected set; }

    /// <summary>
    /// Gets the login, passw HTTP.
    /// </summary>
    /// <value>The login passw HTTP.</value>
    [WFStoreProperty]
    public string LoginPassHTTP { get; protected set; }

    /// <summary>
    /// Gets the login and password AD.
    /// </summary>
    /// <value>The login and password AD.</value>
    [WFStoreProperty]
    public string LoginPassAD { get; protected set; }

    /// <summary>
    /// Gets the login and password for the sql server.
    /// </summary>
    /// <value>The login and password for the sql server.</value>
    [WFStoreProperty]
    public string LoginPassSqlServer { get; protected set; }

    /// <summary>
    /// Gets the login and password for the PowerShell.
    /// </summary>
    /// <value>The login and password for the PowerShell.</value>
    [WFStoreProperty]
    public string LoginPassPowerShell { get; protected set; }

    #endregion

    #endregion

    #region Construction

    public SetAuthentication(SetAuthenticationInput input) : base(input) {
      TokenOrLoginPass = input.TokenOrLoginPass;
      this.AuthTarget = input.AuthTarget;
    }

    #endregion

    #region Execution

    /// <summary>
    /// Actions the body.
    /// </summary>
    /// <returns></returns>
    protected override async Task<SetAuthenticationOutput> ActionBody() {
      // The container type decides which targets are allowed. The same target can land in
      // different properties, for example LoginPassAD versus TokenAAD.
      ContainerType type = base.GetContainerType(TokenOrLoginPass);
      HPContainer container = base.ExtractContainer(TokenOrLoginPass, type);
      switch (type) {
        // A plain login/password is accepted for every target listed here except CloudPrint.
        // Targets with no case fall to default and throw.
        case ContainerType.LoginPassUnencrypted:
          switch (AuthTarget) {
            case AuthTargets.SharePoint:
              LoginPassSharePoint = container.Data;
              // The string names the property that is persisted. It is kept in step with the
              // property assigned just above.
              base.SaveStoreProperties(new List<string> { "LoginPassSharePoint" });
              break;
            case AuthTargets.SharePointAdministration:
              LoginPassSharePointAdmin = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassSharePointAdmin" });
              break;
            case AuthTargets.SMTP:
              LoginPassEmail = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassEmail" });
              break;
            case AuthTargets.Yammer:
              LoginPassYammer = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassYammer" });
              break;
            case AuthTargets.FTP:
              LoginPassFTP = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassFTP" });
              break;
            case AuthTargets.UrlShortener:
              LoginPassUrlShortener = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassUrlShortener" });
              break;
            case AuthTargets.CloudPrint:
              // CloudPrint accepts only TokenWithParameters or LoginPassEncrypted containers.
              throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} not supported for auth target {1}", type, this.AuthTarget));
            case AuthTargets.Exchange:
              LoginPassExchange = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassExchange" });
              break;
            case AuthTargets.HTTP:
              LoginPassHTTP = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassHTTP" });
              break;
            case AuthTargets.ActiveDirectory:
              LoginPassAD = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassAD" });
              break;
            case AuthTargets.SqlServer:
              LoginPassSqlServer = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassSqlServer" });
              break;
            case AuthTargets.PowerShell:
              LoginPassPowerShell = container.Data;
              base.SaveStoreProperties(new List<string> { "LoginPassPowerShell" });
              break;
            default:
              throw new Exception(string.Format("SetAuthentication.ActionBody: Invalid authentication target {0}", this.AuthTarget));
          }
          break;
        // A bare token is stored only for SharePoint. SharePointAdministration gets its own "not
        // supported" message, and every other target gets the "differs" message.
        case ContainerType.TokenOnly:
          if (this.AuthTarget == AuthTargets.SharePoint) {
            TokenSharePoint = container.Data;
            base.SaveStoreProperties(new List<string> { "TokenSharePoint" });
          } else if (this.AuthTarget == AuthTargets.SharePointAdministration) {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} not supported for auth target {1}", type, this.AuthTarget));
          } else {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} differs from auth target {1}", type, this.AuthTarget));
          }
          break;
        case ContainerType.TokenWithParameters:
          if (AuthTarget == AuthTargets.CloudPrint) {
            // CloudPrint keeps the whole container encoded with ToBase64 rather than only Data, so
            // its parameters survive. UrlShortener below keeps only Data.
            TokenCloudPrint = container.ToBase64();
            base.SaveStoreProperties(new List<string> { "TokenCloudPrint" });
          } else if (AuthTarget == AuthTargets.UrlShortener) {
            TokenGoogleUrlShortener = container.Data;
            base.SaveStoreProperties(new List<string> { "TokenGoogleUrlShortener" });
          } else {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} differs from auth target {1}", type, this.AuthTarget));
          }
          break;
        case ContainerType.Yammer:
          if (AuthTarget == AuthTargets.Yammer) {
            TokenYammer = container.Data;
            base.SaveStoreProperties(new List<string> { "TokenYammer" });
          } else {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} differs from auth target {1}", type, this.AuthTarget));
          }
          break;
        case ContainerType.Exchange:
          if (AuthTarget == AuthTargets.Exchange) {
            TokenExchange = container.Data;
            base.SaveStoreProperties(new List<string> { "TokenExchange" });
          } else {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} differs from auth target {1}", type, this.AuthTarget));
          }
          break;
        case ContainerType.AAD:
          // An AAD container is accepted only for ActiveDirectory. It goes to TokenAAD, separate
          // from the LoginPassAD used for plain login/password.
          if (AuthTarget == AuthTargets.ActiveDirectory) {
            TokenAAD = container.Data;
            base.SaveStoreProperties(new List<string> { "TokenAAD" });
          } else {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} differs from auth target {1}", type, this.AuthTarget));
          }
          break;
        // An encrypted login/password is accepted only for CloudPrint. It is stored in the same
        // encoded form as a CloudPrint token with parameters.
        case ContainerType.LoginPassEncrypted:
          if (AuthTarget == AuthTargets.CloudPrint) {
            TokenCloudPrint = container.ToBase64();
            base.SaveStoreProperties(new List<string> { "TokenCloudPrint" });
          } else {
            throw new Exception(string.Format("SetAuthentication.ActionBody: Container type {0} differs from auth target {1}", type, this.AuthTarget));
          }
          break;
        // An unknown container type throws before anything is stored.
        default:
          throw new Exception(string.Format("SetAuthentication.ActionBody: Invalid container type {0}", type));
      }
      // This is reached only after exactly one store property was assigned and saved.
      base.WriteToLog("Authentication settings for {0} have been saved.", this.AuthTarget);
      return new SetAuthenticationOutput() { Succeded = true };
    }

    #endregion
  }

}
