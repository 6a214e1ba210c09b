using System;
using System.Collections;
using System.IO;
using System.Threading;
using RocketDivision.StarBurnX;

namespace ValnoRa.Extensions.StarBurn
{
	/// <summary>
	/// Writes files and folders to the disc of one burner drive. Sizes are in KB. StartWrite and
	/// Erase return at once: the work runs on its own thread, which reports progress, then
	/// completion (Percent int.MaxValue) or an error through the events.
	/// </summary>
	public class Burner
	{
		private const STARBURN_MEDIA_WRITE rewritableMedia = STARBURN_MEDIA_WRITE.STARBURN_MEDIA_CD_RW
			| STARBURN_MEDIA_WRITE.STARBURN_MEDIA_DVD_RW | STARBURN_MEDIA_WRITE.STARBURN_MEDIA_DVD_PLUS_RW;

		private Drive drive;
		private ArrayList paths = new ArrayList();
		private int estimatedSpace = 0;
		private string volumeLabel = string.Empty;
		private bool importTrack = true;

		public event ErrorEventHandler Error;
		public event OperationProgressEventHandler OperationProgress;

		internal Burner(Drive drive)
		{
			this.drive = drive;
		}

		public bool NoDisc
		{
			get { return drive == null || drive.State != STARBURN_DRIVE_STATE.STARBURN_DRIVE_STATE_READY; }
		}

		public bool Writeable
		{
			get { return !NoDisc && drive.DiscInfo.Status == STARBURN_DISC_STATUS.STARBURN_DISC_STATUS_EMPTY; }
		}

		public bool Erasable
		{
			get { return !NoDisc && (drive.DriveInfo.SupportedMediaWrite & rewritableMedia) != 0; }
		}

		public string VolumeLabel
		{
			get { return volumeLabel; }
			set { volumeLabel = value; }
		}

		/// <summary>
		/// Whether the tracks already on the disc are kept.
		/// </summary>
		public bool ImportTrack
		{
			get { return importTrack; }
			set { importTrack = value; }
		}

		public int FreeSpace
		{
			get { return NoDisc ? 0 : drive.DiscInfo.AvailableSize; }
		}

		/// <summary>
		/// The size of everything added so far.
		/// </summary>
		public int EstimatedSpace
		{
			get { return estimatedSpace; }
		}

		public void AddPath(string path)
		{
			paths.Add(path);
			estimatedSpace += Directory.Exists(path) ? ValnoRa.Common.CommonHelper.GetDirectorySize(path) : ValnoRa.Common.CommonHelper.GetFileSize(path);
		}

		public void StartWrite()
		{
			Run(delegate
			{
				DataBurnerClass dataBurner = new DataBurnerClass(drive, volumeLabel);
				dataBurner.OnProgress += delegate(int percent, int timeRemaining) { OnOperationProgress(percent); };
				foreach (string path in paths)
				{
					dataBurner.AddFileOrDirectory(path, Path.GetFileName(path));
				}
				dataBurner.Burn();
			});
		}

		public void Erase()
		{
			Run(delegate { drive.Erase(true); });
		}

		public void Close()
		{
			paths.Clear();
			drive = null;
		}

		private void Run(ThreadStart work)
		{
			new Thread(delegate()
			{
				try
				{
					work();
					OnOperationProgress(int.MaxValue);
				}
				catch (Exception ex)
				{
					if (Error != null)
					{
						Error(this, new ErrorEventArgs(0, ex.Message));
					}
				}
			}).Start();
		}

		private void OnOperationProgress(int percent)
		{
			if (OperationProgress != null)
			{
				OperationProgress(this, new OperationProgressEventArgs(percent));
			}
		}
	}
}
