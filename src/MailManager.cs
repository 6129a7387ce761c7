/*
 * Sends HTML mail to one receiver at a time, using settings and message text held in private
 * fields. SetSettings fills the sender, login and server from a settings file, and SetMessage
 * fills the subject and body from a saved XML message, so both must run before either send method.
 * SaveXMLPlainMessage writes the files that SetMessage reads. Failures are shown in dialogs rather
 * than thrown, except those raised before a send's try block.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Windows.Forms;
using System.Xml;

namespace BigMassMailer
{
	internal class MailManager
	{
		string Title, Message; //Title is allways the email's subject
		/// <summary>
		/// These fields start null or zero and are set only by SetSettings; Username is always the
		/// sender address read from the settings file.
		/// </summary>
		string SenderAdrress, STMP;
		string Username,Password;
		int STMPPort;

		public void SendPlainMessage(string Reciver)
		{
			//create the new instance of class mailmessage
			MailMessage MyMessage = new MailMessage();
			//Set the To property
			MyMessage.To.Add(Reciver);
			//Set the from property
			MyMessage.From = new MailAddress(SenderAdrress);
			//Set the mail subject
			MyMessage.Subject = Title;
			//Set the the body of the mail
			MyMessage.Body = Message;
			//Enconding the subject with utf8 in order to use any language character
			MyMessage.SubjectEncoding = System.Text.Encoding.UTF8;
			//Encoding the body with utf8 in order to use any language character
			MyMessage.BodyEncoding = System.Text.Encoding.UTF8;
			//Declare the mail as Html type
			MyMessage.IsBodyHtml = true;
			//Creating the SMTP Client
			SmtpClient smtp=new SmtpClient();
			smtp.Credentials= new System.Net.NetworkCredential(Username, Password);
			//The smtp port
			smtp.Port = STMPPort;
			//The smtp server
			smtp.Host = STMP;
			//Asking for the connection to be crypted by ssl
			smtp.EnableSsl = true;
			//try the connection
			try
			{
				// A send failure, such as a refused login or an unreachable host, ends in the
				// dialog below and the method returns normally, so the caller can't tell success
				// from failure.
				smtp.Send(MyMessage);
			}
			//Show the Exception for debugging porpouses
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.ToString(),"Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
		/// <summary>
		/// Same steps as SendPlainMessage plus one file attachment; a missing or unreadable path
		/// throws when the Attachment is built, before the try.
		/// </summary>
		public void sendWithAttach(string Reciver, string path)
		{
			//create the new instance of class mailmessage
			MailMessage MyMessage = new MailMessage();
			//Set the To property
			MyMessage.To.Add(Reciver);
			//Set the from property
			MyMessage.From = new MailAddress(SenderAdrress);
			//Set the mail subject
			MyMessage.Subject = Title;
			//Enconding the subject with utf8 in order to use any language character
			MyMessage.SubjectEncoding = System.Text.Encoding.UTF8;
			//Set the the body of the mail
			MyMessage.Body = Message;
			//creating the attahment
			Attachment attach=new Attachment(path);
			//adding the attachment
			MyMessage.Attachments.Add(attach);
			//Encoding the body with utf8 in order to use any language character
			MyMessage.BodyEncoding = System.Text.Encoding.UTF8;
			//Declare the mail as Html type
			MyMessage.IsBodyHtml = true;
			//Creating the SMTP Client
			SmtpClient smtp=new SmtpClient();
			smtp.Credentials=new System.Net.NetworkCredential(Username, Password);
			//The smtp port
			smtp.Port = STMPPort;
			//The smtp server
			smtp.Host = STMP;
			//Asking for the connection to be crypted by ssl
			smtp.EnableSsl = true;
			//try the connection
			try
			{
				smtp.Send(MyMessage);
			}
			//Show the Exception for debugging porpouses
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.ToString(),"Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			//release the attached file
			MyMessage.Dispose();
		}
		public void SetSettings(string SettingsName)
		{
			//try reading the settings file
			try
			{
				//create the text reader and read the settings line by line
				String FilePath=Application.StartupPath+@"\Settings\"+SettingsName+".stt";
				// The file holds four lines in order: sender address, password, server host and
				// port. A missing file or a non-numeric port lands in the catch, and fields read
				// before the failure stay set.
				using(TextReader tr= new StreamReader(FilePath))
				{
					SenderAdrress=tr.ReadLine();
					Username = SenderAdrress;
					Password=tr.ReadLine();
					STMP=tr.ReadLine();
					STMPPort= Convert.ToInt32(tr.ReadLine());
					tr.Close();
				}

			}
			//if there is an exception while reading show the message to the user
			catch(Exception )
			{
				System.Windows.Forms.MessageBox.Show("Error while loading settings","Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		public void SetMessage(string MessageName)
		{
			//try to read the xml file
			try
			{
				String FilePath= Application.StartupPath+@"\Mails\"+MessageName+".xml";
				using(XmlTextReader xmlr=new XmlTextReader(FilePath))
				{
					// With no resolver, the reader loads no external DTD or entity the file refers to.
					xmlr.XmlResolver = null;
					// Count alternates between 0 and 1, so text nodes are taken in pairs. For Mail >
					// Message > Subject "Hi", Body "Text", Title becomes Hi and Message becomes Text;
					// with several Message elements, the last pair wins.
					int Count =0;
					while (xmlr.Read()) 
					{ 
						switch (xmlr.NodeType) 
						{ 
							case XmlNodeType.Text: 
								if(Count==0)
								{
									Title=xmlr.Value;	 
									Count++;
								}
								else if(Count==1)
								{
									Message=xmlr.Value;		
									Count--;
								}
								break; 
						} 
					} 
					xmlr.Close();
				}
			}
			//if there is an error while reading show the message
			catch(Exception)
			{
				System.Windows.Forms.MessageBox.Show("Error while reading email message","Error",MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		public bool ParseAddress(string address)
		{
			//check for a valid email adrres
			try
			{
				// The MailAddress constructor throws for a malformed string, which is the whole
				// check; the instance is discarded.
				new MailAddress(address);
				return true;
			}
			catch(Exception )
			{
				System.Windows.Forms.MessageBox.Show("Invalid email address: "+address +Environment.NewLine+"format must be someone@someplace.(com|net|...)"+Environment.NewLine+"This will cause the program to crash when sending, fix it.","Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			return false;
		}
		//Save the email message into xml
		public void SaveXMLPlainMessage(string Subject, string Body)
		{
			//try writing to the xml folder
			try
			{
				//soer the path
				String Path="";
				XmlDocument xmlDoc = new System.Xml.XmlDocument();
				//check if the file exists
				if(!File.Exists(Application.StartupPath+@"\Mails\"+Subject+".xml"))
				{
					//if it doesnt create it
					Path=Application.StartupPath+@"\Mails\"+Subject+".xml";
					XmlTextWriter writer=new System.Xml.XmlTextWriter(Path,System.Text.Encoding.UTF8);
					writer.Formatting=System.Xml.Formatting.Indented;
					// Write the Xml declaration. 
					writer.WriteProcessingInstruction("xml","version='1.0' encoding='UTF-8'");
					// Create the root element.
					writer.WriteStartElement("Mail");
					// Closing the writer ends the open Mail element, leaving only the declaration
					// and an empty root, which the document then loads and fills.
					writer.Close();
					xmlDoc.Load(Path);
				}
				else
				{
					//if it does exits  show an error
					System.Windows.Forms.MessageBox.Show("There is allready a message with that subject","Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return;
				}
				//create the new nodes and its child nodes
				XmlNode root=xmlDoc.DocumentElement;
				XmlElement messageElement;
				XmlElement subjectElement;
				XmlElement bodyElement;

				XmlText subjectText;
				XmlText bodyText;
				//create de subject tags, body
				messageElement=xmlDoc.CreateElement("Message");
				subjectElement=xmlDoc.CreateElement("Subject");
				bodyElement=xmlDoc.CreateElement("Body");
				
				subjectText = xmlDoc.CreateTextNode("mail");
				bodyText = xmlDoc.CreateTextNode("body");
				//add the new nodes and its child
				root.AppendChild(messageElement);
				messageElement.AppendChild(subjectElement);
				messageElement.AppendChild(bodyElement);
				subjectElement.AppendChild(subjectText);
				bodyElement.AppendChild(bodyText);
				//its time to save
				subjectText.Value=Subject;
				bodyText.Value=Body;
				// The saved shape, Mail > Message > Subject, Body, is what SetMessage reads as a
				// Title and Message pair.
				xmlDoc.Save(Path);
			}
			//if an error ocurrs while saving show th error message
			catch(Exception )
			{
				System.Windows.Forms.MessageBox.Show("Error while saving message","Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			//show the succes message
			System.Windows.Forms.MessageBox.Show("Message successfully saved, now you can send it","Information",MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
