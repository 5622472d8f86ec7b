/*
 * Builds one HTML message from the configured sender to a single recipient and sends it over a new
 * SMTP connection on each call.
 */
using Identity.Application.Helper;
using Identity.Application.IServices;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;
using MimeKit.Text;

namespace Identity.Application.Services
{
    /// <summary>
    /// Sends HTML mail over SMTP with the "Email" settings; signs in only when a user name is set.
    /// </summary>
    internal class EmailService : IEmailService
    {
        private readonly EmailSettings _settings;

        public EmailService(IOptions<EmailSettings> settings)
        {
            _settings = settings.Value;
        }

        public async Task SendAsync(string toAddress, string subject, string body, CancellationToken ct = default)
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(_settings.SenderName, _settings.SenderAddress));
            // MailboxAddress.Parse throws on a malformed address, before any connection is opened.
            message.To.Add(MailboxAddress.Parse(toAddress));
            message.Subject = subject;
            message.Body = new TextPart(TextFormat.Html) { Text = body };

            using var client = new SmtpClient();
            // SecureSocketOptions.Auto lets MailKit decide on TLS from the port and what the
            // server offers.
            await client.ConnectAsync(_settings.SmtpHost, _settings.SmtpPort, SecureSocketOptions.Auto, ct);
            if (!string.IsNullOrEmpty(_settings.Username))
                await client.AuthenticateAsync(_settings.Username, _settings.Password, ct);
            await client.SendAsync(message, ct);
            // Passing true sends QUIT before closing; if an earlier step throws, the using still
            // disposes the client.
            await client.DisconnectAsync(true, ct);
        }
    }
}
