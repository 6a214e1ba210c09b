using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.OutputProfiles.Shinko
{
	public sealed partial class ShinkoPrintLibrary
	{
		/// <summary>
		/// Reads the paper block (byte 0 is the paper code) into the installed paper; it stays as
		/// it was when the driver call fails.
		/// </summary>
		public void GetInstalledPaper()
		{
			uint pinfLen = 10;
			IntPtr pinfBuff = Marshal.AllocHGlobal(10);
			try
			{
				if (ShinkoPrintLibrary.chcusb_getPrinterInfo(ShinkoPrintLibrary.kPINFTAG_PAPER, pinfBuff, ref pinfLen))
					_installedPaper = Marshal.ReadByte(pinfBuff, 0);
			}
			finally
			{
				Marshal.FreeHGlobal(pinfBuff);
			}
		}
	}
}
