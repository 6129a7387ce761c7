using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace BigMassMailer
{
    class MailManager
    {
        // Settings vars
        private string Title;
        private string Message;
        private string SenderAdrress;
        private string STMP;
        private string Username;
        private string Password;
        private int STMPPort;

        /// <summary>
        /// SendPlainMessage - Sends an simple text email aso other method but without the attachment
        /// </summary>
        /// <param name="Reciver">Sets the recipent initialized in the Mailer class</param>
        public void SendPlainMessage(string Reciver)
        {
            MailMessage Mail = new MailMessage();
            // This sits outside the try, so a malformed address throws to the caller. ParseAddress
            // exists to catch that before a send run.
            Mail.To.Add(Reciver); //Label in the mailer 
            // SetSettings must run first. A null sender address makes this constructor throw, also
            // outside the try.
            Mail.From = new MailAddress(SenderAdrress);
            Mail.Subject = Title; //Setting var up there
            Mail.SubjectEncoding = Encoding.UTF8; //encodes it to UTF-8
            Mail.Body = Message;
            Mail.BodyEncoding = Encoding.UTF8;
            Mail.IsBodyHtml = true; //Email format type html, other options is text.
            //creates the client to connect to the smtp server and send the mail.
            SmtpClient Client = new SmtpClient();
            Client.Credentials = new NetworkCredential(Username, Password); //uses New NetworkCredential to set username and password.
            Client.Port = STMPPort; //getting port from settings
            Client.Host = STMP; //getting value from settings
            Client.EnableSsl = true;
            // A failed send only shows the exception text and returns normally, so a caller
            // looping over recipients goes on to the next one.
            try
            {
                Client.Send(Mail);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(),"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// SendWithAttach - Same as the method above but also sends an attachment
        /// </summary>
        /// <param name="Reciver">As method one</param>
        /// <param name="path">path to the file</param>
        public void sendWithAttach(string Reciver, string path)
        {
            MailMessage Mail = new MailMessage();
            Mail.To.Add(Reciver); 
            Mail.From = new MailAddress(SenderAdrress);
            Mail.Subject = Title; 
            Mail.SubjectEncoding = Encoding.UTF8; 
            Mail.Body = Message;
            //creates file with the path to the actual file
            Attachment Attach = new Attachment(path);
            //sets the attachment
            Mail.Attachments.Add(Attach);

            Mail.BodyEncoding = Encoding.UTF8;
            Mail.IsBodyHtml = true; 
            SmtpClient Client = new SmtpClient();
            Client.Credentials = new NetworkCredential(Username, Password);
            Client.Port = STMPPort; //getting port from settings
            Client.Host = STMP; //getting STMP from settings
            Client.EnableSsl = true;
            try
            {
                Client.Send(Mail);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Mail.Dispose(); //releases the attached file
        }
        /// <summary>
        /// SetSettings - Loads an file in the operating dir that contains the settings. (this parses the file and sets it in the right var)
        /// </summary>
        /// <param name="SettingsName">Settings Name as a string like Test, if it cant find the file popup</param>
        public void SetSettings(string SettingsName)
        {
            try
            {
                // Settings are looked up next to the executable as Settings\<name>.stt, not in the
                // current directory.
                string path = Application.StartupPath + "\\Settings\\" + SettingsName + ".stt";
                using (TextReader Reader = new StreamReader(path))
                {
                    // The .stt file holds one value per line: sender address, password, host, port. A
                    // short file gives null for the missing lines, and Convert.ToInt32(null) returns
                    // 0.
                    SenderAdrress = Reader.ReadLine(); //Stts file is like this , first row shows from address, second row shows password, third shows STMP and fourth shows STMP port.
                    Username = SenderAdrress; //Username same as the sender address.
                    Password = Reader.ReadLine();
                    STMP = Reader.ReadLine();
                    // A non-numeric port throws into the catch, but the fields read before it keep
                    // their new values.
                    STMPPort = Convert.ToInt32(Reader.ReadLine());
                    Reader.Close();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error while loading settings", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// SetMessage - Parses an xml file containing title and body, Then sets the vars. (if it cant find the file popup)
        /// </summary>
        /// <param name="MessageName">Message name as string like Test, without .xml as it would break the method main variable.</param>
        public void SetMessage(string MessageName)
        {
            try
            {
                string path = Application.StartupPath + "\\Mails\\" + MessageName + ".xml";
                using (XmlTextReader Reader = new XmlTextReader(path))
                {
                    // Stops the reader from resolving any external resource the file refers to.
                    Reader.XmlResolver = null;
                    // Count alternates between 0 and 1, so the first text node becomes Title and the
                    // second becomes Message. This matches the Subject-then-Body order
                    // SaveXMLPlainMessage writes. Indentation is reported as whitespace, not Text, so
                    // it is not counted. A third text node would overwrite Title.
                    int Count = 0;
                    while (Reader.Read())
                    {//parses the text it consists of Titles and message (xml format)
                        if (Reader.NodeType == XmlNodeType.Text)
                        {
                            if (Count == 0)
                            {
                                Title = Reader.Value;
                                Count++;
                            } else if(Count == 1){ 
                                Message = Reader.Value;
                                Count--;
                            }
                        
                        }
                    }
                    // Releases the file handle so the same message file can be opened again.
                    Reader.Close(); //close it, the garbage collector thing in .net might do this but i wont take chances
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error while reading email message", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// ParseAddress - Check for invalid email addresses before sending, so it doesnt have to show popup 430 times while sending, does basicly the same as MailAddress (needs this to pass as string, i know)
        /// </summary>
        /// <param name="address">the email like example@example.com as a string</param>
        /// <returns>true if its valid, false if its not</returns>
        public bool ParseAddress(string address)
        {
            try
            {
                // The constructor is the whole check. It throws on null, empty or malformed input,
                // so each bad address gets its own popup.
                new MailAddress(address);
                return true;
            }
            catch(Exception)
            {
                MessageBox.Show("Invalid email address: " + address + Environment.NewLine 
                    + "format must be someone@someplace.(com|net|...)" + Environment.NewLine + "This will cause the program to crash when sending, fix it.",
                    //ending the message popup
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// SaveXMLPlainMessage - Saves the stuff in mailer to an xml file
        /// </summary>
        /// <param name="Subject">Mail subject as a string</param>
        /// <param name="Body">Mail body as a string</param>
        public void SaveXMLPlainMessage(string Subject, string Body) 
        {
            try
            {
                string Path = "";
                XmlDocument xmlDoc = new XmlDocument();
                // The subject doubles as the file name. The existence check keeps an old message
                // from being overwritten, and characters not allowed in a file name throw into the
                // catch.
                if (!System.IO.File.Exists(Application.StartupPath + "\\Mails\\" + Subject + ".xml")) //check if it allready exists
                {
                    Path = Application.StartupPath + "\\Mails\\" + Subject + ".xml"; //path
                    // This writes a skeleton holding only the Mail root, then reloads it so the
                    // DOM below has a DocumentElement to append to.
                    XmlTextWriter writer = new XmlTextWriter(Path, System.Text.Encoding.UTF8); //create a writer.
                    writer.Formatting = Formatting.Indented; 
                    writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"); //Write the formatting
                    writer.WriteStartElement("Mail"); //create XML element
                    // Close ends the still-open Mail element, so the file is well-formed before
                    // Load reads it.
                    writer.Close();

                   
                    xmlDoc.Load(Path);
                }
                else
                {
                    MessageBox.Show("There is allready a message with that subject", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                XmlNode mailInfo = xmlDoc.DocumentElement;
                XmlElement messageElement = xmlDoc.CreateElement("Message");
                XmlElement subjectElement = xmlDoc.CreateElement("Subject");
                XmlElement bodyElement = xmlDoc.CreateElement("Body");
                // The placeholder text is replaced below. Save escapes markup in the values, so an
                // HTML body is stored as text, and SetMessage gets it back unescaped.
                XmlText subjectText = xmlDoc.CreateTextNode("mail");
                XmlText bodyText = xmlDoc.CreateTextNode("body");
                //ordning, XmlNode mailInfo <-- XmlElement Mail <-- XmlElement Subject && XmlElement <-- Body <--XmlText <-- Body (so it becomes like stts file, just xml)
                mailInfo.AppendChild(messageElement);
                messageElement.AppendChild(subjectElement);
                messageElement.AppendChild(bodyElement);
                subjectElement.AppendChild(subjectText);
                bodyElement.AppendChild(bodyText);
                subjectText.Value = Subject; //Value of title is subject.
                bodyText.Value = Body; //Value of body is body.
                xmlDoc.Save(Path);
                MessageBox.Show("Message successfully saved, now you can send it", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception)
            {
                MessageBox.Show("Error while saving message", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
