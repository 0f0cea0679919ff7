// Stand-in for the SMTP server of a mail account (MailAccounts.MailAccountMailServer / PortNumber): an SMTP
// listener on 127.0.0.1 (the SmtpServer package speaks the protocol, MimeKit reads the messages). It accepts
// every sender, recipient and login (AUTH PLAIN/LOGIN without TLS), and keeps each message it is given, with the
// user that logged in; with a folder it also writes each message there as an .eml file.
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn
{
    /// <summary>One message as the server received it.</summary>
    public sealed class ReceivedMail
    {
        public string User { get; init; }
        public MimeMessage Message { get; init; }
    }

    public sealed class Mailbox : IDisposable
    {
        private readonly List<ReceivedMail> messages = new();
        private readonly CancellationTokenSource stop = new();
        private readonly string folder;

        public int Port { get; }
        public IReadOnlyList<ReceivedMail> Messages
        {
            get { lock (messages) return messages.ToList(); }
        }

        /// <summary>Starts listening on 127.0.0.1:port (0: a free port); folder: where to write .eml files, or null.</summary>
        public Mailbox(int port = 0, string folder = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            this.folder = folder;
            var options = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).AllowUnsecureAuthentication(true)).Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new Store(this));
            services.Add(new AnyLogin());
            _ = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
        }

        public event Action<ReceivedMail> Received;

        private async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            using var stream = new MemoryStream(buffer.ToArray());
            var mail = new ReceivedMail { User = context.Authentication.User, Message = await MimeMessage.LoadAsync(stream, cancellationToken) };
            lock (messages) messages.Add(mail);
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                await mail.Message.WriteToAsync(Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.eml"), cancellationToken);
            }
            Received?.Invoke(mail);
            return SmtpResponse.Ok;
        }

        public void Dispose() => stop.Cancel();

        // The server disposes its message store after each message, so the store is not the mailbox (whose Dispose stops the server).
        private sealed class Store(Mailbox mailbox) : MessageStore
        {
            public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
                => mailbox.SaveAsync(context, transaction, buffer, cancellationToken);
        }

        private sealed class AnyLogin : UserAuthenticator
        {
            public override Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken) => Task.FromResult(true);
        }
    }
}
