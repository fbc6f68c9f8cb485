// Stand-in for Rebex.Net.Pop3 (Rebex is paid and not to be used): a POP3 client, handing on to MailKit's Pop3Client.
// Messages are numbered from 1 (sequence numbers) as POP3 does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Pop3;
using MailKit.Security;

namespace Rebex.Net
{
    public class Pop3
    {
        private readonly Pop3Client client = new Pop3Client();
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        public Pop3()
        {
            Settings = new Pop3Settings();
        }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout
        {
            get { return client.Timeout; }
            set { client.Timeout = value; }
        }

        public Pop3Settings Settings { get; private set; }

        public void Connect(string serverName, int serverPort)
        {
            client.Connect(serverName, serverPort, SecureSocketOptions.None);
        }

        public void Connect(string serverName, int serverPort, SslMode security)
        {
            if (Settings.SslServerCertificateVerifier == CertificateVerifier.AcceptAll)
                client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            // Any mode but Implicit becomes STARTTLS, so SslMode.None still asks for TLS, where
            // Rebex connects without it; SslServerName is used as the host to connect to, where
            // Rebex only checks the certificate's name against it.
            client.Connect(Settings.SslServerName ?? serverName, serverPort, security == SslMode.Implicit ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls);
        }

        public void Login(string userName, string password, Pop3Authentication method)
        {
            if (method == Pop3Authentication.OAuth20)
                client.Authenticate(new SaslMechanismOAuth2(userName, password));
            else
                client.Authenticate(userName, password);
        }

        public IList<Pop3MessageInfo> GetMessageList()
        {
            return Enumerable.Range(1, client.Count).Select(n => new Pop3MessageInfo(n, -1)).ToList();
        }

        public Pop3MessageInfo GetMessageInfo(int sequenceNumber, Pop3ListFields fields)
        {
            // The fields argument is ignored and only the length is filled in, where Rebex fills
            // in the fields asked for.
            return new Pop3MessageInfo(sequenceNumber, client.GetMessageSize(sequenceNumber - 1));
        }

        /// <summary>
        /// Starts copying the message into the stream; EndGetMessage gives its length.
        /// </summary>
        public IAsyncResult BeginGetMessage(int sequenceNumber, Stream outputStream, AsyncCallback callback, object state)
        {
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            var task = Task.Run(() =>
            {
                using (var message = client.GetStream(sequenceNumber - 1, false, token))
                {
                    var start = outputStream.Position;
                    message.CopyTo(outputStream);
                    return outputStream.Position - start;
                }
            });
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public long EndGetMessage(IAsyncResult asyncResult)
        {
            return ((Task<long>)asyncResult).GetAwaiter().GetResult();
        }

        public void Abort()
        {
            cancellation.Cancel();
        }

        public void Delete(int sequenceNumber)
        {
            client.DeleteMessage(sequenceNumber - 1);
        }

        /// <summary>
        /// Ends the session; with rollback the messages marked for deletion are kept.
        /// </summary>
        public void Disconnect(bool rollback)
        {
            if (rollback)
                client.Reset();
            client.Disconnect(true);
        }
    }
}
