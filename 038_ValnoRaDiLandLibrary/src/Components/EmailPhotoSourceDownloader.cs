/*
 * Polls a POP3 mailbox at intervals and turns each email that carries PDF, PNG or JPEG parts into
 * a stored set of attachments under a newly generated barcode, then queues a reply to the sender
 * with that barcode. Update can swap the credentials at any time; each run copies them once under
 * the lock and uses that copy throughout. Every message that is processed is deleted from the
 * server, and a failure in one message is logged without stopping the others. Test performs only
 * the connect and login steps, so settings can be checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Workers;
using MailKit;
using MailKit.Net.Pop3;

namespace ValnoRa.DiLand.Library.Components
{
	public class EmailPhotoSourceDownloader : IntervalWorker
	{
		#region Members

		private readonly EmailPhotoSourceDownloaderContext context;
		private readonly object locker = new object();

		private Pop3Credentials pop3Credentials;

		#endregion

		#region Constructors
		public EmailPhotoSourceDownloader(EmailPhotoSourceDownloaderContext context, Pop3Credentials pop3Credentials, TimeSpan dueTime, TimeSpan period) : base(dueTime, period)
		{
			this.context = context;
			this.pop3Credentials = pop3Credentials;
		}
		#endregion

		#region Public Methods
		public void Test(Pop3Credentials credentials)
		{
			using (var pop3Client = new Pop3Client())
			{
				// Test throws from Connect or Authenticate when the settings are wrong; once
				// connected, the finally block still disconnects.
				pop3Client.SslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default;
				pop3Client.Connect(credentials.Host, credentials.Port, credentials.UseSsl);
				try
				{
					// XOAUTH2 is removed so that the login uses the plain username and password.
					pop3Client.AuthenticationMechanisms.Remove("XOAUTH2");
					pop3Client.Authenticate(credentials.Username, credentials.Password);
				}
				finally
				{
					pop3Client.Disconnect(true);
				}
			}
		}
		public void Update(Pop3Credentials pop3Credentials)
		{
			lock (this.locker)
			{
				this.pop3Credentials = pop3Credentials;
			}
		}
		#endregion

		#region Protected Methods
		protected override void OnInvoke()
		{
			using (var pop3Client = new Pop3Client())
			{
				Pop3Credentials currentPop3Credentials = null;
				lock (this.locker)
				{
					currentPop3Credentials = this.pop3Credentials;
				}
				// An empty host disables polling, because the run returns before connecting.
				if (StringUtils.IsNullOrEmpty(currentPop3Credentials.Host))
				{
					return;
				}
				pop3Client.SslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default;
				pop3Client.Connect(currentPop3Credentials.Host, currentPop3Credentials.Port, currentPop3Credentials.UseSsl);
				Logger.Info("Connect OK");
				try
				{
					pop3Client.AuthenticationMechanisms.Remove("XOAUTH2");
					pop3Client.Authenticate(currentPop3Credentials.Username, currentPop3Credentials.Password);
					Logger.Info("Authenticate OK");
					for (int i = 0; i < pop3Client.Count; i++)
					{
						try
						{
							Logger.Info("New message");
							pop3Client.GetMessageHeaders(i);

							var message = pop3Client.GetMessage(i);
							var validBodyParts = message.BodyParts.Where(x => x.ContentType.IsMimeType("application", "pdf") || x.ContentType.IsMimeType("image", "png") || x.ContentType.IsMimeType("image", "jpeg"));
							if (validBodyParts.Count() > 0)
							{
								var barcode = context.GenerateBarcode();
								var password = context.GeneratePassword();
								// The reference passed to the store is the barcode followed
								// directly by the password.
								var reference = barcode + password;

								var attachments = new System.Collections.Generic.Dictionary<string, byte[]>();
								foreach (var attachment in validBodyParts)
								{
									try
									{
										var fileName = attachment.ContentDisposition.FileName;
										Logger.Info("Attachment", LogParams.Add("FileName", fileName.Hash()));
										var tentatives = 0;
										// Duplicate file names within one message get a numbered
										// suffix: a second photo.jpg takes the name PathUtils
										// builds from photo.jpg and _1, and a third uses _2.
										while (attachments.ContainsKey(fileName))
										{
											tentatives++;
											fileName = PathUtils.AppendSuffixToFileName(attachment.ContentDisposition.FileName, "_" + tentatives.ToString());
										}
										using (var memoryStream = new MemoryStream())
										{
											// Only the part's content is written, still in its
											// transfer encoding, and it is then decoded from
											// Base64; a part not carried as Base64 throws here, is
											// logged and is left out.
											attachment.WriteTo(memoryStream, true);
											var bytes = memoryStream.ToArray();

											var bytes2 = Convert.FromBase64String(System.Text.Encoding.Default.GetString(bytes));
											attachments[fileName] = bytes2;
										}
									}
									catch (Exception ex)
									{
										Logger.Error(ex);
									}
								}

								context.EmailPhotoSourceManager.StoreAttachments(barcode, reference, attachments);

								var element = new XElement("Data");
								element.SetAttributeValue("To", GetReplyRecipientEmailAddress(message));
								element.SetAttributeValue("Barcode", barcode);
								context.EmailSender.Enqueue(element, 100, DateTime.Now.AddHours(1));
								context.EmailSender.WakeUp();
							}
							else
							{
								Logger.Info("validBodyParts NOK");
							}


							// A message is deleted only after it has been stored and its reply
							// queued, or after it was found to have no valid parts; an exception
							// earlier in the message leaves it on the server for the next run.
							pop3Client.DeleteMessage(i);
							Logger.Info("DeleteMessage OK");
						}
						catch (Exception ex)
						{
							Logger.Error(ex);
						}
					}
				}
				finally
				{
					// A POP3 deletion takes effect only when the session ends with QUIT, which
					// Disconnect(true) sends.
					pop3Client.Disconnect(true);
					Logger.Info("Disconnect OK");
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Picks the reply address from the first Reply-To mailbox, or else the first From mailbox,
		/// or else the Sender, or else returns an empty string.
		/// </summary>
		private string GetReplyRecipientEmailAddress(MimeKit.MimeMessage message)
		{
			if (message.ReplyTo.Count > 0)
			{
				return message.ReplyTo.Mailboxes.FirstOrDefault().Address;
			}
			if (message.From.Count > 0)
			{
				return message.From.Mailboxes.FirstOrDefault().Address;
			}
			if (message.Sender != null)
			{
				return message.Sender.Address;
			}
			return String.Empty;
		}
		#endregion

		public class EmailPhotoSourceDownloaderContext
		{
			#region Public Properties
			public EmailPhotoSourceManager EmailPhotoSourceManager { get; set; }
			public EmailPhotoSourceUnlockEmailSender EmailSender { get; set; }
			public Func<string> GenerateBarcode { get; set; }
			public Func<string> GeneratePassword { get; set; }
			#endregion
		}

		public class Pop3Credentials
		{
			#region Public Properties
			public string Host { get; set; }
			public string Password { get; set; }
			public int Port { get; set; }
			public string Username { get; set; }
			public bool UseSsl { get; set; }
			#endregion
		}
	}
}
