/*
 * Groups application-core operations that each stand mostly on their own. They refresh the
 * print-queue registry from output profiles, recompute license-based product usability and run a
 * helper executable while reading back its text output. They also write order and daily telemetry
 * XML, send receipts over SMTP or through a web service, switch the culture and verify activation
 * codes. Methods that touch persistent data open their own XPO UnitOfWork or Session for the
 * duration of the call. The parameterless CreateReceiptPrinter copies Settings into a
 * FullReceiptPrinter and delegates to the overload, which maps the printer name to a concrete
 * IReceiptPrinter; TestReceiptPrinter builds on that path. SetCultureInfo keeps the first culture
 * it sees in SystemCultureInfo so that a later empty argument can restore it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.DiLand.WindowsApp.Receipts;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters;
using ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters;
using ValnoRa.DiLand.WindowsApp.Utils;

using LanleDor;

using Org.Mentalis.Files;

using ThoughtWorks.QRCode.Codec;

using FixedDocument = System.Windows.Documents.FixedDocument;
using Thread = System.Threading.Thread;
using Timer = System.Timers.Timer;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;


namespace ValnoRa.DiLand.WindowsApp
{
	public abstract partial class DiLandAppCoreBase : AppCoreBase
	{
		/// <summary>
		/// Aggiorna le stampanti del registro delle code di stampa con i profili d'uscita.
		/// </summary>
		public void RefreshPrinterQueuePrinterRegistry()
		{
			// The flag is checked before taking the lock, so a skipped refresh never waits behind
			// a refresh that is already running.
			if (SkipRefreshPrinterQueuePrinterRegistry)
			{
				return;
			}

			// The lock serialises refreshes, so one caller at a time sets the warning level and
			// rebuilds the printer set together.
			lock (refreshPrinterQueuePrinterRegistrySyncObject)
			{
				// The warning level is pushed before RefreshPrinters, so printers rebuilt in this
				// call already see the current setting.
				PrinterQueuePrinterRegistry.Instance.RemainingPrintsWarningLevel = DiLandApp.Core.Settings.RemainingPrintsWarningLevel;

				using (UnitOfWork uow = new UnitOfWork())
				{
					// The profiles are persistent objects bound to this unit of work, so they are
					// handed to the registry while it is still open.
					var outputProfiles = DomainHelper.GetOutputProfiles(uow);
					PrinterQueuePrinterRegistry.Instance.RefreshPrinters(outputProfiles);
				}
			}
		}

		/// <summary>
		/// Aggiorna quali prodotti sono inutilizzabili perchè non rispettano più i vincoli della licenza.
		/// </summary>
		public void ResetIsUnusableByLicense()
		{
			using (UnitOfWork session = new UnitOfWork())
			{
				// Only IDPhotoCardGraphic records are loaded, but they are held as OrderableObject
				// so the loop works on the base type's hash and flag.
				List<OrderableObject> list = new List<OrderableObject>();
				list.AddRange(new XPCollection<IDPhotoCardGraphic>(session).ToList());

				foreach (OrderableObject item in list)
				{
					// Items without a graphic hash are skipped and keep whatever flag they already
					// carry.
					if (item.OriginalGraphicFileHash.HasContent())
					{
						// The flag is the negation of CanUseGraphics: a hash the license allows
						// gives false, and a rejected hash gives true.
						bool value = !CanUseGraphics(item.OriginalGraphicFileHash);
						// Assigning only on change leaves unchanged objects unmodified, so the
						// commit writes only rows whose flag flipped.
						if (item.IsUnusableByLicense != value)
						{
							item.IsUnusableByLicense = value;
						}
					}
				}

				// One commit persists every flag change made in the loop.
				session.CommitChanges();
			}
		}

		public bool RootFileExists(string fileName)
		{
			// The name is resolved against the application's base directory, not the working
			// directory, so a relative name checks the install folder.
			return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
		}

		/// <summary>
		/// Returns the text the tool left in its sibling .txt file. It returns an empty string when
		/// the executable is missing, when no text file appears, or when any step throws, in which
		/// case the exception is logged.
		/// </summary>
		public string RunAdminTools(string arguments)
		{
			string strAdminToolsMessages = string.Empty;

			try
			{
				string appDir = AppDomain.CurrentDomain.BaseDirectory;
				string adminToolsFileName = Path.Combine(appDir, "ValnoRa.DiLand.AdminTools.exe");
				if (File.Exists(adminToolsFileName))
				{
					// Crea un tzmp file di testo per l'output del processo AdminTools.
					FileInfoEx txtFile = new FileInfoEx(adminToolsFileName).GetFileWithChangedExtension(".txt");
					// A stale output file is removed first, so any text read afterwards can only
					// come from this run.
					txtFile.SafeDelete();

					// Crea il ProcessStartInfo.
					ProcessStartInfo processStartInfo = new ProcessStartInfo(adminToolsFileName);
					processStartInfo.Arguments = arguments;
					// With no window and a hidden style, the tool runs without showing anything to
					// the user.
					processStartInfo.CreateNoWindow = true;
					// The working directory is the application folder, so relative paths the tool
					// uses resolve there.
					processStartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
					processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

					// Crea il Process.
					Process adminToolsProcess = Process.Start(processStartInfo);
					// This blocks the calling thread until the tool exits, because the output file
					// is only complete after that.
					adminToolsProcess.WaitForExit();

					if (txtFile.Exists)
					{
						strAdminToolsMessages = txtFile.ReadAllText();
						// The output file is deleted after reading, so it cannot be mistaken for
						// output of the next call.
						txtFile.SafeDelete();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return strAdminToolsMessages;
		}

		/// <summary>
		/// Stampa il buono d'ordine come file XML in una cartella.
		/// </summary>
		/// <param name="order">Ordine da salvare.</param>
		/// <param name="directory">Cartella d'uscita.</param>
		public void SaveOrderSummaryXmlReceiptFile(Order order, string directory)
		{
			try
			{
				// Crea l'elemento XML principale.
				XElement parentElement = new XElement("Order");

				// The displayed order number serves both as the XML ID and as the file name, for
				// example 1234 gives 1234.xml in the directory.
				string printedOrderNumber = Convert.ToString(order.DisplayedNumber);

				// Salva il buono d'ordine su file (xml).
				string receiptXmlPath = Path.ChangeExtension(Path.Combine(directory, printedOrderNumber), ".xml");
				// Amounts use two decimals and a dot whatever the thread culture. The group
				// separator stays the invariant comma, so 1234.5 is written as "1,234.50".
				NumberFormatInfo doubleFormat = new NumberFormatInfo { NumberDecimalDigits = 2, NumberDecimalSeparator = "." };
				parentElement.Add(new XElement("ID", printedOrderNumber));
				// Status and the services block are constants; only the ID and the three amounts
				// vary by order.
				parentElement.Add(new XElement("Status", 0));
				parentElement.Add(new XElement("SubTotal", order.PriceWithoutVat.ToString("N", doubleFormat)));
				parentElement.Add(new XElement("Tax", order.VatAmount.ToString("N", doubleFormat)));
				parentElement.Add(new XElement("Total", order.Price.ToString("N", doubleFormat)));
				parentElement.Add(new XElement("Services", new XElement("Services", new XElement("Service", 10))));

				// Saving overwrites an existing file for the same order number.
				parentElement.Save(receiptXmlPath);
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed, so the caller gets no signal that the file
				// was not written.
				DiLandApp.Core.Logger.Error("SaveOrderSummaryXmlReceiptFile", ex);
			}
		}

		public void SendReceiptByEmail(SendReceiptByEmailArgs args)
		{
			// This chooses the transport: this product family sends SMTP mail directly with an
			// inline logo, and the others pass an XML description to the web service.
			if (DomainGlobal.IsIxvonoPrintToolFamilyProduct)
			{
				Dictionary<string, byte[]> embeddedImages = new Dictionary<string, byte[]>();
				using (new TemporaryContext())
				{
					// Se il logo non esiste, utilizza un'immagine da un pixel.
					FileInfoEx logoFile = FileSystemEntries.EmailLogoFile.Exists ? FileSystemEntries.EmailLogoFile : FileSystemEntries.OnePixelImageFile;
					// The key "Logo.png@1" becomes the Content-ID in SendSmtpEmail, so the HTML
					// body must reference cid:Logo.png@1. The one-pixel fallback keeps that
					// reference resolvable when no logo file exists.
					embeddedImages["Logo.png@1"] = File.ReadAllBytes(logoFile.FullName);
				}

				// Invia la mail tramite smtp.
				SendSmtpEmail(
					subject: args.Subject,
					body: args.Body,
					toList: new[] { args.To },
					displayName: args.DisplayName,
					embeddedImages: embeddedImages
					);
			}
			else
			{
				// Crea XML con argomenti.
				XElement xDataEle = new XElement("Data");
				xDataEle.SetAttributeValue("ActivationCode", "110000000000000000000000");
				xDataEle.SetAttributeValue("CustomerCode", "110000000000000000000000");
				// The display name goes through StringUtils.OrDefault with "Receipt" as the
				// fallback value.
				xDataEle.SetAttributeValue("DisplayName", StringUtils.OrDefault(args.DisplayName, "Receipt"));
				xDataEle.SetAttributeValue("To", args.To);
				xDataEle.SetAttributeValue("Subject", args.Subject);
				xDataEle.SetAttributeValue("Body", args.Body);

				// Chiama il Web Service.
				CommonUtils.SendEmail(xDataEle);
			}
		}

		/// <summary>
		/// Invia una email con SMTP (il Web Service non è utilizzato).
		/// </summary>
		/// <param name="subject">Soggetto dell'email.</param>
		/// <param name="body">Corpo dell'email.</param>
		/// <param name="toList">Lista dei destinatari.</param>
		/// <param name="displayName">Nome da visualizzare del mittente.</param>
		/// <param name="embeddedImages">Immagini incorporate nell'email tramite la chiave specificata (Key).</param>
		public void SendSmtpEmail(string subject, string body, string[] toList, string displayName = null, Dictionary<string, byte[]> embeddedImages = null)
		{
			// Legge i parametri della configurazione.
			AppSettings parameters = Settings;

			// Traduce soggetto e corpo.
			subject = LocManager.GetString(subject);
			// Subject and body pass through LocManager, so callers may give localization keys, and
			// the translated text is what gets sent.
			body = LocManager.GetString(body);

			// Crea l'oggetto SmtpClient (per inviare messaggi utilizzando SMTP).
			SmtpClient mailClient =
				new SmtpClient
				{
					Port = parameters.SmtpPort,
					Host = parameters.SmtpServer,
					EnableSsl = true,
					Timeout = 30000,
					DeliveryMethod = SmtpDeliveryMethod.Network,
					UseDefaultCredentials = false,
					Credentials = new NetworkCredential(parameters.SmtpUserName, parameters.SmtpPassword)
				}
				;

			// Crea il messaggio che verrà inviato.
			using (MailMessage mailMessage = new MailMessage())
			{
				// The sender address always comes from settings. A displayName argument replaces
				// the configured display name, and both values are trimmed.
				string fromEmail = parameters.SmtpFromEmail.Trim();
				string fromDisplayName = StringUtils.OrDefault(displayName, parameters.SmtpFromDisplayName).Trim();
				// The final subject is the translated subject, or the configured photo-source
				// subject when that is empty; lastkey holds it for the Subject assignment below.
				string lastkey = StringUtils.OrDefault(subject, parameters.EmailPhotoSourceSubject).Trim();

				try
				{
					// Dati di configurazione.
					mailMessage.From = new MailAddress(fromEmail, fromDisplayName);
					foreach (var i in toList)
					{
						// Each recipient is trimmed before it is added. A malformed address makes
						// Add throw, and the catch below logs that exception and rethrows it.
						mailMessage.To.Add(i.Trim());
					}

					// Allegati.
					if (embeddedImages != null)
					{
						// Only when images are supplied is the body also packaged as plain and
						// HTML alternate views. The HTML view carries the images as linked
						// resources.
						AlternateView plainView = AlternateView.CreateAlternateViewFromString(body, Encoding.UTF8, "text/plain");
						plainView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;

						AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body, Encoding.UTF8, "text/html");
						htmlView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;

						foreach (var kvp in embeddedImages)
						{
							// Each image is declared as image/png whatever its bytes are. Its
							// dictionary key is used as the Content-ID, the name and the cid link,
							// which ties it to a matching img src in the body.
							LinkedResource resource = new LinkedResource(new MemoryStream(kvp.Value), "image/png");
							resource.ContentId = kvp.Key;
							resource.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
							resource.ContentType.Name = kvp.Key;
							resource.ContentLink = new Uri("cid:" + kvp.Key);
							htmlView.LinkedResources.Add(resource);
						}

						// The plain view goes in before the HTML view, because mail clients prefer
						// the last alternative they support.
						mailMessage.AlternateViews.Add(plainView);
						mailMessage.AlternateViews.Add(htmlView);
					}

					// Dati del messaggio che verrà inviato.
					mailMessage.IsBodyHtml = true;
					mailMessage.Body = body;
					mailMessage.Subject = lastkey;
					mailMessage.BodyEncoding = Encoding.UTF8;
					// Delivery notifications are requested only when delivery fails.
					mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

					// Invia il messaggio.
					mailClient.Send(mailMessage);
				}
				catch (Exception exception)
				{
					// Scrive nel log.
					Logger.Error(exception);

					// Invia l'eccezione al chiamante.
					throw;
				}
			}

			// Rilascia le risorse del client SMTP.
			mailClient.Dispose();
		}

		/// <summary>
		/// Imposta la cultura del thread specificata (null se si desidera utilizzare quella di sistema).
		/// </summary>
		public void SetCultureInfo(string cultureToSet)
		{
			// Failures such as an unknown culture name are logged and swallowed, and the previous
			// culture stays in place.
			try
			{
				CultureInfo ci = null;

				// Carica la cultura di sistema (eseguito una sola volta).
				if (SystemCultureInfo == null)
				{
					// The first call snapshots the current culture before anything changes it. A
					// later null or empty argument therefore restores that original culture, not
					// one set in between.
					SystemCultureInfo = Thread.CurrentThread.CurrentCulture;
				}

				if (StringUtils.IsNullOrEmpty(cultureToSet))
				{
					// Imposta la cultura di sistema (default).
					ci = SystemCultureInfo;
				}
				else
				{
					// Crea la cultura passata.
					ci = new CultureInfo(cultureToSet);

					// A newly created culture is writable, so only that instance is adjusted and
					// the cached system culture is untouched. For example, "de-CH" gets "CHF" and
					// "uk-UA" gets " UAH" with a leading space.
					if (ci.Name.EndsWith("-CH"))
					{
						ci.NumberFormat.CurrencySymbol = "CHF";
					}
					else if (ci.Name.EndsWith("-UA"))
					{
						ci.NumberFormat.CurrencySymbol = " UAH";
					}
				}

				// La imposta per il dominio.
				CommonUtils.SetDefaultCulture(ci);

				// When a main window exists, the culture is set on its dispatcher's thread, which
				// is the UI thread, not on the caller's thread. Without a window, the calling
				// thread is changed.
				Window mainWindow = Application.Current.MainWindow;

				if (mainWindow != null)
				{
					mainWindow.Dispatcher.Invoke(
						new Action(
							() =>
							{
								Thread.CurrentThread.CurrentCulture = ci;
							}
						)
					);
				}
				else
				{
					Thread.CurrentThread.CurrentCulture = ci;
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		public void SetRunMode(AppRunMode runMode)
		{
			IniReader props = GetStarterConfig();
			// AutoRun in section "Default" is written as true only for AppRunMode.Auto; every
			// other mode writes false.
			props.Write("Default", "AutoRun", runMode == AppRunMode.Auto);
		}

		/// <summary>
		/// This virtual default returns true; derived cores may override it.
		/// </summary>
		public virtual bool ShowMainWindowBorder()
		{
			return true;
		}

		public void StartExplorer()
		{
			// Explorer is restarted only if this class recorded killing it. The flag is then
			// cleared, so a second call does nothing.
			if (isExplorerKilled)
			{
				// The path is built from the Windows folder instead of relying on the search path.
				string explorer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
				Process.Start(new ProcessStartInfo(explorer) { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });

				isExplorerKilled = false;
			}
		}

		public void StartPrintOrderWebService()
		{
			string toolsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools");
			FileInfoEx webServicesEx = new FileInfoEx(Path.Combine(toolsFolder, "PrintOrderWebService", "ValnoRa.DiLand.PrintOrderWebService.exe"));

			// The service starts only if its executable exists under Tools\PrintOrderWebService.
			// It runs from its own folder, and its process is kept in printOrderWebServiceProcess.
			if (webServicesEx.Exists)
			{
				printOrderWebServiceProcess = Process.Start(new ProcessStartInfo(webServicesEx.FullName)
				{
					WorkingDirectory = webServicesEx.Parent.FullName
				});
			}
		}

		/// <summary>
		/// This virtual default returns false; derived cores may override it.
		/// </summary>
		public virtual bool SupportsTimeoutInNormalFlow()
		{
			return false;
		}

		/// <summary>
		/// Both the parameters and the printer come from the current settings. Any failure is
		/// logged and rethrown so the caller can report it.
		/// </summary>
		public void TestReceiptPrinter()
		{
			try
			{
				// Crea il receipt.
				ReceiptParameters receiptParameters = CreateReceiptParameters();

				// Stampa lo scontrino di prova.
				IReceiptPrinter receiptPrinter = CreateReceiptPrinter();
				receiptPrinter.PrintTestReceipt(receiptParameters);
			}
			catch (Exception exception)
			{
				DiLandApp.Core.Logger.Error(exception);
				throw;
			}
		}

		/// <summary>
		/// Controllo più approfondito se la stazione ha la licenza su BIO.
		/// </summary>
		public void UpdateIsBioLicensed()
		{
			try
			{
#pragma warning disable 618

				// Utilizzo di file di licenza alternativo (copiato dalla cartella condivisa dei dati dell'applicazione).
				string bioLicFileAlt = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");
				// A license file in the shared common-application-data folder is copied next to
				// the application only when no file is there yet, so an existing local file is
				// never replaced.
				string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fit Engineering", "Shared");
				DirectoryInfoEx dataDir = new DirectoryInfoEx(dataPath, isRequired: true);
				FileInfoEx commonLicFile = dataDir.GetChildFile("neuro.lic");
				if (!File.Exists(bioLicFileAlt) && commonLicFile.Exists)
				{
					commonLicFile.CopyTo(bioLicFileAlt, true);
				}
#pragma warning restore 618

				// Controlla se ci sono tutti i BIO necessari installati, ma non verifica la configurazione.
				Bio.Bio.ObtainComponents();

				// Imposta il flag della libreria di dominio.
				IsBioLicensed = Bio.Bio.Licensed;
			}
		    catch (Exception exception)
			{
				// Any failure in the copy or in the component check counts as unlicensed.
				IsBioLicensed = false;
				Logger.Error(exception);
		    }
			finally
			{
				// The finally block runs on both paths, so the log line and the static flags
				// always reflect the final IsBioLicensed value.
				if (IsBioLicensed)
				{
					Logger.Info("BIO con licenza");
				}
				else
				{
					Logger.Info("BIO senza licenza");
				}
				// ArchivePassportPhotosOnUsb is copied from Features whatever the licensing
				// outcome.
				DomainFeatures.ArchivePassportPhotosOnUsb = Features.ArchivePassportPhotosOnUsb;
				Library.Domain.Products.PassportPhotoProduct.IsBioLicensed = IsBioLicensed;
			}
		}

		public void UpdateKisFinancials(object orderKey)
		{
			using (Session session = new Session())
			{
				// The order is reloaded by key in a fresh session, so the caller only needs to
				// pass its key.
				Order order = session.GetObjectByKey<Order>(orderKey);

				DirectoryInfoEx appFolder = new DirectoryInfoEx(@"E:\KisStaticConfigurations\Telemetry", isRequired:true);
				// There is one file per calendar day of the order date: the name is Financial_
				// followed by the eight-digit yyyyMMdd day.
				string fileName = string.Format("Financial_{0:yyyyMMdd}.xml", order.Date);
				FileInfoEx telemetryFile = appFolder.GetChildFile(fileName);

				LanleDorInformations lanleDorInformations = LanleDor.GetInformations();
				XElement statisticsEle;

				// An existing daily file is loaded and extended. Otherwise a new root is created,
				// and the machine details, application version and feature flags are written once,
				// when the file is started.
				if (telemetryFile.Exists)
				{
					statisticsEle = XElement.Load(telemetryFile.FullName);
				}
				else
				{
					statisticsEle = new XElement("FinancialStatistics");
					statisticsEle.Add(new XAttribute("name", lanleDorInformations.MachineName.OrDefault("")));
					statisticsEle.Add(new XAttribute("type", lanleDorInformations.MachineType.OrDefault("")));
					statisticsEle.Add(new XAttribute("model", lanleDorInformations.MachineModel.OrDefault("")));
					statisticsEle.Add(new XAttribute("LanrenexVersion", new AssemblyInformation(Assembly.GetExecutingAssembly()).InformationalVersion));
					statisticsEle.Add(new XAttribute("MoneyGram", DiLandApp.Core.Settings.IsMoneygramEnabled ? "ON" : "OFF"));
					statisticsEle.Add(new XAttribute("KisLab", DomainHelper.AnyOutputProfile<Library.Domain.OutputProfiles.Harrier.HarrierOutputProfile>() ? "ON" : "OFF"));
				}
				// Every call appends one transaction element, so calling it twice for the same
				// order records that order twice.
				statisticsEle.Add(order.GetKisTransactionElement());
				statisticsEle.Save(telemetryFile.FullName);
				// The whole accumulated daily document is logged on each call, not just the new
				// transaction.
				LogManager.GetLogger("KisFinancialStatistics").Info(statisticsEle.ToString());
			}
		}

		/// <summary>
		/// Imposta la proprietà LastSynchronizationKey ad un nuovo Guid in modo da richiedere al WS, i files nuovi o modificati.
		/// </summary>
		public void UpdateLastSynchronizationKey()
		{
			// Any new Guid differs from the previous value, and that difference is what marks that
			// new or changed files should be requested.
			LastSynchronizationKey = Guid.NewGuid();
		}

		/// <summary>
		/// Verifica se il codice di attivazione passato è valido e se si lo salva nei settings.
		/// </summary>
		/// <param name="activationCode">Codice di attivazione da verificare e salvare.</param>
		public bool VerifyAndSaveActivationCode(string activationCode)
		{
			LicenseManager licenseManager = CreateLicenseManager();

			using (TemporaryContext context = new TemporaryContext())
			{
				// Salva il file temporaneo con il codice di attivazione.
				FileInfoEx tmp = context.GetFile();
				// The license provider reads from a file path, so the code is written to a
				// temporary properties file and never to the real license settings during the
				// check.
				Props props = new Props();
				props.SetProperty("ActivationCode", activationCode);
				props.Save(tmp.FullName);

				// Utilizza il file temporaneo per provare la validità del codice di attivazione.
				LocalFileDiLandLicenseProvider licenseProvider = new LocalFileDiLandLicenseProvider(tmp.FullName);

				// The code is saved to LicenseSettings and registered to the hardware keys only
				// after verification succeeds. An invalid code leaves the settings unchanged and
				// returns false.
				if (licenseManager.VerifyLicenseProvider(licenseProvider))
				{
					// Salva le impostazioni.
					DiLandApp.Core.LicenseSettings.ActivationCode = activationCode;
					DiLandApp.Core.LicenseSettings.Save();
					HardwareKeyUtils.RegisterActivationCodeToAllHardwareKeys(activationCode);
					return true;
				}
			}

			return false;
		}

		public void VerifyLastSynchronizationKey()
		{
			// The server's current key is compared with the last key seen here; a difference
			// raises OnNewFilesImported.
			Guid lastSyncKey = Server.GetLastSynchronizationKey();
			if (!remoteLastSynchronizationKey.Equals(lastSyncKey))
			{
				OnNewFilesImported();
			}
			// The key is stored after the comparison, so each change on the server triggers the
			// handler only once.
			remoteLastSynchronizationKey = lastSyncKey;
		}

		/// <summary>
		/// Maps the configured printer name to an implementation. Named thermal and serial models
		/// use ESC/POS text printers, and QuickLab Ixvono printers use the default ticket channel.
		/// Any other name is treated as a Windows printer whose renderer depends on the printer
		/// type and on which skin folders exist.
		/// </summary>
		internal IReceiptPrinter CreateReceiptPrinter(FullReceiptPrinter pp)
		{
			Session session = new Session();

			// Crea la stampante di default.
			string printerToCheck = pp.ReceiptPrinter;

			DirectoryInfoEx skinsFolder = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory;
			string receiptLanguage = GetReceiptLanguage();

			if (printerToCheck == "")
			{
				return new ExceptionPrinterReceiptPrinter("Stampante non configurata");
			}
			else if (printerToCheck == "Server")
			{
				// Controlla se il server è raggiungibile.
				if (NetUtils.IsConnectionAvailable(pp.ReceiptServerName, 19200, TimeSpan.FromSeconds(0.5)))
				{
					// Crea lo scontrino.
					string uri = TcpChannelUriHelper.GetUri(pp.ReceiptServerName, 19200, "AppServer");
					// A remoting proxy is created only after the server answers on port 19200
					// within 0.5 s. Otherwise the chain falls through to the final return, which
					// reports the server as unreachable.
					IDiLandServer server = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), uri);
					return new RemotePrinterReceiptPrinter(server);
				}
			}
			else if (printerToCheck == "TicketPrint")
			{
				return new TicketPrintReceiptPrinter();
			}
			else if (printerToCheck == "80 Thermal Printer")
			{
				var tp = new NetworkTextPrinter(pp.ReceiptNetworkPrinterHost, pp.ReceiptNetworkPrinterPort);
				// The network thermal printer always uses the "80EN" skin folder.
				return new TextPrinterReceiptPrinter(tp, new EscPosTextFormatter(), skinsFolder.GetChildDirectory("80EN").FullName, 0, receiptLanguage);
			}
			else if (printerToCheck == "Custom ESC-POS" || printerToCheck == "Custom ESC-POS 2" || printerToCheck == "Zebra LP 2824")
			{
				var tp = new SerialPortTextPrinter(pp.ReceiptSerialPortName, pp.ReceiptSerialPortBaudRate);
				// Serial models use a skin folder named exactly like the printer, for example
				// "Zebra LP 2824".
				return new TextPrinterReceiptPrinter(tp, new EscPosTextFormatter(), skinsFolder.GetChildDirectory(printerToCheck).FullName, 0, receiptLanguage);
			}
			else if (SystemSettings.IsIxvonoQuickLab && ReceiptUtils.IsIxvonoPrinter(printerToCheck))
			{
				// Si crea la stampa di tipo OutputProfileChannel.
				OutputProfileChannel channel = DomainHelper.GetDefaultTicketChannel(session);
				// The channel's Oid is passed instead of the object, because the session it came
				// from is local to this method.
				return new OutputProfileChannelReceiptPrinter(channel.Oid, skinsFolder.GetChildDirectory("OutputProfile").FullName, receiptLanguage);
			}
			else
			{
				// Recupera le cartelle.
				DirectoryInfoEx gdiPlusFolder = skinsFolder.GetChildDirectory("GdiPlus", isRequired: false);
				// These skin folders are optional. Which ones have content decides the renderer in
				// the branches below.
				DirectoryInfoEx windowsPrinterFolder = skinsFolder.GetChildDirectory("WindowsPrinter", isRequired: false);
				DirectoryInfoEx windowsPrinter2Folder = skinsFolder.GetChildDirectory("WindowsPrinter2", isRequired: false);
				DirectoryInfoEx xamlFolder = skinsFolder.GetChildDirectory("Xaml", isRequired: false);
				DirectoryInfoEx xaml2Folder = skinsFolder.GetChildDirectory("Xaml2", isRequired: false);

				// Auto resolves to GdiPlus for certain printer names; any explicit type passes
				// through unchanged.
				ReceiptWindowsPrinterType windowsPrintType = GetReceiptWindowsPrinterTypeToUse(printerToCheck, pp.ReceiptWindowsPrinterType);

				if (windowsPrintType == ReceiptWindowsPrinterType.Rtf)
				{
					// The Rtf type prefers the WindowsPrinter skin and falls back to
					// WindowsPrinter2. The Rtf paths are the only ones that pass ReceiptRtfMargin
					// instead of 0.
					DirectoryInfoEx folder = windowsPrinterFolder.HasContent() ? windowsPrinterFolder : windowsPrinter2Folder;
					return new TextPrinterReceiptPrinter(new RtfTextPrinter(printerToCheck, pp.ReceiptRtfMargin), null, folder.FullName, pp.ReceiptRtfMargin, receiptLanguage);
				}
				else if (windowsPrintType == ReceiptWindowsPrinterType.Xaml)
				{
					DirectoryInfoEx folder = xamlFolder.HasContent() ? xamlFolder : xaml2Folder;
					return new TextPrinterReceiptPrinter(new XamlTextPrinter(printerToCheck), null, folder.FullName, 0, receiptLanguage);
				}
				else if (windowsPrintType == ReceiptWindowsPrinterType.GdiPlus)
				{
					// GdiPlus uses its own skin when present. Otherwise it renders the Xaml skin
					// through XamlGdiPlusTextPrinter if that folder exists, or the Xaml2 skin if
					// not.
					if (gdiPlusFolder.HasContent())
					{
						return new TextPrinterReceiptPrinter(new GdiPlusTextPrinter(printerToCheck, pp.ReceiptMarginInMm, pp.ReceiptMaxWidthInMm, pp.ReceiptAdditionalBottomMarginInMm), null, gdiPlusFolder.FullName, 0, receiptLanguage);
					}
					else if (xamlFolder.Exists)
					{
						// Altrimenti utilizza lo skin Xaml.
						return new TextPrinterReceiptPrinter(new XamlGdiPlusTextPrinter(printerToCheck, pp.ReceiptMarginInMm, pp.ReceiptMaxWidthInMm, pp.ReceiptAdditionalBottomMarginInMm), null, xamlFolder.FullName, 0, receiptLanguage);
					}
					else
					{
						// Altrimenti utilizza lo skin Xaml2.
						return new TextPrinterReceiptPrinter(new XamlGdiPlusTextPrinter(printerToCheck, pp.ReceiptMarginInMm, pp.ReceiptMaxWidthInMm, pp.ReceiptAdditionalBottomMarginInMm), null, xaml2Folder.FullName, 0, receiptLanguage);
					}
				}
				else
				{
					// Other types, including an unmatched Auto, try Xaml, then GdiPlus, then
					// WindowsPrinter, and finally use Xaml2 without any check.
					if (xamlFolder.HasContent())
					{
						return new TextPrinterReceiptPrinter(new XamlTextPrinter(printerToCheck), null, xamlFolder.FullName, 0, receiptLanguage);
					}
					else if (gdiPlusFolder.HasContent())
					{
						return new TextPrinterReceiptPrinter(new GdiPlusTextPrinter(printerToCheck, pp.ReceiptMarginInMm, pp.ReceiptMaxWidthInMm, pp.ReceiptAdditionalBottomMarginInMm), null, gdiPlusFolder.FullName, 0, receiptLanguage);
					}
					else if (windowsPrinterFolder.HasContent())
					{
						return new TextPrinterReceiptPrinter(new RtfTextPrinter(printerToCheck, pp.ReceiptRtfMargin), null, windowsPrinterFolder.FullName, pp.ReceiptRtfMargin, receiptLanguage);
					}
					else
					{
						return new TextPrinterReceiptPrinter(new XamlTextPrinter(printerToCheck), null, xaml2Folder.FullName, 0, receiptLanguage);
					}
				}
			}

			// Restituisce la stampante di eccezione.
			return new ExceptionPrinterReceiptPrinter("Server per la stampa degli scontrini non raggiungibile");
		}

		internal IReceiptPrinter CreateReceiptPrinter()
		{
			// Settings are copied property by property into a FullReceiptPrinter, so both
			// overloads share one decision path.
			FullReceiptPrinter pp = new FullReceiptPrinter(string.Empty);
			AppSettings ss = Settings;
			CommonUtils.CopyPropertiesTo(ss, pp);

			return CreateReceiptPrinter(pp);
		}

		internal ReceiptWindowsPrinterType GetReceiptWindowsPrinterTypeToUse(string printer, ReceiptWindowsPrinterType defaultType)
		{
			if (defaultType == ReceiptWindowsPrinterType.Auto)
			{
				// Under Auto, any name starting with "NII ExD" in any letter case, or exactly
				// "TM200PLUS", yields GdiPlus. With an explicit type, the name is ignored.
				if (printer.StartsWith("NII ExD", StringComparison.OrdinalIgnoreCase) ||
					printer.Equals("TM200PLUS", StringComparison.OrdinalIgnoreCase))
				{
					// In questi casi è sempre meglio utilizzare il gdiPlus.
					return ReceiptWindowsPrinterType.GdiPlus;
				}
			}

			return defaultType;
		}

		protected override void AddApplicationResources(Action<Uri> add)
		{
			// Both are relative pack URIs into this assembly's resources, and BaseStyles is passed
			// before the default skin.
			add(new Uri(@"/ValnoRa.DiLand.WindowsApp;component/Skins/BaseStyles.xaml", UriKind.Relative));
			add(new Uri(@"/ValnoRa.DiLand.WindowsApp;component/Skins/Default/Skin.xaml", UriKind.Relative));
		}
	}
}
