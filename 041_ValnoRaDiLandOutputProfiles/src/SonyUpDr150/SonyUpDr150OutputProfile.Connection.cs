using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	public sealed partial class SonyUpDr150OutputProfile
	{
		/// <summary>
		/// Asks the printer library for its connection and keeps that library and its output point
		/// when one printer answers. A missing library counts as no printer.
		/// </summary>
		private bool ConnectToPrinter(ISonyUpDrApi api)
		{
			IntPtr connectionInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SonyUpDr150.CONNECTIONINFO)));
			try
			{
				if (api.GetConnectionInfo(connectionInfo) != SonyUpDr150.ERROR_SUCCESS || Marshal.ReadInt16(connectionInfo) == 0)
					return false;
				// The first output point follows the count, as laid out in CONNECTIONINFO.
				int offset = Marshal.OffsetOf(typeof(SonyUpDr150.CONNECTIONINFO), "pOutputPoints").ToInt32();
				int size = Marshal.SizeOf(typeof(SonyUpDr150.OUTPUTPOINT));
				outputPoint = Marshal.AllocHGlobal(size);
				byte[] point = new byte[size];
				Marshal.Copy(new IntPtr(connectionInfo.ToInt64() + offset), point, 0, size);
				Marshal.Copy(point, 0, outputPoint, size);
				printerApi = api;
				return true;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			catch (EntryPointNotFoundException)
			{
				return false;
			}
			finally
			{
				Marshal.FreeHGlobal(connectionInfo);
			}
		}
	}
}
