// Test helper, no part of the product: new temp folders, and the kiosk's repository in one.
using System;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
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
		ReleaseDatabases();
		DiLandRepository.Current = new DiLandRepository(Path.Combine(folder, "Data"), Path.Combine(folder, "Cache"));
		DiLandRepository.Current.Connect(true, true, false);
		return DiLandRepository.Current;
	}

	/// <summary>A repository in the folder and a SQLite database beside it, without the repository's start-up.</summary>
	public static void NewDatabase(string folder)
	{
		ReleaseDatabases();
		DiLandRepository.Current = new DiLandRepository(Path.Combine(folder, "Data"), Path.Combine(folder, "Cache"));
		XpoDefault.DataLayer = XpoDefault.GetDataLayer(SQLiteConnectionProvider.GetConnectionString(Path.Combine(folder, "db.sqlite")), AutoCreateOption.DatabaseAndSchema);
	}

	/// <summary>
	/// Closes the current database connection and finalizes those earlier tests left, before a
	/// test makes its database: a left connection finalized later, whose file's inode the new file
	/// reused, failed SQLite reads on the new file (seen when composing forced a collection).
	/// </summary>
	public static void ReleaseDatabases()
	{
		if (XpoDefault.DataLayer != null && XpoDefault.DataLayer.Connection != null)
			XpoDefault.DataLayer.Connection.Close();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
}
