using System;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Services.Burning;
using RocketDivision.StarBurnX;

namespace ValnoRa.Base.StarBurnTools
{
	public class StarBurnBurningService : IBurningService
	{
		#region IBurningService Members

		public Burner GetBurnerByName(string name)
		{
			// refresh all drives
			this.starBurnX.Refresh();
			// Refresh comes first so drives attached since construction are enumerated.
			DrivesClass drives = (DrivesClass)this.starBurnX.Drives;

			// enumerate all drives
			foreach (Drive drive in drives)
			{
				// this is the right drive if name passed is null or the drive matches the name
				if (name == null || drive.DriveInfo.Letter == name)
					return new StarBurnBurner(drive);
			}

			//not found
			return null;
		}

		public System.Collections.Generic.ICollection<string> GetBurnerNames()
		{
			System.Collections.Generic.List<string> burners = new System.Collections.Generic.List<string>();

			// refresh all drives
			this.starBurnX.Refresh();
			DrivesClass drives = (DrivesClass)this.starBurnX.Drives;

			// enumerate all drives
			foreach (Drive drive in drives)
			{
				burners.Add(drive.DriveInfo.Letter);
			}

			return burners;
		}

		#endregion

		/// <summary>
		/// StarBurnX is initialized once per service instance; every burner it hands out shares the
		/// drives it enumerated.
		/// </summary>
		public StarBurnBurningService()
		{
			this.InitializeStarBurn();
		}

		#region StarBurn

		private const string licenseKey = "<STARBURN_LICENSE_KEY>";
		private StarBurnXClass starBurnX;

		private void InitializeStarBurn()
		{
			// Create StarBurnXClass object
			this.starBurnX = new StarBurnXClass();

			byte rev;
			byte msc;
			bool isSPTDInstalled = false;
			// The transport depends on this check: IOCTL is chosen only when CheckSPTDDriver
			// reports the driver installed, otherwise the default transport is used. The rev and
			// msc outputs are not used.
			isSPTDInstalled = this.starBurnX.CheckSPTDDriver (out rev, out msc);

			// Initialize StarBurnXClass object
			this.starBurnX.InitializeEx(licenseKey, isSPTDInstalled == true ? STARBURN_TRANSPORT.STARBURN_TRANSPORT_IOCTL : STARBURN_TRANSPORT.STARBURN_TRANSPORT_DEFAULT);
		}

		#endregion
	}

	internal class StarBurnBurner : Burner
	{
		#region fields

		protected readonly Drive drive;
		private readonly Logger logger;

		#endregion

		public StarBurnBurner(Drive drive)
		{
			this.drive = drive;
			this.logger = LogManager.GetLogger(this);
		}

		#region Burner

		public override void Close()
		{
		}

		public override BurnJob CreateBurnJob(string volumeName, bool verifyAtEnd)
		{
			return new StarBurnBurnJob(volumeName, verifyAtEnd, this.drive);
		}

		public override void TrayEject()
		{
			this.drive.Eject();
		}

		public override void TrayClose()
		{
			this.drive.Load();
		}

