/*
 * Runs a minimal SMTP server on a loopback port that the OS picks, with a background loop that
 * accepts connections and serves each one on its own task. Addresses from RCPT lines collect in a
 * list for each connection. DATA reads the body up to a lone dot, removes dot-stuffing, parses the
 * text with MimeKit, and adds it with the collected recipients to Received. Tests call Next to
 * take messages in arrival order, and Dispose stops the listener so the accept loop can end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MimeKit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// An SMTP server on 127.0.0.1 that keeps what it is sent: each message with the recipients of its envelope.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, and Server reads the chosen port back once Start
        /// has bound the socket.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public SmtpSink()
        {
            listener.Start();
            Task.Run(Accept);
        }

        /// <summary>
        /// The value is only meaningful after the constructor has called Start, so tests read it
        /// after creating the sink.
        /// </summary>
        public string Server => "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

        public BlockingCollection<(List<string> Recipients, MimeMessage Message)> Received { get; } = new BlockingCollection<(List<string>, MimeMessage)>();

        public (List<string> Recipients, MimeMessage Message) Next()
        {
            // Waits at most ten seconds for a message, so a test whose mail was never sent fails
            // with a TimeoutException instead of hanging.
            if (!Received.TryTake(out var mail, TimeSpan.FromSeconds(10))) throw new TimeoutException("No message reached the SMTP sink.");
            return mail;
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                // Once Dispose has stopped the listener, the pending accept throws, and either of
                // the caught exceptions ends the loop quietly.
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { return; }
                // The task is not awaited, so one slow client cannot hold up the accept loop or
                // other connections.
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 sink ready");
                var recipients = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The verb is the first space-separated word in upper case, so "rcpt TO:<a@b>"
                    // is handled as "RCPT".
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    // The hyphen in "250-" marks a continuation line of the multi-line EHLO reply,
                    // and only the last line uses "250 ".
                    if (verb == "EHLO") writer.Write("250-sink\r\n250 8BITMIME\r\n");
                    else if (verb == "RCPT") { recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim(' ', '<', '>')); writer.WriteLine("250 ok"); }
                    else if (verb == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        var data = new StringBuilder();
                        // A line holding only "." ends the body. A line beginning ".." loses one
                        // dot, so "..x" is stored as ".x".
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        // The recipients gathered on this connection since the last DATA are
                        // stored with the parsed message.
                        Received.Add((recipients, MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(data.ToString())))));
                        // A new list is needed because the stored tuple keeps the old one, and the
                        // next message on the same connection must start with no recipients.
                        recipients = new List<string>();
                        writer.WriteLine("250 kept");
                    }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                    else writer.WriteLine("250 ok");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
