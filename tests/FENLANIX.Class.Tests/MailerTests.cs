/*
 * Sends a mail through Mailer to an aiosmtpd process that stores messages in a Maildir under a
 * temporary folder. The single delivered file is then read back to check the subject, the
 * attachment and the HTML body. A second test aims Mailer at a port with no listener and expects
 * false plus an HttpError.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace FENLANIX.Class.Tests
{
	/// <summary>Mailer 寄到 Debian 的 aiosmtpd, 再從它的 Maildir 讀回</summary>
	public class MailerTests : IDisposable
	{
		private readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenlanix-mail-" + Guid.NewGuid().ToString("N"))).FullName;
		public void Dispose() { Directory.Delete(Folder, true); }

		/// <summary>
		/// Binding to port 0 makes the OS pick an unused port, which is read back and released for
		/// aiosmtpd or, in the failure test, left unused.
		/// </summary>
		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private Mailer Message(int port)
		{
			File.WriteAllText(Path.Combine(Folder, "body.htm"), "<p>第一行</p>\n<p>second</p>\n");
			File.WriteAllText(Path.Combine(Folder, "report.txt"), "report text");
			Mailer ObjMail = new Mailer(EnumSendUsing.RemoteServer, "127.0.0.1");
			ObjMail.SmtpServerPort = port;
			ObjMail.From = "from@mail.example";
			ObjMail.To = "to@mail.example";
			ObjMail.Subject = "FENLANIX report";
			ObjMail.BodyAttachment(EnumMailBodyFrom.HtmlFileBody, Path.Combine(Folder, "body.htm"));
			// Only report.txt exists among the three paths, and Attachments is expected to hold
			// just that one, so the missing and empty paths are dropped.
			ObjMail.MailAttachments(new[] { Path.Combine(Folder, "report.txt"), Path.Combine(Folder, "missing.txt"), "" });
			return ObjMail;
		}

		[Fact]
		public void SendMail_DeliversBodyAndAttachments()
		{
			int port = FreePort();
			using (System.Diagnostics.Process smtpd = SiteFixture.Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + Path.Combine(Folder, "Maildir")))
			{
				try
				{
					// aiosmtpd starts asynchronously, so sending waits until its port accepts
					// connections.
					SiteFixture.WaitPort(port);
					Mailer ObjMail = Message(port);
					Assert.Single(ObjMail.Attachments);
					Assert.True(ObjMail.SendMail());
					string[] mails = Directory.GetFiles(Path.Combine(Folder, "Maildir", "new"));
					Assert.Single(mails);
					string text = File.ReadAllText(mails[0]);
					Assert.Contains("Subject: FENLANIX report", text);
					Assert.Contains("report.txt", text);
					// The attachment is checked in its base64 transfer form rather than as plain
					// text.
					Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("report text")), text);
					Assert.Contains("<p>第一行</p>\n<p>second</p>\n", text);
					// The HTML file body is expected verbatim, with its newlines not turned into
					// <BR>.
					Assert.DoesNotContain("<BR>", text);
				}
				finally { smtpd.Kill(); }
			}
		}

		[Fact]
		public void SendMail_WithNothingListening_ReturnsFalseAndSetsHttpError()
		{
			Mailer ObjMail = Message(FreePort());
			Assert.False(ObjMail.SendMail());
			Assert.NotNull(ObjMail.HttpError);
		}
	}
}
