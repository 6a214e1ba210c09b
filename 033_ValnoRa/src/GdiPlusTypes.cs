/*
 * Declares an int-backed image type enum and a struct holding two pointers, Hook and Unhook.
 */
using System;

internal enum GdipImageTypeEnum : int
{
	Unknown = 0,
	Bitmap = 1,
	Metafile = 2
}

internal struct StartupOutput
{
	public IntPtr Hook;
	public IntPtr Unhook;
}
