/*
 * Passes an XML definition path and an MPEG output path to a native video builder, along with a
 * progress callback, and returns its integer result code unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Interop with the native video creation library.
	/// </summary>
	public sealed class VideoCreatorInterop
	{
		#region Constants
		public const int EC_SUCCESS=0;
		public const int EC_PARAM_INVALID=3;
		public const int EC_FAIL=4;
		public const int ERROR_XML_FILE=5;
		public const int ERROR_IMAGE_INVALID_PARAMETER=6;
		public const int ERROR_AUDIO_INVALID_PARAMETER=7;
		#endregion

		#region Delegate
		public delegate int MY_PROGRESS(int percent, IntPtr notUsed);
		#endregion

		#region DLL Import
		/// <summary>
		/// Uses the Cdecl calling convention; VideoCreator wraps its progress delegate with the
		/// same convention before passing it here.
		/// </summary>
		[DllImport("PhotoSlide.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern int createMpegVideo(string strmpegInfoPath,
			string strmpegPath, MulticastDelegate fpProgress);
		#endregion

		public static int CreateMpegVideo(string xmlPath, string mpegPath,
			MulticastDelegate deleg)
		{
			IntPtr ptrStr, ptrStr2;

			ptrStr = Marshal.StringToHGlobalAnsi(xmlPath);
			ptrStr2 = Marshal.StringToHGlobalAnsi(mpegPath);

			return createMpegVideo(xmlPath, mpegPath, deleg);
		}
	}
}
