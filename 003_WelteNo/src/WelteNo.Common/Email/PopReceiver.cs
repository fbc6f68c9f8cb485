/*
 * Receives mail from a POP3 server through the Rebex client. The constructor resolves credentials,
 * host, port and SSL mode. Connect opens the connection and logs in, and it must run first because
 * the other calls use the client it creates. GetUnreadMessages lists and optionally downloads the
 * newest messages, DeleteMessages issues deletes for flagged entries, and Disconnect ends the
 * session. Progress messages go to WriteToServerLog.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using Newtonsoft.Json;
using Rebex.Mail;
using Rebex.Net;

namespace WelteNo.Common.Email
{
    public partial class PopReceiver : ICanWriteToLog
    {
        #region Constructors
        /// <summary>
        /// loginPassEmail is a JSON object whose Login and Password members give the credentials. A
        /// blank value leaves both unset. SecureConnection 1 selects implicit SSL; any other value
        /// selects a plain connection. If EmailHelper.TryParseServerAddress accepts Server, its
        /// host and port are used. Otherwise Server is the host and the port is the standard POP3
        /// one: 995 with SSL, 110 without.
        /// </summary>
        public PopReceiver(string Server, string loginPassEmail, int SecureConnection)
        {
            this.Server = Server;
            if (!string.IsNullOrWhiteSpace(loginPassEmail))
            {
                dynamic loginPass = JsonConvert.DeserializeObject(loginPassEmail);
                this.UserName = loginPass.Login;
                this.PassWord = loginPass.Password;
                
                OnWriteToServerLog("Email username and password have been obtained.");
            }
            else
            {
                OnWriteToServerLog("No email username and password have been specified.");
            }

            if (string.IsNullOrWhiteSpace(Server))
            {
                throw new Exception("Cannot receive e-mail. Incorrect POP3 server address.");
            }

            this.useSsl = SecureConnection == 1;

            this.port = -1;
            string parsedServer;
            int parsedPort;
            if (EmailHelper.TryParseServerAddress(Server, out parsedServer, out parsedPort))
            {
                this.Server = parsedServer;
                this.port = parsedPort;
            }
            else
            {
                this.port = this.useSsl ? 995 : 110;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// OnWriteToLog is the only place that raises WriteToLog, while every progress message in
        /// this class goes to WriteToServerLog.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;
        #endregion

        #region Fields

        private string UserName;
        private string PassWord;
        private Rebex.Net.Pop3 pop3;
        private string Server;
        private bool useSsl;
        private int port;
        /// <summary>
        /// This is the per-operation timeout set on the client in Connection. RetrieveMessage also
        /// derives its overall download limit from it.
        /// </summary>
        const int DefaultPop3Timeout = 120000;

        #endregion

        #region Properties

        /// <summary>
        /// When false, GetUnreadMessages only lists message info, and downloading is left to
        /// separate DownloadMessage calls.
        /// </summary>
        public bool AutoDownloadMessages { get; set; } = true;

        #endregion

        #region Public methods

        /// <summary>
        /// A failure in either connecting or logging in is rethrown as a plain Exception. It
        /// carries only the inner message, after a fixed prefix.
        /// </summary>
        public void Connect()
        {
            try
            {
                // Connection
                Connection();

                // Authentication
                Authenticate();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Cannot connect to the POP3 server. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Walks the server list from its last entry backwards and stops after count entries. With
        /// 5 messages and count 2, it takes list positions 4 and 3, and hasNewMessages is true
        /// because 5 - 2 &gt; 0. Each entry is marked to download and, with AutoDownloadMessages
        /// on, downloaded at once. No deletion happens here; entries are only flagged.
        /// </summary>
        public EmailHelper.MessageInfoCollection GetUnreadMessages(int count, bool deleteFromServer, out bool hasNewMessages)
        {
            var ret = new EmailHelper.MessageInfoCollection();

            // Get the list of messages
            var pop3MessageCollection = pop3.GetMessageList();

            int totalCount = pop3MessageCollection.Count;
            hasNewMessages = pop3MessageCollection.Count - count > 0;
            OnWriteToServerLog(string.Format("Total {0} messages on the POP3 server", totalCount));
    
            if (totalCount == 0)
            {
                return ret;
            }

            // Get last 'count' messages
            for (int i = 0, j = pop3MessageCollection.Count - 1; j >= 0 && i < count; j--, i++)
            {
                // Get message info
                var messageInfoPop3 = new MessageInfoPop3(pop3.GetMessageInfo(pop3MessageCollection[j].SequenceNumber, Rebex.Net.Pop3ListFields.Fast));
                messageInfoPop3.MarkToDownload();
                ret.Add(messageInfoPop3);

                if(AutoDownloadMessages)
                    DownloadMessage(messageInfoPop3, deleteFromServer);
            }

            return ret;
        }

        /// <summary>
        /// Issues a delete for each entry flagged NeedDelete, going from the last entry to the
        /// first. DownloadMessage sets that flag when markForDelete is true.
        /// </summary>
        public void DeleteMessages(EmailHelper.MessageInfoCollection messageInfos)
        {
            if (messageInfos.Count == 0)
                return;

            for (int i = messageInfos.Count - 1; i >= 0; i--)
            {
                if (messageInfos[i].NeedDelete)
                    DeleteMessage(messageInfos[i]);
            }
        }

        /// <summary>
        /// In POP3, messages deleted during a session are removed only when it closes. The rollback
        /// flag, passed straight to the client, therefore decides whether deletions from
        /// DeleteMessages take effect.
        /// </summary>
        public void Disconnect(bool rollback)
        {
            OnWriteToServerLog(string.Format("Disconnecting from the POP3 server (rollback={0})...", rollback));
            pop3.Disconnect(rollback);
        }

        #endregion

        #region Super Impotant Methods


        /// <summary>
        /// Creates a fresh client on each call. Since allowUntrusted is false, an SSL connection
        /// uses implicit TLS from the start and checks the server certificate against the host name
        /// with the default verifier. If the server asks for a client certificate, one is looked up
        /// in the certificate store.
        /// </summary>
        private void Connection()
        {
            bool allowUntrusted = false;
            pop3 = new Rebex.Net.Pop3();
            pop3.Timeout = DefaultPop3Timeout;

            OnWriteToServerLog(string.Format("Connecting to the POP3 server {0}:{1} (SSL={2})...", this.Server, this.port, useSsl));

            if (useSsl)
            {
                pop3.Settings.SslServerName = this.Server;
                if (allowUntrusted)
                    pop3.Settings.SslServerCertificateVerifier = CertificateVerifier.AcceptAll;
                else
                    pop3.Settings.SslServerCertificateVerifier = CertificateVerifier.Default;

                pop3.Settings.SslClientCertificateRequestHandler = CertificateRequestHandler.StoreSearch;
                pop3.Connect(this.Server, this.port, Rebex.Net.SslMode.Implicit);
            }
            else
            {
                pop3.Connect(this.Server, this.port);
            }
        }

        /// <summary>
        /// A username with exactly three '@' signs is read as login, client id and tenant id. For
        /// example, "a@b@c@d" gives login "a@b", client id c and tenant id d. The stored password
        /// then serves as the client secret for the OAuth 2.0 token. Any other username logs in
        /// with the clear-text password method.
        /// </summary>
        private void Authenticate()
        {
            string[] passToCheckOAuth2 = UserName.Split('@');
            //если имя пользователя из 4 частей - авторизация по OAuth2 через Bearer Token
            if (passToCheckOAuth2.Length - 1 == 3)
            {
                string[] parsedUsername = UserName.Split('@');
                string login = parsedUsername[0] + "@" + parsedUsername[1];
                string clientId = parsedUsername[2];
                string tenantId = parsedUsername[3];

                string adToken = GetOffice365AccessToken(clientId, tenantId, PassWord);
                
                OnWriteToServerLog(string.Format("Authenticating on the POP3 server (OAuth2 Login: {0}, ClientID: {1}, TenantID: {2})", login, clientId, tenantId));

                pop3.Login(login, adToken, Rebex.Net.Pop3Authentication.OAuth20);
            }

            else
            {
                OnWriteToServerLog(string.Format("Authenticating on the POP3 server (UserName={0})...", this.UserName));

                pop3.Login(this.UserName, this.PassWord, Rebex.Net.Pop3Authentication.Clear);
            }
        }

        /// <summary>
        /// Skips entries not marked to download. The whole message is fetched into memory and
        /// parsed by EmailHelper.ParseMessage. Its properties are copied into messageInfo, which is
        /// then marked downloaded and, if requested, marked for deletion.
        /// </summary>
        public void DownloadMessage(EmailHelper.MessageInfo messageInfo, bool markForDelete)
        {
            if (!messageInfo.NeedDownload)
                return;

            OnWriteToServerLog(string.Format("Downloading message {0}...", messageInfo.SequenceNumber));

            var ms = new MemoryStream();

            // retrieve message and save it to MemoryStream
            var length = RetrieveMessage(messageInfo.SequenceNumber, ms);

            // parse message
            MailMessage parsedMessage = EmailHelper.ParseMessage(ms);

            // fill messageInfo
            messageInfo.ExtractProperies(parsedMessage);
            messageInfo.MarkDownloaded();
            if (markForDelete)
                messageInfo.MarkToDelete();

            OnWriteToServerLog(string.Format("Message {0} has been downloaded (Size: {1} bytes; Sender: {2}; Recipients: {3}; Subject: {4}); Body length: {5}.",
               messageInfo.SequenceNumber,
               length,
               messageInfo.Sender,
               messageInfo.Recipients,
               messageInfo.Subject,
               (messageInfo.BodyHtml == null ? 0 : messageInfo.BodyHtml.Length)));
        }

        /// <summary>
        /// Starts an asynchronous fetch and polls it every 500 ms, aborting the client with a
        /// TimeoutException once the limit passes. The limit is the client Timeout times 2880. With
        /// the default 120000, that is 345,600,000 ms, about 96 hours.
        /// </summary>
        private long RetrieveMessage(int sequenceNumber, Stream destinationStream)
        {
            // retrieve message and save it to MemoryStream
            var result = pop3.BeginGetMessage(sequenceNumber, destinationStream, null, null);
            DateTime start = DateTime.Now;
            int timeout = pop3.Timeout * 16 * 60 * 3;
            while (!result.IsCompleted)
            {
                if ((DateTime.Now - start).TotalMilliseconds > timeout)
                {
                    pop3.Abort();
                    throw new TimeoutException("Timeout expired");
                }
                Thread.Sleep(500);
            }
            var length = pop3.EndGetMessage(result);
            return length;
        }

        /// <summary>
        /// Ignores entries without NeedDelete. The server delete is issued before the entry is
        /// marked deleted, so a failing call leaves the entry flagged.
        /// </summary>
        private void DeleteMessage(EmailHelper.MessageInfo messageInfo)
        {
            if (messageInfo.NeedDelete == false)
                return;

            OnWriteToServerLog(string.Format("Deleting message {0}...", messageInfo.SequenceNumber));
            pop3.Delete(messageInfo.SequenceNumber);
            OnWriteToServerLog(string.Format("Message {0} has been deleted.", messageInfo.SequenceNumber));
            messageInfo.MarkDeleted();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected void OnWriteToLog(string message)
        {
            if (WriteToLog != null)
            {
                WriteToLog(this, new WriteToLogEventArgs(message));
            }
        }

        protected void OnWriteToServerLog(string message)
        {
            if (WriteToServerLog != null)
            {
                WriteToServerLog(this, new WriteToLogEventArgs(message));
            }
        }

        #endregion

        #region OAuth Support
        public delegate void LogToHistory(string message);

        /// <summary>
        /// Maps the JSON fields of the token response. ToString leaves the access token out, so the
        /// parsed-response log line does not contain it.
        /// </summary>
        public sealed class BearerToken
        {
            [JsonProperty(PropertyName = "access_token")]
            public string AccessToken { get; set; }

            [JsonProperty(PropertyName = "token_type")]
            public string TokenType { get; set; }

            [JsonProperty(PropertyName = "expires_in")]
            public int ExpiresIn { get; set; }

            [JsonProperty(PropertyName = "ext_expires_in")]
            public int ExtExpiresIn { get; set; }

            public override string ToString()
            {
                return "Token type: " + TokenType + ", Expires in: " + ExpiresIn;
            }
        }

        /// <summary>
        ///  Метод который пытается авторизоваться в офис 365 и получить Bearer token для получения почты по протоколу POP3
        /// </summary>
        protected string GetOffice365AccessToken(string clientId, string tenantId, string clientSecret)
        {
            string responseToken = "";
            // Client-credentials grant: the app proves itself with its client id and secret, and
            // the scope asks for the mail service's default permissions. No user password is sent.
            var collection = new System.Collections.Specialized.NameValueCollection {
                {"client_id", clientId},
                {"client_secret", clientSecret},
                {"grant_type", "client_credentials"},
                {"scope", "https://outlook.office365.com/.default"}  //office 365 email - нужное!!!
            };

            // The base comes from the Office365LoginUrl app setting when present, otherwise from
            // the public sign-in host. The tenant id and the v2.0 token path follow it.
            string uri = (ConfigurationManager.AppSettings["Office365LoginUrl"] ?? "https://login.microsoftonline.com/") + tenantId + "/oauth2/v2.0/token";

            OnWriteToServerLog("[GetOffice365AccessToken] Sending request...");

            using (var client = new WebClient()) {
                try
                {
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                    byte[] response = client.UploadValues(uri, "POST", collection);
                    string stringResponse = Encoding.UTF8.GetString(response);
                    
                    try
                    {
                        // A parse failure is thrown inside the outer try, so the general catch
                        // below wraps it again. The caller then sees the "Exception:" prefix
                        // around the parse message.
                        var jToken = JsonConvert.DeserializeObject<BearerToken>(stringResponse);
                        OnWriteToServerLog(String.Format("[GetOffice365AccessToken] Parsed response: {0}", jToken.ToString()));
                        responseToken = jToken.AccessToken;
                    }
                    catch (Exception)
                    {
                        throw new Exception("[GetOffice365AccessToken] Error parsing response: " + stringResponse);
                    }

                }
                catch (WebException ex)
                {
                    // For an HTTP error reply, the response body becomes the exception text.
                    using (var stream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        string responseError = stream.ReadToEnd();

                        throw new Exception("[GetOffice365AccessToken] WebException: " + responseError);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("[GetOffice365AccessToken] Exception: " + ex.ToString()); 
                }
            }
            return responseToken;
        }
        
        #endregion

        /// <summary>
        /// Keeps the client's message info and copies its sequence number and size into the shared
        /// MessageInfo fields that the download and delete methods use.
        /// </summary>
        public class MessageInfoPop3 : EmailHelper.MessageInfo
        {
            public readonly Rebex.Net.Pop3MessageInfo Pop3Info;

            public MessageInfoPop3(Pop3MessageInfo pop3MessageInfo)
            {
                Pop3Info = pop3MessageInfo;

                this.SequenceNumber = pop3MessageInfo.SequenceNumber;
                this.Length = pop3MessageInfo.Length;
            }
        }
    }
}
