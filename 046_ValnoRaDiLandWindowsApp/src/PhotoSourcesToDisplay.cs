namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// No labels. All is 0 and OnlyFolders is 1.
	/// </summary>
	public enum PhotoSourcesToDisplay
	{
		All,

		OnlyFolders
	}
}
