// Test helper, no part of the product: new temp folders, and the kiosk's repository in one.
using System;
using System.IO;
using ValnoRa.DiLand.Library.Domain;

internal static class TestRepository
{
	public static string NewFolder()
	{
		return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
	}

	/// <summary>A repository in the folder (a new one unless given), made the current one and connected.</summary>
	public static DiLandRepository Connect(string folder = null)
	{
		folder = folder ?? NewFolder();
		DiLandRepository.Current = new DiLandRepository(Path.Combine(folder, "Data"), Path.Combine(folder, "Cache"));
		DiLandRepository.Current.Connect(true, true, false);
		return DiLandRepository.Current;
	}
}
