using RocketDivision.StarBurnX;

namespace ValnoRa.Extensions.StarBurn
{
	public sealed class Disc
	{
		private Disc()
		{
		}

		internal static Drive GetFirstDrive()
		{
			StarBurnXClass starBurn = new StarBurnXClass();
			starBurn.Refresh();
			foreach (Drive drive in starBurn.Drives)
			{
				return drive;
			}
			return null;
		}

		/// <summary>
		/// Ejects the disc of the first burner drive, if there is one.
		/// </summary>
		public static void Eject()
		{
			Drive drive = GetFirstDrive();
			if (drive != null)
			{
				drive.Eject();
			}
		}
	}
}
