namespace ValnoRa.Base.Utils
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;

	public static class Win32Utils
	{
		public static string GetColorDirectory()
		{
			return Path.Combine(Environment.SystemDirectory, "spool", "drivers", "color");
		}

		public static double GetTotalMemoryInGigaBytes()
		{
			return new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / (1024d * 1024d * 1024d);
		}

		/// <summary>
		/// The product id of the Windows installation; empty where there is none.
		/// </summary>
		public static string GetWindowsCode()
		{
			return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId", null) as string ?? string.Empty;
		}

		/// <summary>
		/// Stops Windows from showing its critical-error and GP-fault dialogs for this process.
		/// </summary>
		public static void HideCriticalErrors()
		{
			SetErrorMode(SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX);
		}

		private const uint SEM_FAILCRITICALERRORS = 0x0001;
		private const uint SEM_NOGPFAULTERRORBOX = 0x0002;

		[DllImport("kernel32.dll")]
		private static extern uint SetErrorMode(uint mode);
	}
}
