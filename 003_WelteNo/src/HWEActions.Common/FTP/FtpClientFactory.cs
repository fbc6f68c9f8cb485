/*
 * Builds a file-transfer client from a JSON options string, a JSON login string and a remote path.
 * The options' IsEnableSsl value picks the client: 2 gives an SftpClient that requires a login,
 * and any other value gives a FluentFtpClient with optional credentials.
 */
using FenmeBex.Activities.Common;
using System.Net;
using System.Web.Helpers;

namespace WelteNo.Common.Network
{
  public static class FtpClientFactory
  {
    public static IFtpClient Create(string ftpOptions, string loginPassFtp, string remotePath)
    {
      if (string.IsNullOrWhiteSpace(ftpOptions))
      {
        throw new ParameterEmptyException(nameof(ftpOptions));
      }

      if (string.IsNullOrWhiteSpace(remotePath))
      {
        throw new ParameterEmptyException(nameof(remotePath));
      }

      var ftpConfig = Json.Decode(ftpOptions);
      string serverName = ftpConfig.ServerAddress;
      // IsEnableSsl 0 means FTP with SSL, 2 means SFTP, and any other value, such as 1, means FTP
      // without SSL.
      bool isSsl = ftpConfig.IsEnableSsl == 0;
      bool isFluentFtp = !(ftpConfig.IsEnableSsl == 2);
      if (isFluentFtp)
      {
        FluentFtpClient fluentFtpClient = new FluentFtpClient(serverName, remotePath) { IsSslEnabled = isSsl };

        if (string.IsNullOrWhiteSpace(loginPassFtp) == false)
        {
          var loginPassConfig = Json.Decode(loginPassFtp);
          string login = loginPassConfig.Login;
          string password = loginPassConfig.Password;
          // A login JSON without a non-empty Login leaves Credentials unset instead of failing.
          if (string.IsNullOrWhiteSpace(login) == false)
          {
            fluentFtpClient.Credentials = new NetworkCredential(login, password);
          }
        }

        return fluentFtpClient;
      }
      else
      {
        // SFTP
        if (string.IsNullOrWhiteSpace(loginPassFtp))
        {
          throw new ParameterEmptyException(nameof(loginPassFtp));
        }

        var loginPassConfig = Json.Decode(loginPassFtp);
        string userName = loginPassConfig.Login;
        string password = loginPassConfig.Password;
        // SFTP has no anonymous fallback, so an empty login throws, while the password may still
        // be null.
        if (string.IsNullOrWhiteSpace(userName))
        {
          throw new ParameterEmptyException("login");
        }

        return new SftpClient(serverName, remotePath, userName, password);
      }
    }
  }
}
