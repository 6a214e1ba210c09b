/*
 * Holds fixed photo item sizes: an image size range of 50, a large thumbnail size of 1000 and a
 * minimum tiny width of 200.
 */
namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	public static class PhotoItemConsts
	{
		public const int ImageSizeRange = 50;
		public const int LargeThumbnailSize = 1000;
		public const int MinTinyWidth = 200;
	}
}
