using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BigMassMailer
{
	// Starts the SMTP stand-in in stubs/ for the Moved settings, on port 2587, storing mail in a Maildir
	public class SmtpServer : IDisposable
	{
		public string Maildir = Path.Combine(Path.GetTempPath(), "mailer-tests-" + Guid.NewGuid());
		Process Server;

		public SmtpServer()
		{
			Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Mails"));
			string Settings = Path.Combine(Application.StartupPath, "Settings", "Moved.stt");
			File.WriteAllText(Settings, "sender@localhost\nsecret\nlocalhost\n2587\n");
			string Script = Path.Combine(Application.StartupPath, "..", "..", "..", "..", "stubs", "smtp_server.py");
			ProcessStartInfo Start = new ProcessStartInfo("/usr/bin/python3", "\"" + Script + "\" \"" + Settings + "\" \"" + Maildir + "\"");
			Start.UseShellExecute = false;
			Start.RedirectStandardOutput = true;
			Server = Process.Start(Start);
			//the server says when it listens
			Server.StandardOutput.ReadLine();
		}

		public void Dispose()
		{
			Server.Kill();
		}
	}

	public class MailerTests : IClassFixture<SmtpServer>
	{
		SmtpServer Smtp;
		Mailer Window = new Mailer();

		public MailerTests(SmtpServer Smtp)
		{
			this.Smtp = Smtp;
			Window.Show();
		}

		// Clicks a button and closes each dialog it shows, giving back their captions
		static List<string> Click(Button Target)
		{
			List<string> Captions = new List<string>();
			Timer Closer = new Timer();
			Closer.Interval = 100;
			Closer.Tick += (s, e) =>
			{
				foreach (Form Open in Application.OpenForms.Cast<Form>().ToList())
				{
					if (!(Open is Mailer) && Open.Visible)
					{
						Captions.Add(Open.Text);
						Open.Close();
					}
				}
			};
			Closer.Start();
			Target.PerformClick();
			Closer.Stop();
			return Captions;
		}

		// Takes the messages that arrived since the last call
		List<string> Received()
		{
			string New = Path.Combine(Smtp.Maildir, "new");
			List<string> Messages = new List<string>();
			foreach (string File in Directory.GetFiles(New))
			{
				Messages.Add(System.IO.File.ReadAllText(File));
				System.IO.File.Delete(File);
			}
			return Messages;
		}

		[Fact]
		public void SaveWritesMessageAndRefusesSameSubject()
		{
			string Subject = "Saved " + Guid.NewGuid().ToString("N");
			string Path = Application.StartupPath + "/Mails/" + Subject + ".xml";
			Window.SubjectBox.Text = Subject;
			Window.BodyBox.Text = "<p>Hello</p>";
			Assert.Equal(new[] { "Information" }, Click(Window.SaveButton));
			XmlDocument Saved = new XmlDocument();
			Saved.Load(Path);
			Assert.Equal(Subject, Saved.SelectSingleNode("/Mail/Message/Subject").InnerText);
			Assert.Equal("<p>Hello</p>", Saved.SelectSingleNode("/Mail/Message/Body").InnerText);
			string Before = File.ReadAllText(Path);
			Window.BodyBox.Text = "<p>Other</p>";
			Assert.Equal(new[] { "Error" }, Click(Window.SaveButton));
			Assert.Equal(Before, File.ReadAllText(Path));
		}

		// The message's text with each base64 part decoded
		static string Decoded(string Raw)
		{
			string Text = Raw;
			foreach (string Part in Raw.Replace("\r", "").Split(new[] { "\n\n" }, StringSplitOptions.None))
			{
				try
				{
					Text += Encoding.UTF8.GetString(Convert.FromBase64String(Part.Replace("\n", "")));
				}
				catch (FormatException)
				{
				}
			}
			return Text;
		}

		// Saves a new message in the window, then sends it with the given boxes
		List<string> Send(string Settings, string Recipients, string Attachment)
		{
			Window.SubjectBox.Text = "Sent " + Guid.NewGuid().ToString("N");
			Window.BodyBox.Text = "<p>Hello</p>";
			Click(Window.SaveButton);
			Window.SettingsBox.Text = Settings;
			Window.MessageNameBox.Text = Window.SubjectBox.Text;
			Window.RecipientsBox.Text = Recipients;
			Window.AttachmentBox.Text = Attachment;
			return Click(Window.SendButton);
		}

		[Fact]
		public void SendDeliversSavedMessageToEachRecipient()
		{
			Assert.Empty(Send("Moved", "a@localhost\r\n\r\nb@localhost", ""));
			List<string> Messages = Received();
			Assert.Equal(2, Messages.Count);
			Assert.Single(Messages, M => M.Contains("To: a@localhost"));
			Assert.Single(Messages, M => M.Contains("To: b@localhost"));
			foreach (string M in Messages)
			{
				Assert.Contains("Subject: " + Window.SubjectBox.Text, M);
				Assert.Contains("text/html", M);
				Assert.Contains("<p>Hello</p>", Decoded(M));
			}
			Assert.StartsWith("Done", Window.StatusLabel.Text);
		}

		[Fact]
		public void SendWithAttachmentAttachesTheFile()
		{
			string Attachment = Path.Combine(Smtp.Maildir, "notes.txt");
			File.WriteAllText(Attachment, "attached notes");
			Assert.Empty(Send("Moved", "a@localhost\r\nb@localhost", Attachment));
			List<string> Messages = Received();
			Assert.Equal(2, Messages.Count);
			foreach (string M in Messages)
			{
				Assert.Contains("filename=notes.txt", M);
				Assert.Contains("attached notes", Decoded(M));
				Assert.Contains("<p>Hello</p>", Decoded(M));
			}
		}

		[Fact]
		public void MalformedRecipientStopsTheWholeSend()
		{
			Assert.Equal(new[] { "Error" }, Send("Moved", "a@localhost\r\nnot an address\r\nb@localhost", ""));
			Assert.Empty(Received());
		}

		[Fact]
		public void WrongPasswordShowsSendError()
		{
			File.WriteAllText(Path.Combine(Application.StartupPath, "Settings", "Wrong.stt"), "sender@localhost\nwrong\nlocalhost\n2587\n");
			Assert.Equal(new[] { "Error" }, Send("Wrong", "a@localhost", ""));
			Assert.Empty(Received());
		}
	}
}
