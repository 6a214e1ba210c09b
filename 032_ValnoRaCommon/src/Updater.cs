using System;
using System.IO;
using System.Net;
using System.Threading;

namespace ValnoRa.Common
{
	/// <summary>
	/// Every CheckInterval minutes reads the remote version file (first line the version, second
	/// line the address of the installer) and, when that version is above the installed one,
	/// downloads the installer as Update.exe into the working folder. A failed check is tried
	/// again at the next interval.
	/// </summary>
	public class Updater
	{
		private Version installedVersion;
		private string remoteVersionUrl;
		private string workingDir;
		private int checkInterval = 60;
		private Timer timer;

		public Updater(Version installedVersion, string remoteVersionUrl, string workingDir)
		{
			this.installedVersion = installedVersion;
			this.remoteVersionUrl = remoteVersionUrl;
			this.workingDir = workingDir;
		}

		/// <summary>
		/// Minutes between two checks.
		/// </summary>
		public int CheckInterval
		{
			get { return checkInterval; }
			set { checkInterval = value; }
		}

		public void Start()
		{
			timer = new Timer(Check, null, TimeSpan.Zero, TimeSpan.FromMinutes(checkInterval));
		}

		private void Check(object state)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					string[] lines = client.DownloadString(remoteVersionUrl).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					if (new Version(lines[0].Trim()) > installedVersion)
					{
						CommonHelper.CreateDirectoryIfNeed(workingDir);
						string tempPath = Path.Combine(workingDir, "Update.tmp");
						client.DownloadFile(lines[1].Trim(), tempPath);
						CommonHelper.ForceDeleteFile(Path.Combine(workingDir, "Update.exe"));
						File.Move(tempPath, Path.Combine(workingDir, "Update.exe"));
						timer.Dispose();
					}
				}
			}
			catch
			{
			}
		}
	}
}
