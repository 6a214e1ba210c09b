/*
 * Read-only view of a composition image: file name, size, angle, commands and crop rectangle.
 */
using System.Collections;
using System.Drawing;

namespace ValnoRa.DiLand
{
	public interface ICompositionImage
	{
		string FileName { get; }
		int Height { get; }
		int Width { get; }
		int Angle { get; }
		IList Commands { get; }
		Rectangle CropRegion { get; }
	}
}
