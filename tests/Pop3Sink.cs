/*
 * Runs a minimal POP3 server on a loopback port for tests. The constructor binds the listener to a
 * free port, and a background loop hands each accepted connection to Serve on its own task. Serve
 * reads one command per line, answers from the shared Messages list, and records DELE numbers for
 * that connection only. Only QUIT removes those messages from Messages, so a session that drops
 * without QUIT deletes nothing. All sessions share Messages, OAuth and User without locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using StandIns.WebServices;

namespace FenmeBex.Tests
{
    /// <summary>
    /// A POP3 server on 127.0.0.1 holding the given messages; the messages deleted in a session are gone after its QUIT.
    /// With OAuth it offers SASL XOAUTH2 and takes only access tokens of the Microsoft sign-in stand-in.
    /// </summary>
    public sealed class Pop3Sink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, which Server reads back.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public Pop3Sink(params string[] messages)
        {
            Messages = messages.ToList();
            listener.Start();
            // Accept is started without being awaited, so the constructor returns as soon as the
            // listener is bound.
            Task.Run(Accept);
        }

        public string Server => "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

        public List<string> Messages { get; }

        public bool OAuth { get; set; }

        /// <summary>
        /// The user of the last XOAUTH2 login that was taken.
        /// </summary>
        public string User { get; private set; }

        private async Task Accept()
        {
            try
            {
                // The loop ends only when AcceptTcpClientAsync throws, as it does once Dispose
                // stops the listener; the catch swallows that so shutdown is quiet.
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("+OK ready");
                var deleted = new HashSet<int>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var words = line.Split(' ');
                    // The second word parsed as an int, or 0 if there is none or it is not
                    // numeric: "RETR 2" gives 2, "STAT" gives 0.
                    var number = words.Length > 1 && int.TryParse(words[1], out var n) ? n : 0;
                    switch (words[0].ToUpperInvariant())
                    {
                        // Advertises SASL XOAUTH2 only when OAuth is set, USER otherwise; the lone
                        // dot ends the multi-line reply.
                        case "CAPA": writer.Write("+OK\r\n" + (OAuth ? "SASL XOAUTH2" : "USER") + "\r\nUIDL\r\n.\r\n"); break;
                        case "AUTH":
                            // With only "AUTH XOAUTH2", the "+ " continuation asks for the base64
                            // login on the next line; otherwise it is taken from the third word.
                            if (words.Length < 3)
                                writer.WriteLine("+ ");
                            // The decoded XOAUTH2 string is split on \x01, giving "user=..." in
                            // login[0] and "auth=Bearer ..." in login[1].
                            var login = Encoding.ASCII.GetString(Convert.FromBase64String(words.Length < 3 ? reader.ReadLine() : words[2])).Split('\x01');
                            var taken = OAuth && login[1].StartsWith("auth=Bearer ") && MicrosoftIdentityPlatform.Issued(login[1].Substring(12));
                            // Substring(5) removes "user="; a refused login leaves User as it was.
                            User = taken ? login[0].Substring(5) : User;
                            writer.WriteLine(taken ? "+OK" : "-ERR Authentication failed.");
                            break;
                        case "STAT": writer.WriteLine("+OK " + Messages.Count + " " + Messages.Sum(m => m.Length)); break;
                        case "LIST": writer.WriteLine("+OK " + number + " " + Messages[number - 1].Length); break;
                        // Doubles a dot at the start of a line so the client cannot mistake it for
                        // the terminating dot line.
                        case "RETR": writer.Write("+OK\r\n" + Messages[number - 1].Replace("\r\n.", "\r\n..") + "\r\n.\r\n"); break;
                        case "DELE": deleted.Add(number); writer.WriteLine("+OK"); break;
                        case "QUIT":
                            // DELE numbers are 1-based, so the message at index i is dropped when
                            // i + 1 was deleted.
                            var kept = Messages.Where((m, i) => !deleted.Contains(i + 1)).ToList();
                            Messages.Clear();
                            Messages.AddRange(kept);
                            writer.WriteLine("+OK bye");
                            return;
                        default: writer.WriteLine("+OK"); break;
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
