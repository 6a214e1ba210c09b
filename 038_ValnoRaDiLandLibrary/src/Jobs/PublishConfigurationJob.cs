using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfigStorage;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Jobs
{
	/// <summary>
	/// Job per la pubblicazione di una configurazione dati sul server DiLand.
	/// </summary>
	public class PublishConfigurationJob : Job
	{
		/// <summary>
		/// Directory che rappresenta la configurazione da pubblicare.
		/// </summary>
		private readonly DirectoryInfoEx dirToPublish;

		/// <summary>
		/// Informazioni di login del client che sta pubblicando l'installazione.
		/// </summary>
		private readonly KioskConfigServiceLoginInfo loginInfo;

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="PublishConfigurationJob"/>.
		/// </summary>
		/// <param name="loginInfo">Informazioni di login.</param>
		/// <param name="directoryFullName">Nome completo della directory che contiene la configurazione da pubblicare.</param>
		/// <param name="configurationName">Nome della configurazione.</param>
		public PublishConfigurationJob(KioskConfigServiceLoginInfo loginInfo, string directoryFullName, string configurationName)
		{
			this.dirToPublish = new DirectoryInfoEx(directoryFullName, true);
			this.loginInfo = loginInfo;
			this.configurationName = configurationName;
		}

		/// <summary>
		/// Nome della configurazione.
		/// </summary>
		private readonly string configurationName;

		public override bool CancellationSupported
		{
			get
			{
				return true;
			}
		}

		public override bool ProgressSupported
		{
			get
			{
				return true;
			}
		}

		protected override int GetProgressMaximum()
		{
			// Counts every file at any depth, but OnExecute only publishes files directly in the
			// root and one level below it, so the maximum can exceed the progress actually
			// reached.
			return new DirectoryInfo(this.dirToPublish.FullName).GetFiles("*.*", SearchOption.AllDirectories).Count();
		}

		protected override void OnExecute()
		{
			//Creo il command xml e appendo direttamente gli hash dei file da caricare
			XElement commandXml = new XElement("Configuration");
			commandXml.Add(new XAttribute("Id", this.configurationName));
			commandXml.Add(new XAttribute("Name", string.Empty));
			commandXml.Add(new XAttribute("Username", this.loginInfo.Username));
			commandXml.Add(new XAttribute("Password", this.loginInfo.Password));
			commandXml.Add(new XAttribute("Software", this.loginInfo.Software));
			commandXml.Add(new XAttribute("CustomerKey", this.loginInfo.CustomerKey));

			XElement xmlFiles = new XElement("Files");
			commandXml.Add(xmlFiles);

			var filesToUpload = new System.Collections.Generic.List<FileInfoEx>();
			// Only one level of subdirectories is walked; files nested deeper are neither listed
			// in the command nor uploaded.
			foreach (var innerDir in dirToPublish.GetDirectories("*"))
			{
				foreach (var file in innerDir.GetFiles("*"))
				{
					// The hash is computed here for the manifest and again before upload, so a
					// file changed between the two reads is uploaded under a hash that differs
					// from the one declared.
					xmlFiles.Add(new XElement("File", new XAttribute("Hash", file.Hash()), new XAttribute("Name", file.Name), new XAttribute("Directory", innerDir.Name)));
					filesToUpload.Add(file);
				}
			}
			foreach (var file in dirToPublish.GetFiles("*"))
			{
				xmlFiles.Add(new XElement("File", new XAttribute("Hash", file.Hash()), new XAttribute("Name", file.Name), new XAttribute("Directory", string.Empty)));
				filesToUpload.Add(file);
			}

			var client = Utils.DiLandWebServiceUtils.GetStorageServiceClient();
			var publishId = client.BeginConfiguration(commandXml.ToString(SaveOptions.DisableFormatting));
			// With no publish id nothing is uploaded or committed, and the job ends without an
			// error.
			if (publishId.HasValue)
			{
				//Controllo se ci sono files da caricare
				foreach (var file in filesToUpload)
				{
					// Checked before each file, so a cancellation leaves the configuration begun
					// but never committed.
					this.CheckStatus(true);
					var hash = file.Hash();
					// Uploads are skipped for content the storage already holds by hash, so
					// identical files shared across configurations are sent once.
					if (!client.FileExists(hash))
					{
						DiLandWebServiceUtils.UploadFile(file.FullName, hash);
					}
					this.IncrementProgressValue(1);
				}

				// Commit runs only after every upload has completed; an exception from an upload
				// leaves the publish uncommitted.
				client.CommitConfiguration(publishId.Value);
			}
		}
	}
}
