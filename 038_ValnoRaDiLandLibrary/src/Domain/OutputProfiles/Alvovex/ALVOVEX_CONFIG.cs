/*
 * Declares fixed-layout structs that are marshaled as printer and cutter configuration, cutter
 * scale and offset, and contour options. Every field sits at an explicit byte offset, so each
 * struct must match the layout on the unmanaged side byte for byte.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {
	[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
	public struct ALVOVEX_CONFIG {
		[FieldOffset(0)]
		public int orientation;

		[FieldOffset(4)]
		public int printer_id;

		[FieldOffset(8)]
		public int cutter_id;
	}

	[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
	public struct ALVOVEX_CONFIG_CUTTER {
		//print這を通して表示するために必要な拡大率の相対値
		//5000が1:1;１対１です
		//5001以上　拡大 5000未満　縮小
		//例：333:1の2.5%は5125
		[FieldOffset(0)]
		public Int32 scale_x;

		[FieldOffset(4)]
		public Int32 scale_y;

		//印画紙の左上からのズレ位置
		[FieldOffset(8)]
		public Int32 offset_x;

		[FieldOffset(12)]
		public Int32 offset_y;

		[FieldOffset(16)]
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string opt1;

		/// <summary>
		/// With Unicode marshaling, opt1 holds 64 UTF-16 characters, which is 128 bytes. That puts
		/// opt2 at 16 + 128 = 144, and opt2 ends at 272.
		/// </summary>
		[FieldOffset(144)]
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string opt2;

	}

	[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
	public struct ALVOVEX_CONTOUR_OPTION {
		/// <summary>
		/// Each flag is marshaled as one byte, so the four flags fill offsets 0 to 3 before the
		/// ints that start at 4.
		/// </summary>
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U1)]
		public bool b_hole;

		[FieldOffset(1)]
		[MarshalAs(UnmanagedType.U1)]
		public bool b_inverse;

		[FieldOffset(2)]
		[MarshalAs(UnmanagedType.U1)]
		public bool b_extention;

		[FieldOffset(3)]
		[MarshalAs(UnmanagedType.U1)]
		public bool b_optimization;

		[FieldOffset(4)]
		public int threshold;

		[FieldOffset(8)]
		public int space;

		[FieldOffset(12)]
		public int min_size;
	}
}
