// Stand-in for the SMTP server EmailService sends through (System.Net.Mail.SmtpClient, EnableSsl = true, so STARTTLS).
// Listens on 127.0.0.1, offers STARTTLS with the localhost certificate (scripts/cert.sh), accepts any credentials and
// writes each message to a folder as {time}-{id}.eml. Settings: argument or environment variable, else the default:
//   [0] ISQM_SMTP_PORT          2525
//   [1] ISQM_SMTP_CERT          .run/cert/localhost.pfx (PFX path)
//   [2] ISQM_SMTP_CERT_PASSWORD isqm-local
//   [3] ISQM_SMTP_MAIL_DIR      {temp}/isqm-mail
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Stubs.Smtp
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string Setting(int index, string name, string fallback) =>
                args.Length > index ? args[index] : Environment.GetEnvironmentVariable(name) ?? fallback;

            int port = int.Parse(Setting(0, "ISQM_SMTP_PORT", "2525"));
            var certificate = X509CertificateLoader.LoadPkcs12FromFile(
                Setting(1, "ISQM_SMTP_CERT", ".run/cert/localhost.pfx"), Setting(2, "ISQM_SMTP_CERT_PASSWORD", "isqm-local"));
            string mailDir = Setting(3, "ISQM_SMTP_MAIL_DIR", Path.Combine(Path.GetTempPath(), "isqm-mail"));
            Directory.CreateDirectory(mailDir);

            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(builder => builder
                    .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                    .Certificate(certificate))
                .Build();

            var services = new ServiceProvider();
            services.Add(new DelegatingUserAuthenticator((user, password) => true));
            services.Add(new EmlMessageStore(mailDir));

            Console.WriteLine($"SMTP stand-in on 127.0.0.1:{port} (STARTTLS), mail to {mailDir}");
            await new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
        }

        private class EmlMessageStore : MessageStore
        {
            private readonly string _mailDir;

            public EmlMessageStore(string mailDir)
            {
                _mailDir = mailDir;
            }

            /// <summary>
            /// Every message is only written to disk and answered OK; nothing is relayed to its
            /// recipients.
            /// </summary>
            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                string path = Path.Combine(_mailDir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                await using var file = File.Create(path);
                foreach (var segment in buffer)
                {
                    await file.WriteAsync(segment, cancellationToken);
                }

                Console.WriteLine($"saved {path}");
                return SmtpResponse.Ok;
            }
        }
    }
}
