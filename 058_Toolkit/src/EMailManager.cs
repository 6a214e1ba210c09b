using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net.Mail;
using System.Net;

namespace Toolkit
{
    /// <summary>
    /// Class pour la gestion des mails pour le PBT
    /// </summary>
    public class EmailManager
    {
        public string MailFrom { get; set; }        // Mail de l'expéditeur
        public string SMTPServer { get; set; }      // Adresse du SMTP
        public string SMTPPort { get; set; }        // Port SMTP
        public bool InHTML { get; set; }            // True si mail à envoyer en HTML
        public string Password { get; set; }        // Password de l'expéditeur (si nécessaire)
        public bool DoCleanUpAttachment { get; set; } // Detruit les attachements après l'envoi si True

        /// <summary>
        /// Constructeur de la class
        /// </summary>
        public EmailManager()
        {
            MailFrom = "sender@mail.example";
            SMTPServer = "smtp.laposte.net";
            SMTPPort = "25";
            InHTML = false;
            Password = "YOUR_PASSWORD";
            // Attached files are deleted after every send by default; set this to false to keep
            // them.
            DoCleanUpAttachment = true;
        }

        /// <summary>
        /// Envoi un mail à la boite mailTo
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        public bool SendMail(string subject, string mailTo)
        {
            // Every public overload takes the sender, server, password and HTML mode from the
            // properties.
            return SendMail(subject, null, mailTo, MailFrom, SMTPServer, Password, InHTML, null);
        }

        /// <summary>
        /// Envoi un mail à la boite mailTo avec un attachement
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <param name="attachmentFile">Chemin d'accès du fichier à joindre</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        public bool SendMail(string subject, string mailTo, string attachmentFile)
        {
            // A null path still makes a one-item array, so creating the attachment throws and
            // SendMail returns false.
            string[] attachmentFiles = new string[] { attachmentFile };
            return SendMail(subject, null, mailTo, MailFrom, SMTPServer, Password, InHTML, attachmentFiles);
        }

        /// <summary>
        /// Envoi un mail à la boite mailTo avec des attachements
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <param name="attachmentFiles">Liste des fichiers à joindre</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        public bool SendMail(string subject, string mailTo, string[] attachmentFiles)
        {
            return SendMail(subject, null, mailTo, MailFrom, SMTPServer, Password, InHTML, attachmentFiles);
        }

        /// <summary>
        /// Envoi un mail à la boite mailTo avec un texte de type StringBuilder
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <param name="contenu">Corps du mail (StringBuilder)</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        public bool SendMail(string subject, StringBuilder contenu, string mailTo)
        {
            return SendMail(subject, contenu, mailTo, MailFrom, SMTPServer, Password, InHTML, null);
        }

        /// <summary>
        /// Envoi un mail à la boite mailTo avec un texte de type StringBuilder
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <param name="contenu">Corps du mail (StringBuilder)</param>
        /// <param name="attachmentFile">Chemin d'accès du fichier à joindre</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        public bool SendMail(string subject, StringBuilder contenu, string mailTo, string attachmentFile)
        {
            string[] attachmentFiles = new string[] { attachmentFile };
            return SendMail(subject, contenu, mailTo, MailFrom, SMTPServer, Password, InHTML, attachmentFiles);
        }


        /// <summary>
        /// Envoi un mail à la boite mailTo avec un texte de type StringBuilder
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <param name="contenu">Corps du mail (StringBuilder)</param>
        /// <param name="attachmentFiles">Liste des fichiers à joindre</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        public bool SendMail(string subject, StringBuilder contenu, string mailTo, string[] attachmentFiles)
        {
            return SendMail(subject, contenu, mailTo, MailFrom, SMTPServer, Password, InHTML, attachmentFiles);
        }

