// Stand-in SMTP server (Mailbox.cs) as a program: listens on 127.0.0.1 until Ctrl+C, prints each message it
// receives and writes it as an .eml file into the folder given.
//   dotnet run --project stubs/Smtp -- [--port 2525] [--dir /tmp/mail]
namespace SmtpStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 2525;
            string dir = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--dir": dir = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            using var mailbox = new Mailbox(port, dir);
            mailbox.Received += m => Console.WriteLine($"From {m.Message.From} (login {m.User}) to {m.Message.To}: {m.Message.Subject}{Environment.NewLine}{m.Message.TextBody ?? m.Message.HtmlBody}");
            Console.WriteLine("SMTP stand-in listening on 127.0.0.1:" + mailbox.Port);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
