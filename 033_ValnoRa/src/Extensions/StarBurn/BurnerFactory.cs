using RocketDivision.StarBurnX;

namespace ValnoRa.Extensions.StarBurn
{
	public sealed class BurnerFactory
	{
		private BurnerFactory()
		{
		}

		/// <summary>
		/// A burner on the first drive StarBurn finds; with no drive the burner reports NoDisc.
		/// </summary>
		public static Burner CreateBurner()
		{
			return new Burner(Disc.GetFirstDrive());
		}
	}
}
