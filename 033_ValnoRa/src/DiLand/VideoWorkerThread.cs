using System;
using System.IO;
using ValnoRa.Common.Threading;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Makes the video of an order from the .jpg and .mp3 files of a folder, reporting the
	/// native library's progress.
	/// </summary>
	public class VideoWorkerThread : WorkerThread
	{
		private string videoFileName;
		private string mediaPath;
		private int imageDuration;
		private string transition;
		// Kept in a field so the callback stays alive while the native library holds it.
		private VideoCreatorInterop.MY_PROGRESS progress;

		public VideoWorkerThread(string videoFileName, string mediaPath, int imageDuration, string transition)
		{
			this.videoFileName = videoFileName;
			this.mediaPath = mediaPath;
			this.imageDuration = imageDuration;
			this.transition = transition;
			progress = new VideoCreatorInterop.MY_PROGRESS(OnVideoProgress);
		}

		protected override string GetOperation()
		{
			return "STR_Op_CreatingVideo";
		}

		protected override void DoWork()
		{
			VideoCreator.CreateVideo(videoFileName, Path.Combine(mediaPath, "definition.xml"), mediaPath, imageDuration, transition, 0, progress);
		}

		private int OnVideoProgress(int percent, IntPtr notUsed)
		{
			OnProgressChanged(GetOperation(), percent, 100);
			return 0;
		}
	}
}
