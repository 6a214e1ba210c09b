/*
 * Defines the photo model that event providers return for slideshows, with two sources behind it.
 * Selected, Quantity and Product are mutable values that callers set, while identity, names and
 * image access are abstract. LocalOrderableEventPhoto wraps a database EventPhoto and reads its
 * preview files. OutputProfileOrderableEventPhoto wraps a serialized EventPhotoInfo. It looks up
 * the newest version of the tiny preview under a base directory plus the photo's own subdirectory.
 */
using System.IO;
using ValnoRa.Base.IO;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.Library.Domain
{
	public abstract class OrderableEventPhoto
	{
		public bool Selected { get; set; }

		public int Quantity { get; set; }

		public Product Product { get; set; }

		public abstract int Oid { get; }

		public abstract string Name { get; }

		public abstract string SortId { get; }

		public abstract FileInfoEx GetFile();

		public abstract BitmapSource ThumbImage { get; }

		public abstract BitmapSource TinyImage { get; }

		public abstract FileInfoEx TinyImageFile { get; }
	}

	public class LocalOrderableEventPhoto : OrderableEventPhoto
	{
		private readonly EventPhoto eventPhoto;

		public LocalOrderableEventPhoto(EventPhoto eventPhoto)
		{
			this.eventPhoto = eventPhoto;
		}

		/// <summary>
		/// Returns the tiny preview file rather than a full-size one, whether or not it exists on
		/// disk.
		/// </summary>
		public override FileInfoEx GetFile()
		{
			return eventPhoto.PreviewTinyFile;
		}

		public override BitmapSource ThumbImage
		{
			get
			{
				// The tiny preview is preferred and the thumb preview is the fallback; null when
				// neither file exists.
				if (eventPhoto.PreviewTinyFile.Exists)
					return ImagingUtils.GetBitmapImage(eventPhoto.PreviewTinyFile.FullName, true);
				if (eventPhoto.PreviewThumbFile.Exists)
					return ImagingUtils.GetBitmapImage(eventPhoto.PreviewThumbFile.FullName, true);
				return null;
			}
		}

		public override int Oid
		{
			get { return eventPhoto.Oid; }
		}

		public override BitmapSource TinyImage
		{
			get
			{
				// There is no thumb fallback here, unlike ThumbImage.
				if (eventPhoto.PreviewTinyFile.Exists)
					return ImagingUtils.GetBitmapImage(eventPhoto.PreviewTinyFile.FullName, true);
				return null;
			}
		}

		public override FileInfoEx TinyImageFile
		{
			get { return eventPhoto.PreviewTinyFile; }
		}

		public override string Name
		{
			get { return eventPhoto.DisplayedName; }
		}

		public override string SortId
		{
			get { return eventPhoto.SortId; }
		}
	}

	public class OutputProfileOrderableEventPhoto : OrderableEventPhoto
	{
		private readonly Serialization.EventPhotoInfo eventPhotoInfo;
		private readonly string directory;

		public override int Oid
		{
			get { return eventPhotoInfo.Oid; }
		}

		public OutputProfileOrderableEventPhoto(Serialization.EventPhotoInfo eventPhotoInfo, string directory)
		{
			this.eventPhotoInfo = eventPhotoInfo;
			this.directory = directory;
		}

		public override string Name
		{
			get { return eventPhotoInfo.Name; }
		}

		public override string SortId
		{
			get { return eventPhotoInfo.SortId; }
		}

		public override FileInfoEx GetFile()
		{
			// Path is base directory, then the photo's subdirectory, then the latest version of
			// the Oid plus "_TINY_P.jpg"; for Oid 42 the name looked up is 42_TINY_P.jpg.
			DirectoryInfoEx directory = new DirectoryInfoEx(this.directory, true).GetChildDirectory(eventPhotoInfo.Directory);
			var mvfd = new MultiVersionFileDirectory(directory.FullName);
			FileInfoEx file = mvfd.GetLastVersionFile(eventPhotoInfo.Oid + "_TINY_P.jpg");
			return file;
		}

		public override BitmapSource ThumbImage
		{
			// Both image properties come from the same tiny preview file for this source.
			get { return TinyImage; }
		}

		public override FileInfoEx TinyImageFile
		{
			get
			{
				// Repeats the GetFile lookup on every read, so each access touches the file
				// system.
				DirectoryInfoEx directory = new DirectoryInfoEx(this.directory, true).GetChildDirectory(eventPhotoInfo.Directory);
				var mvfd = new MultiVersionFileDirectory(directory.FullName);
				return mvfd.GetLastVersionFile(eventPhotoInfo.Oid + "_TINY_P.jpg");
			}
		}

		public override BitmapSource TinyImage
		{
			get
			{
				DirectoryInfoEx directory = new DirectoryInfoEx(this.directory, true).GetChildDirectory(eventPhotoInfo.Directory);
				var mvfd = new MultiVersionFileDirectory(directory.FullName);
				FileInfoEx file = mvfd.GetLastVersionFile(eventPhotoInfo.Oid + "_TINY_P.jpg");
				// When no version of the file exists the image is null rather than an exception.
				if (file != null)
				{
					return ImagingUtils.GetBitmapImage(file.FullName, true);
				}
				return null;
			}
		}
	}
}
