/*
 * Declares a 64-bit flags enum of products whose values share bits, so XtraGrid (0x83) also
 * contains XtraEditors (0x02) and XtraNavBar (0x80) when tested bitwise.
 */
namespace DevExpress.Utils.About {
	using System;

	[Flags]
	public enum ProductKind : long {
		Default = 0,
		XtraGrid = 0x00000083,
		XtraEditors = 0x00000002,
		XtraBars = 0x00000086,
		XtraPrintingSystem = 0x00000008,
		XtraReports = 0x0000001a,
		XtraTreeList = 0x00000022,
		XtraVGrid = 0x00000042,
		XtraNavBar = 0x00000080,
		XtraPivotGrid = 0x0000010a,
		XtraScheduler = 0x00000202,
		XtraCharts = 0x0000040a,
		XtraLayout = 0x00000802,
		XPO = 0x00008000,
		ASPxGrid = 0x00010000,
		ASPxNavSuite = 0x00020000,
		DXperiencePro = 0x00000fff,
		/// <summary>
		/// Equals DXperiencePro OR'd with XPO, ASPxGrid and ASPxNavSuite: 0xfff | 0x8000 | 0x10000
		/// | 0x20000 = 0x38fff.
		/// </summary>
		DXperienceEnt = 0x00038fff
	}
}
