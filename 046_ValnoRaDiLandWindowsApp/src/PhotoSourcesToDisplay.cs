namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// No labels. All is 0, OnlyFolders is 1 and Grid is 2.
	/// </summary>
	public enum PhotoSourcesToDisplay
	{
		All,

		OnlyFolders,

		Grid
	}
}
