/*
 * Holds a shared product-number constant in a class that cannot be instantiated.
 */
namespace ValnoRa.DiLand.Domain
{
	public sealed class Consts
	{
		public const int FirstFotoLabProductNo = 10000;

		private Consts()
		{
		}
	}
}