        /// <summary>
        /// Envoi un mail à la boite mailTo avec un texte de type StringBuilder
        /// </summary>
        /// <param name="subject">Objet du mail</param>
        /// <param name="mailTo">Boite mail de reception</param>
        /// <param name="contenu">Corps du mail (StringBuilder)</param>
        /// <param name="mailFrom">Boite mail d'expédition</param>
        /// <param name="smtpServer">Serveur smtp</param>
        /// <param name="password">Mot de passe éventuel du SMTP</param>
        /// <param name="attachmentFiles">Liste des fichiers à joindre</param>
        /// <param name="inHTML">true si le mail doit être mis en forme HTML</param>
        /// <returns>bool indiquant le success de l'envoi</returns>
        private bool SendMail(string subject, StringBuilder contenu, string mailTo,
            string mailFrom, string smtpServer, string password, bool inHTML, string[] attachmentFiles)
        {
            bool res = false;
            string messageRetour = string.Empty;
            MailMessage message = null;
            SmtpClient client = null;
            // Windows code page 1252 is used for the body; characters outside that code page
            // cannot be encoded as themselves.
            Encoding encoding = Encoding.GetEncoding(1252);
            try
            {
                message = new MailMessage();
                client = new SmtpClient(smtpServer);

                // Subject
                if (contenu != null) message.Body = contenu.ToString();  // Body
                // The encoding and HTML flag are applied even when there is no body.
                message.BodyEncoding = encoding;
                message.IsBodyHtml = inHTML;
                message.Subject = subject;

                // Sender e-mail address.
                MailAddress mailFromAdress = new MailAddress(mailFrom);
                message.From = mailFromAdress;

                // Recipient e-mail address.
                MailAddressCollection mailfromCollection = message.To;
                // A null or malformed mailTo throws here, and the caller only gets false.
                mailfromCollection.Add(new MailAddress(mailTo));

                // Both branches send the same way and differ only in the status text.
                if ((attachmentFiles != null) && (attachmentFiles.Length > 0))
                {
                    // Create  the file attachment for this e-mail message.
                    foreach (string attachmentFile in attachmentFiles)
                        message.Attachments.Add(new System.Net.Mail.Attachment(attachmentFile));

                    // Send the message.
                    client.Credentials = new NetworkCredential(mailFrom, password);
                    // The port always comes from SMTPPort, not from a parameter; a non-numeric
                    // value throws FormatException, which is caught, so no mail is sent.
                    client.Port = int.Parse(SMTPPort);
                    client.Send(message);
                    messageRetour = "Mail with attachments sent to " + mailTo;
                    res = true;
                }
                else
                {
                    // Send the message.
                    client.Credentials = new NetworkCredential(mailFrom, password);
                    client.Port = int.Parse(SMTPPort);
                    client.Send(message);
                    messageRetour = "Mail sent to " + mailTo;
                    res = true;
                }
            }
            catch (Exception ex)
            {
                // Display  the exception text.
                messageRetour = "Error in Sendmail function - Details : " + ex.ToString();
                // The exception is not rethrown, so the only outcome the caller sees is false.
                res = false;
            }
            finally
            {
                if ((attachmentFiles != null) && (attachmentFiles.Length > 0))
                {
                    // Each Attachment holds its file open; disposing them releases the handles so
                    // CleanAttachment can delete the files.
                    for (int i = 0; i < message.Attachments.Count; i++)
                    {
                        message.Attachments[i].Dispose();
                    }
                    message.Attachments.Clear();
                    // Forces a collection and runs pending finalizers so any remaining handles on
                    // the attached files are released before deletion.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                message = null;
                encoding = null;
                client = null;
            }

            // Cleanup runs only when the send succeeded, so the files are kept when the mail was
            // not sent.
            if (res && (attachmentFiles != null) && (attachmentFiles.Length > 0) && (DoCleanUpAttachment)) CleanAttachment(attachmentFiles);

            return res;
        }

        /// <summary>
        /// Détruit le fichier de la liste des attachments
        /// </summary>
        /// <param name="attachmentfiles"></param>
        private void CleanAttachment(string[] attachmentfiles)
        {
            int i;
            foreach (string file in attachmentfiles)
            {
                i = 0;
                // Up to 10 attempts per file: i counts 1 to 10, and setting it to 10 after a
                // delete ends the loop.
                while (i++ < 10)
                {
                    try
                    {
                        // A missing file is not an error; the loop just checks again without
                        // waiting, up to 10 times.
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                            i = 10;
                        }
                    }
                    catch (Exception)
                    {
                        // A locked file gets a 10 s wait before the next attempt, so one file can
                        // block the caller for about 100 s, and the file may still exist
                        // afterwards.
                        Thread.Sleep(10000);
                    }
                }
            }
        }

    }
}
