// Stand-in for Aurigma Graphics Mill codecs (not served): reading and writing images with their EXIF, IPTC,
// Adobe resources and XMP through Magick.NET.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ImageMagick;

namespace Aurigma.GraphicsMill.Codecs
{
	public class ImageReader : PipelineElement
	{
		private MagickImage image;

		public static ImageReader Create(string path)
		{
			return new ImageReader { image = new MagickImage(path) };
		}

		public int Width => (int)image.Width;

		public int Height => (int)image.Height;

		public ExifDictionary Exif => image.GetExifProfile() == null ? null : new ExifDictionary { Profile = image.GetExifProfile() };

		public IptcDictionary Iptc => image.GetIptcProfile() == null ? null : new IptcDictionary { Profile = image.GetIptcProfile() };

		public AdobeResourceDictionary AdobeResources => image.Get8BimProfile() == null ? null : new AdobeResourceDictionary { Profile = image.Get8BimProfile() };

		public string Xmp => image.GetXmpProfile() == null ? null : Encoding.UTF8.GetString(image.GetXmpProfile().ToByteArray());

		internal override MagickImage Process(MagickImage previous)
		{
			return image;
		}

		public override void Dispose()
		{
			image.Dispose();
		}
	}

	public class ImageWriter : PipelineElement
	{
		protected readonly string path;

		internal ImageWriter(string path)
		{
			this.path = path;
		}

		public static ImageWriter Create(string path)
		{
			string extension = Path.GetExtension(path).ToLowerInvariant();
			return extension == ".jpg" || extension == ".jpeg" ? new JpegWriter(path) : new ImageWriter(path);
		}

		// Like Graphics Mill's writers, writes no metadata that the caller did not hand to it: no profiles,
		// none of the EXIF values ImageMagick keeps as exif:* attributes (PNG text chunks), no orientation.
		internal override MagickImage Process(MagickImage image)
		{
			foreach (string profile in new[] { "exif", "iptc", "xmp", "8bim" })
				image.RemoveProfile(profile);
			foreach (string name in image.AttributeNames.Where(x => x.StartsWith("exif:")).ToList())
				image.RemoveAttribute(name);
			image.Orientation = ImageMagick.Orientation.Undefined;
			image.Write(path);
			return image;
		}
	}

	public class JpegWriter : ImageWriter
	{
		private int quality;

		public JpegWriter(string path, int quality = 75) : base(path)
		{
			this.quality = quality;
		}

		public ExifDictionary Exif { get; set; }

		public IptcDictionary Iptc { get; set; }

		public AdobeResourceDictionary AdobeResources { get; set; }

		public string Xmp { get; set; }

		public void Setup(JpegSettings settings)
		{
			quality = settings.Quality;
		}

		internal override MagickImage Process(MagickImage image)
		{
			image.Quality = (uint)quality;
			IExifProfile exif = Exif?.GetProfile();
			foreach (IImageProfile profile in new IImageProfile[] { exif, Iptc?.Profile, AdobeResources?.Profile })
				if (profile != null)
					image.SetProfile(profile);
			// ImageMagick writes the image's orientation over the EXIF one.
			IExifValue<ushort> orientation = exif?.GetValue(ExifTag.Orientation);
			if (orientation != null)
				image.Orientation = (ImageMagick.Orientation)orientation.Value;
			if (Xmp != null)
				image.SetProfile(new XmpProfile(Encoding.UTF8.GetBytes(Xmp)));
			image.Write(path, MagickFormat.Jpeg);
			return image;
		}
	}

	public class JpegSettings
	{
		internal readonly int Quality;

		public JpegSettings(int quality)
		{
			Quality = quality;
		}
	}

	public class PngSettings
	{
	}

	// The image's EXIF profile with the tags the caller sets, keyed 0xF000xxxx by their EXIF tag
	// number xxxx; a tag the image does not carry yet is left out.
	public class ExifDictionary : Dictionary<long, object>
	{
		internal IExifProfile Profile;

		internal IExifProfile GetProfile()
		{
			if (Profile == null && Count > 0)
				Profile = new ExifProfile();
			foreach (KeyValuePair<long, object> tag in this)
				foreach (IExifValue value in Profile.Values)
					if ((ushort)value.Tag == (ushort)(tag.Key & 0xFFFF))
						value.SetValue(value.IsArray ? tag.Value : System.Convert.ChangeType(tag.Value, value.GetValue().GetType()));
			return Profile;
		}
	}

	public class IptcDictionary
	{
		internal IIptcProfile Profile;
	}

	public class AdobeResourceDictionary
	{
		internal IEightBimProfile Profile;
	}

	public class XmpData
	{
		private string xml;

		public void Load(string xml)
		{
			this.xml = xml;
		}

		public string Save()
		{
			return xml;
		}
	}
}
