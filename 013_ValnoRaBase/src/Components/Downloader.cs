namespace ValnoRa.Base.Components
{
	using System.IO;
	using System.Net;
	using ValnoRa.Base.Workers;

	/// <summary>
	/// Downloads queued files one at a time on its own thread. A file is written under a temporary name and
	/// renamed when complete, so its destination never holds a partial download.
	/// </summary>
	public class Downloader : AsyncProcessor<DownloadFile>
	{
		public Downloader()
		{
			Start();
		}

		protected override void Process(DownloadFile item)
		{
			var tempFullPath = item.DestinationFullPath + ".download";
			using (var webClient = new WebClient())
			{
				if (item.Headers != null)
					webClient.Headers.Add(item.Headers);
				webClient.DownloadFile(item.Uri, tempFullPath);
			}
			File.Delete(item.DestinationFullPath);
			File.Move(tempFullPath, item.DestinationFullPath);
			if (item.Completed != null)
			{
				item.Completed();
			}
		}
	}
}
