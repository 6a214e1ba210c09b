/*
 * Two 64-bit coordinates at offsets 0 and 8, sixteen bytes in all.
 */
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {
	[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
	public struct POINT  {
		[FieldOffset(0)]
		public long x;
		[FieldOffset(8)]
		public long y;
	}
}
