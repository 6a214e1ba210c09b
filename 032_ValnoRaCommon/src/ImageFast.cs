using System.Drawing;
using System.IO;

namespace ValnoRa.Common
{
	public sealed class ImageFast
	{
		private ImageFast()
		{
		}

		/// <summary>
		/// Loads the image without checking its data, so reading the size is quick. The file is
		/// read into memory and not kept open.
		/// </summary>
		public static Image FromFile(string path)
		{
			return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)), false, false);
		}
	}
}
