/*
 * Checks a remote XML descriptor for a newer build and stages its package. After the descriptor is
 * downloaded, the first update element with a condition that matches this machine is chosen; if
 * none matches, the whole file is read as a VersionInfo. If that version is newer than the
 * installed one and the descriptor differs from the last one acted on, the package goes to a
 * temporary file, is checked against its hash and is moved into place. Downloads block on a wait
 * handle, and a stop request cancels the one in progress.
 */
namespace ValnoRa.Base.Components
{
	using ValnoRa.Base.IO;
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Xml.Linq;

	public sealed class DefaultUpdater : Updater
	{
		public DefaultUpdater(Version installedVersion, string remoteVersionFileUrl, string workingDirectoryFullPath, string updateDestinationPath, TimeSpan dueTime, TimeSpan period)
			: base(updateDestinationPath, dueTime, period)
		{
			this.installedVersion = installedVersion;
			this.remoteVersionFileUrl = remoteVersionFileUrl;
			var directory = new DirectoryInfoEx(workingDirectoryFullPath, true);
			remoteVersionFile = directory.GetChildFile("RemoteVersion.xml");
			// Saved copy of the descriptor whose package was last verified; when its content
			// matches the new descriptor, there is nothing new to fetch.
			downloadedVersionFile = directory.GetChildFile("DownloadedVersion.xml");
		}

		public class VersionInfo
		{
			#region Public Fields

			public bool AutomaticInstallation = true;
			public string LastVersion = string.Empty;
			public string LastVersionCheck = string.Empty;
			public string LastVersionUrl = string.Empty;

			#endregion Public Fields
		}

		/// <summary>
		/// Missing or empty attributes pass, and a check that throws fails. For example, MinVersion
		/// "1.2" with installed 1.5 passes, and MinVersion "abc" fails.
		/// </summary>
		internal static bool CheckCondition(XElement element, string attribute, Func<string, bool> func)
		{
			var xAttribute = element.Attribute(attribute);
			if (xAttribute != null)
			{
				var value = xAttribute.Value;
				if (!string.IsNullOrEmpty(value))
					try
					{
						return func(value);
					}
					catch
					{
						return false;
					}
			}
			return true;
		}

		internal static VersionInfo GetVersionInfo(XElement element, EnvironmentInfo info)
		{
			// Walks every descendant in document order. Several Condition children act as
			// alternatives, and the first element with any passing condition wins.
			foreach (var update in element.Descendants())
				foreach (var condition in update.Descendants("Condition"))
					if (IsConditionOk(condition, info))
						return new VersionInfo
						{
							AutomaticInstallation = true,
							LastVersion = update.Attribute("Version").Value,
							LastVersionCheck = update.Attribute("Check").Value,
							LastVersionUrl = update.Attribute("Url").Value
						};
			// Null means no entry matched, and the caller then reads the file as a serialized
			// VersionInfo.
			return null;
		}

		internal static bool IsConditionOk(XElement condition, EnvironmentInfo info)
		{
			// All six checks must pass. ProcessorCount is compared as text, so "4" matches four
			// processors but "04" does not; OSVersion must be exactly equal.
			var collection = new[]
			{
				CheckCondition(condition, "MinVersion", x => new Version(x) <= info.InstalledVersion),
				CheckCondition(condition, "MaxVersion", x => new Version(x) >= info.InstalledVersion),
				CheckCondition(condition, "ProcessorCount", x => x.Equals(info.ProcessorCount.ToString())),
				CheckCondition(condition, "CurrentCulture", x => x.Equals(info.CurrentCulture, StringComparison.OrdinalIgnoreCase)),
				CheckCondition(condition, "CurrentUICulture", x => x.Equals(info.CurrentUICulture, StringComparison.OrdinalIgnoreCase)),
				CheckCondition(condition, "OSVersion", x => new Version(x) == info.OSVersion)
			};
			return collection.All(x => x);
		}

