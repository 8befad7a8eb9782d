/*
 * Sends one alert email through an SMTP server described by an EmailSettings profile. SendEmail
 * checks the return address and server, builds a MIME message with a text body, optional HTML body
 * and attachments, then connects, optionally authenticates, sends and disconnects with MailKit.
 * Setting and address problems surface as XFriendlyException with guidance for the user, and a
 * timeout surfaces as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using MimeKit;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MailKit.Net.Smtp;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
	public static class SmtpUtil
	{
		/// <summary>
		/// Accepts the server's TLS certificate only when no policy errors were reported, so a name
		/// mismatch or untrusted chain aborts the connection.
		/// </summary>
		private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		public static async Task SendEmail(EmailSettings emailSettings, string to, string subject, string body, string htmlBody = null, IEnumerable<SmtpAttachment> attachments = null)
		{
			if (String.IsNullOrEmpty(emailSettings.ReturnAddress))
				throw new XFriendlyException("No return email address specified for this profile! Go to the My Settings screen to configure your email settings.");

			var msg = new MimeMessage();

			InternetAddress result;
			// The same parsed address serves as both From and ReplyTo.
			if (!InternetAddress.TryParse(Encoding.UTF8.GetBytes(emailSettings.ReturnAddress), out result))
				throw new XFriendlyException(String.Format("The return email address is invalid (failed to parse) - {0}. Go to the My Settings screen to correct your email settings.", emailSettings.ReturnAddress));

			if (String.IsNullOrEmpty(emailSettings.SmtpServer))
				throw new XFriendlyException("No SMTP server has been specified for this profile! Go to the My Settings screen to configure your email settings.");

			msg.From.Add(result);
			msg.ReplyTo.Add(result);

			// Recipients may be separated by semicolons or commas; one unparsable entry throws
			// before any connection is made, so nothing is sent to the others.
			to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(m => m.Trim()).ToList().ForEach(m =>
				{
					InternetAddress toResult;
					if (InternetAddress.TryParse(m, out toResult))
						msg.To.Add(toResult);
					else
						throw new XFriendlyException(String.Format("One of the email addresses speficied is invalid (failed to parse) - {0}. Go to the Add Notification screen to correct your email settings.", m));
				});

			msg.Subject = subject;
			var bb = new BodyBuilder();
			bb.TextBody = body;
			if (htmlBody != null)
			{
				bb.HtmlBody = htmlBody;
			}

			if (attachments != null)
				foreach (var attachment in attachments)
					bb.Attachments.Add(attachment.FileName, attachment.DataStream).ContentId = attachment.ContentID;

			msg.Body = bb.ToMessageBody();

			try
			{
				// One 15-second budget covers connect, authentication, send and disconnect
				// together; when it runs out the cancellation is turned into the timeout exception
				// below.
				var cancelSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));

				using (var smtp = new SmtpClient())
				{
					smtp.ServerCertificateValidationCallback = ValidateServerCertificate;
					var token = cancelSource.Token;
					// UseStartTls forces STARTTLS; otherwise MailKit picks the security mode from
					// the port.
					await smtp.ConnectAsync(emailSettings.SmtpServer, emailSettings.ServerPort, emailSettings.UseStartTls ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.Auto, token);

					// Removing XOAUTH2 keeps AuthenticateAsync from choosing an OAuth mechanism
					// when only a username and password are supplied.
					smtp.AuthenticationMechanisms.Remove("XOAUTH2");

					if (emailSettings.UseSmtpAuth)
					{
						// Throws only when both username and password are empty; either one alone
						// is passed on to the server.
						if (string.IsNullOrEmpty(emailSettings.SmtpServerUsername) && string.IsNullOrEmpty(emailSettings.SmtpServerPassword))
							throw new XFriendlyException("SMTP authentication selected, but no username or password specified. Go to the My Settings screen to correct your email settings.");

						await smtp.AuthenticateAsync(emailSettings.SmtpServerUsername, emailSettings.SmtpServerPassword, token);
					}
					await smtp.SendAsync(msg, token);
					// Disconnecting with true sends QUIT, so the server is told the session is
					// over.
					await smtp.DisconnectAsync(true, token);
				}
			}
			catch (OperationCanceledException)
			{
				throw new Exception("Alert message timed-out while attempting to send the message. Assuming message failed to send.");
			}
		}
	}
}
