namespace ValnoRa.Base.Components
{
	using System;

	/// <summary>
	/// A file for the <see cref="Downloader"/>: where it comes from, where it goes, and what runs once it is there.
	/// </summary>
	public class DownloadFile
	{
		public DownloadFile(Uri uri, string destinationFullPath, Action completed)
		{
			Uri = uri;
			DestinationFullPath = destinationFullPath;
			Completed = completed;
		}

		/// <summary>
		/// The request's address, with its headers (e.g. an authorization) sent along.
		/// </summary>
		public DownloadFile(System.Net.HttpWebRequest request, string destinationFullPath, Action completed)
			: this(request.RequestUri, destinationFullPath, completed)
		{
			Headers = request.Headers;
		}

		public Uri Uri { get; private set; }

		public System.Net.WebHeaderCollection Headers { get; private set; }

		public string DestinationFullPath { get; private set; }

		public Action Completed { get; private set; }

		public override string ToString()
		{
			return Uri + " => " + DestinationFullPath;
		}
	}
}
