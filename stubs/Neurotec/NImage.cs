// Stand-in for Neurotec's NImage (part of a biometric engine, not to be had): an image held as a
// System.Drawing bitmap, which does the cropping and copying.
using System.Drawing;

namespace Neurotec.Images
{
	public class NImage
	{
		private readonly Bitmap bitmap;

		public NImage(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public uint Width => (uint)bitmap.Width;
		public uint Height => (uint)bitmap.Height;

		public NImage Crop(uint left, uint top, uint width, uint height)
		{
			return new NImage(bitmap.Clone(new Rectangle((int)left, (int)top, (int)width, (int)height), bitmap.PixelFormat));
		}

		public Bitmap ToBitmap()
		{
			return new Bitmap(bitmap);
		}
	}
}
