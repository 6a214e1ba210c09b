/*
 * Saves and recalls directories by id through the IUsedDirectoryService taken from ServiceManager.
 */
namespace ValnoRa.Base.Utils {
	using ValnoRa.Base.IO;
	using ValnoRa.Base.Services.UsedDirectory;
	using System;

	public static class UsedDirectoryUtils {
		#region Public Methods and Operators

		public static string GetUsedDirectory(string usedDirectoryId, string defaultDirectory = null) {
			// Falls back to defaultDirectory when the id is null or empty, nothing is stored for
			// it, or DirectoryUtils.Exists rejects the stored path.
			if (!String.IsNullOrEmpty(usedDirectoryId)) {
				var service = ServiceManager.GetService<IUsedDirectoryService>();
				var usedDirectory = service.GetUsedDirectory(usedDirectoryId);

				if (usedDirectory != null && DirectoryUtils.Exists(usedDirectory)) {
					return usedDirectory;
				}
			}

			return defaultDirectory;
		}

		public static void SetUsedDirectory(string usedDirectoryId, string value) {
			var service = ServiceManager.GetService<IUsedDirectoryService>();

			// Stores value under the id as given, with no existence check.
			service.SetUsedDirectory(usedDirectoryId, value);
		}

		#endregion
	}
}
