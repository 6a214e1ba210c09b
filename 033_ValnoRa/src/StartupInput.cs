/*
 * Sequential layout keeps the fields in declared order for passing to native code; the default
 * asks for version 1 and leaves DebugEventCallback as IntPtr.Zero.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal struct StartupInput
{
	public int GdiplusVersion;
	public IntPtr DebugEventCallback;
	public bool SuppressBackgroundThread;
	public bool SuppressExternalCodecs;

	public static StartupInput GetDefaultStartupInput()
	{
		return new StartupInput()
		{
			GdiplusVersion = 1,
			SuppressBackgroundThread = false,
			SuppressExternalCodecs = false,
		};
	}
}