		public override bool IsDiscInserted()
		{
			// try two times and return 'true' if 'true' at least once
			for (int i = 0; i < 2; i++)
			{
				try
				{
					// refresh the state
					this.drive.DiscInfo.Refresh();
					this.drive.DriveInfo.Refresh();
					this.logger.Info("IsDiscInserted", LogParams.Add("State", this.drive.State), null);

					bool success = this.drive.State == STARBURN_DRIVE_STATE.STARBURN_DRIVE_STATE_READY;
					if (success)
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					this.logger.Error(ex);
					// The pause happens only after an exception; a pass that merely finds the
					// drive not ready retries at once.
					System.Threading.Thread.Sleep(1000);
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the free space on the disc in megabytes.
		/// </summary>
		public override double GetFreeSpaceInMegaBytes()
		{
			try
			{
				double sectors = this.drive.DiscInfo.AvailableSize;
				double sectorSize = 2048;
				double megabyteSize = 1024;

				// AvailableSize counts 2048-byte sectors; dividing by 1024 before multiplying
				// keeps the intermediate small. Example: 359,844 sectors / 1024 * 2048 / 1024 =
				// about 702.8 MB. Any exception yields 0 rather than propagating.
				return sectors / megabyteSize * sectorSize / megabyteSize;
			}
			catch (Exception ex)
			{
				this.logger.Error(ex);
				return 0;
			}
		}

		/// <summary>
		/// Checks whether the inserted disc is writeable.
		/// </summary>
		/// <returns></returns>
		public override bool IsDiscWriteable()
		{
			try
			{
				// True if the drive supports writing any one of these CD or DVD formats and the
				// inserted disc still has space available for writing.
				bool writeable = ((int)this.drive.DriveInfo.SupportedMediaWrite & ((int)STARBURN_MEDIA_WRITE.STARBURN_MEDIA_CD_R
					| (int)STARBURN_MEDIA_WRITE.STARBURN_MEDIA_CD_RW
					| (int)STARBURN_MEDIA_WRITE.STARBURN_MEDIA_DVD_R
					| (int)STARBURN_MEDIA_WRITE.STARBURN_MEDIA_DVD_PLUS_R
					| (int)STARBURN_MEDIA_WRITE.STARBURN_MEDIA_DVD_RW
					| (int)STARBURN_MEDIA_WRITE.STARBURN_MEDIA_DVD_PLUS_RW
					)) != 0;

				writeable = writeable && this.drive.DiscInfo.AvailableSize > 0;

				return writeable;
			}
			catch (Exception ex)
			{
				this.logger.Error(ex);
				return false;
			}
		}

		public override bool IsDiscErasable()
		{
			try
			{
				return true;
			}
			catch (Exception ex)
			{
				this.logger.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Checks whether the inserted disc is completely blank.
		/// </summary>
		/// <returns></returns>
		public override bool IsDiscBlank()
		{
			try
			{
				return this.drive.DiscInfo.Status == STARBURN_DISC_STATUS.STARBURN_DISC_STATUS_EMPTY;
			}
			catch (Exception ex)
			{
				this.logger.Error(ex);
				return false;
			}
		}

		#endregion
	}

	internal class StarBurnBurnJob : BurnJob
	{
		#region fields

		private readonly Drive drive;

		#endregion

		public StarBurnBurnJob(string volumeName, bool verifyAtEnd, Drive drive)
			: base(volumeName)
		{
			this.drive = drive;
			this.verifyAtEnd = verifyAtEnd;
		}

		#region BurnJob

		readonly System.Collections.Generic.List<string> filesOrDirs = new System.Collections.Generic.List<string>();
		/// <summary>
		/// The constructor always overwrites this initializer.
		/// </summary>
		readonly bool verifyAtEnd = true;

		/// <summary>
		/// Adds a fileor directory to the burn job.
		/// </summary>
		/// <param name="fullPath"></param>
		public override void AddFileOrDirectory(string fullPath)
		{
			// (1) add to list
			this.filesOrDirs.Add(fullPath);
		}

		protected override void OnExecute()
		{
			DataBurnerClass dataBurner = new DataBurnerClass(this.drive, this.VolumeName);
			dataBurner.OnBufferUnderrun += this.OnBufferUnderrun;
			dataBurner.OnCloseSessionBegin += this.OnCloseSessionBegin;
			dataBurner.OnCloseSessionEnd += this.OnCloseSessionEnd;
			dataBurner.OnNameCollision += this.OnNameCollision;
			dataBurner.OnProgress += this.OnProgress;
			dataBurner.OnVerify += this.OnVerify;

			// (2) add each file or directory at the root of the disc, under a name not yet taken
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			foreach (string fileOrDir in this.filesOrDirs)
			{
				string name = this.GetUniqueFileSystemName(fileOrDir, names);
				names.Add(name.ToLower());
				dataBurner.AddFileOrDirectory(fileOrDir, name);
			}

			// (3) burn, then verify
			dataBurner.Burn();
			if (this.verifyAtEnd)
			{
				dataBurner.Verify();
			}
		}

		private string GetUniqueFileSystemName(string pathToAdd, System.Collections.Generic.ICollection<string> existingNames)
		{
			// remove path
			string name = new System.IO.FileInfo(pathToAdd).Name;

			// name already exists
			while (existingNames.Contains(name.ToLower()))
			{
				name = PathUtils.AppendSuffixToFileName(name, "x");
			}

			return name;
		}

		private void OnBufferUnderrun()
		{
			// the buffer has underrun --> bad!
			Logger.Info("OnBufferUnderrun", null, null);
		}

		private void OnCloseSessionBegin()
		{
			Logger.Info("OnCloseSessionBegin", null, null);
		}

		private void OnCloseSessionEnd()
		{
			Logger.Info("OnCloseSessionEnd", null, null);
		}

		private STARBURN_NAME_COLLISION_SOLUTION OnNameCollision(string ExistingFilePath, string AddingFilePath, ref string AddingFileName)
		{
			Logger.Info("OnNameCollision", LogParams.Add("ExistingFilePath", ExistingFilePath).And("AddingFilePath", AddingFilePath).And("AddingFileName", AddingFileName), null);
			// Name clashes on the disc are resolved by letting StarBurnX rename the incoming item;
			// AddingFileName is left unchanged here.
			return STARBURN_NAME_COLLISION_SOLUTION.STARBURN_NAME_COLLISION_SOLUTION_RENAME;
		}

		private void OnProgress(int Percent, int TimeRemaining)
		{
			Logger.Info("OnProgress", LogParams.Add("Percent", Percent).And("TimeRemaining", TimeRemaining), null);
			// Burn and verify both report on a 0 to 100 scale through the same progress call.
			ReportProgress(Percent, 100);
		}

		private void OnVerify(int Percent, int TimeRemaining)
		{
			Logger.Info("OnVerify", LogParams.Add("Percent", Percent).And("TimeRemaining", TimeRemaining), null);
			ReportProgress(Percent, 100);
		}

		#endregion
	}
}
