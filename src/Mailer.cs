using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BigMassMailer
{
	// The main window: saves a message, then sends a saved one to a list of recipients
	internal class Mailer : Form
	{
		MailManager Manager = new MailManager();
		TableLayoutPanel Table = new TableLayoutPanel();
		internal TextBox SettingsBox = new TextBox();
		internal TextBox SubjectBox = new TextBox();
		internal TextBox BodyBox = new TextBox();
		internal Button SaveButton = new Button();
		internal TextBox MessageNameBox = new TextBox();
		internal TextBox RecipientsBox = new TextBox();
		internal TextBox AttachmentBox = new TextBox();
		internal Button SendButton = new Button();
		internal Label StatusLabel = new Label();

		public Mailer()
		{
			Text = "Mailer";
			ClientSize = new Size(500, 560);
			Table.Dock = DockStyle.Fill;
			Table.ColumnCount = 2;
			Table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			//the body is HTML, the recipients are one address a line
			foreach (TextBox Box in new TextBox[] { BodyBox, RecipientsBox })
			{
				Box.Multiline = true;
				Box.AcceptsReturn = true;
				Box.ScrollBars = ScrollBars.Vertical;
				Box.Height = 140;
			}
			SaveButton.Text = "Save message";
			SaveButton.AutoSize = true;
			SaveButton.Click += SaveClick;
			SendButton.Text = "Send";
			SendButton.Click += SendClick;
			StatusLabel.AutoSize = true;
			AddRow("Settings", SettingsBox);
			AddRow("Subject", SubjectBox);
			AddRow("Body", BodyBox);
			AddRow("", SaveButton);
			AddRow("Message", MessageNameBox);
			AddRow("Recipients", RecipientsBox);
			AddRow("Attachment", AttachmentBox);
			AddRow("", SendButton);
			AddRow("", StatusLabel);
			Controls.Add(Table);
		}

		void AddRow(string Name, Control Box)
		{
			Label Caption = new Label();
			Caption.Text = Name;
			Caption.AutoSize = true;
			Table.Controls.Add(Caption);
			if (Box is TextBox)
			{
				Box.Dock = DockStyle.Fill;
			}
			Table.Controls.Add(Box);
		}

		void SaveClick(object sender, EventArgs e)
		{
			Manager.SaveXMLPlainMessage(SubjectBox.Text, BodyBox.Text);
		}

		void SendClick(object sender, EventArgs e)
		{
			List<string> Recipients = new List<string>();
			foreach (string Line in RecipientsBox.Lines)
			{
				if (Line.Trim() != "")
				{
					Recipients.Add(Line.Trim());
				}
			}
			//every address is checked first, each bad one shows its own dialog
			bool Valid = true;
			foreach (string Recipient in Recipients)
			{
				if (!Manager.ParseAddress(Recipient))
				{
					Valid = false;
				}
			}
			if (!Valid)
			{
				return;
			}
			Manager.SetSettings(SettingsBox.Text);
			Manager.SetMessage(MessageNameBox.Text);
			foreach (string Recipient in Recipients)
			{
				StatusLabel.Text = "Sending to " + Recipient;
				StatusLabel.Refresh();
				if (AttachmentBox.Text == "")
				{
					Manager.SendPlainMessage(Recipient);
				}
				else
				{
					Manager.sendWithAttach(Recipient, AttachmentBox.Text);
				}
			}
			StatusLabel.Text = "Done: " + Recipients.Count + " recipients";
		}
	}
}