		protected override void OnRequestStop()
		{
			if (webClient != null)
			{
				this.Logger.Info("Interrompo download in corso");
				// Cancelling makes the completed event fire, which releases the wait in
				// DownloadFile.
				webClient.CancelAsync();
			}
			base.OnRequestStop();
		}

		protected override void VerifyAndDownloadUpdate(string updateDestinationPath)
		{
			// An empty URL turns checking off.
			if (!string.IsNullOrEmpty(remoteVersionFileUrl))
			{
				DownloadFile(remoteVersionFileUrl, remoteVersionFile.FullName);

				var versionInfo = GetVersionInfo(remoteVersionFile.FullName);
				if (versionInfo == null)
					versionInfo = SerializationUtils.DeserializeFromXmlFile<VersionInfo>(remoteVersionFile.FullName);

				var version = new Version(versionInfo.LastVersion);

				if (version > installedVersion)
					if (!downloadedVersionFile.Exists || !remoteVersionFile.EqualsByContent(downloadedVersionFile.FullName))
					{
						this.Logger.Info("Nuovo aggiornamento trovato");

						var updateDestinationFile = new FileInfoEx(updateDestinationPath);
						var updateTempFile = updateDestinationFile.GetTemporary(true);

						// At most two attempts are made; a hash mismatch falls through to the next
						// one.
						for (int attemptToUpdate = 0; attemptToUpdate < 2; attemptToUpdate++)
						{
							CheckStatus();
							this.Logger.Info("Tentativo di download del file");
							DownloadFile(versionInfo.LastVersionUrl, updateTempFile.FullName);
							CheckStatus();

							// The hash text is compared without regard to case.
							if (updateTempFile.Hash().Equals(versionInfo.LastVersionCheck, StringComparison.OrdinalIgnoreCase))
							{
								this.Logger.Info("File scaricato correttamente");
								updateTempFile.MoveTo(updateDestinationFile.FullName, true);
								// Saving the descriptor last marks this version as done only once
								// the package is in place.
								remoteVersionFile.MoveTo(downloadedVersionFile.FullName, true);
								break;
							}
						}
					}
			}
		}

		private readonly ValnoRa.Base.IO.FileInfoEx downloadedVersionFile;

		private readonly ManualResetEvent downloadWaitHandle = new ManualResetEvent(false);

		private readonly Version installedVersion;

		private readonly FileInfoEx remoteVersionFile;

		private readonly string remoteVersionFileUrl;

		/// <summary>
		/// Set only while a download runs, so OnRequestStop knows whether there is anything to
		/// cancel.
		/// </summary>
		private WebClient webClient;

		private void DownloadFile(string remoteFileUrl, string localPath)
		{
			FileUtils.SafeDeleteFile(localPath);

			webClient = new WebClient();

			try
			{
				webClient.DownloadFileCompleted += WhenWebClientDownloadFileCompleted;
				// Reset before starting, so WaitOne waits for this download instead of returning
				// on an earlier signal.
				downloadWaitHandle.Reset();
				webClient.DownloadFileAsync(new Uri(remoteFileUrl), localPath);
				downloadWaitHandle.WaitOne();
			}
			finally
			{
				webClient.Dispose();
				webClient = null;
			}
		}

		private VersionInfo GetVersionInfo(string path)
		{
			var element = XElement.Load(path);

			var environmentInfo = new EnvironmentInfo
				{
					InstalledVersion = installedVersion,
					OSVersion = Environment.OSVersion.Version,
					ProcessorCount = Environment.ProcessorCount,
					CurrentCulture = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName,
					CurrentUICulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
				};
			return GetVersionInfo(element, environmentInfo);
		}

		internal class EnvironmentInfo
		{
			#region Public Properties

			public string CurrentCulture { get; set; }

			public string CurrentUICulture { get; set; }

			public Version InstalledVersion { get; set; }

			public Version OSVersion { get; set; }

			public int ProcessorCount { get; set; }

			#endregion Public Properties
		}

		private void WhenWebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// This handler only signals; it does not inspect an error or cancellation in the event
			// arguments, so a bad package shows up as a hash mismatch.
			downloadWaitHandle.Set();
		}
	}
}
