using System.Collections;
using System.IO;

namespace ValnoRa.Common
{
	public sealed class DriveHelper
	{
		private DriveHelper()
		{
		}

		/// <summary>
		/// The root folders ("D:\") of the drives of that type, ready or not.
		/// </summary>
		public static ArrayList GetDrivesByType(DriveType type)
		{
			ArrayList drives = new ArrayList();
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				if (ConvertDriveType(drive.DriveType) == type)
				{
					drives.Add(drive.Name);
				}
			}
			return drives;
		}

		private static DriveType ConvertDriveType(System.IO.DriveType type)
		{
			switch (type)
			{
				case System.IO.DriveType.Removable:
					return DriveType.Removable;
				case System.IO.DriveType.Fixed:
					return DriveType.Fixed;
				case System.IO.DriveType.Network:
					return DriveType.Network;
				case System.IO.DriveType.CDRom:
					return DriveType.CompactDisc;
				default:
					return DriveType.Unknown;
			}
		}
	}
}
