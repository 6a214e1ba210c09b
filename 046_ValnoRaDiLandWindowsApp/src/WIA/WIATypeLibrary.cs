using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Permissions;

namespace WIA
{
	/// <summary>
	/// The numeric values cross the COM boundary as device type codes, so they must not be
	/// renumbered.
	/// </summary>
	[Guid("E1FCB780-C848-4076-9637-7609156F47A2")]
	public enum WiaDeviceType
	{
		/// <summary>
		/// WIA device is an unknown device type.
		/// </summary>
		UnspecifiedDeviceType = 0,
		/// <summary>
		/// WIA device is a scanner.
		/// </summary>
		ScannerDeviceType = 1,
		/// <summary>
		/// WIA device is a camera.
		/// </summary>
		CameraDeviceType = 2,
		/// <summary>
		/// WIA device is a video camera.
		/// </summary>
		VideoDeviceType = 3
	}

	/// <summary>
	/// WIA Items interface.
	/// </summary>
	[ComImport, Guid("68F2BF12-A755-4E2B-9BCD-37A22587D078")]
	public interface IItem
	{
		/// <summary>
		/// WIA ItemID property.
		/// </summary>
		string ItemID
		{
			// With no InterfaceType attribute this interface is dual, so member order fixes the
			// vtable slots; reordering or inserting members makes calls land on the wrong method.
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// WIA Properties collection.
		/// </summary>
		Properties Properties
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// WIA Formats collection.
		/// </summary>
		Formats Formats
		{
			// DispIds follow the COM interface's numbering, not this file's order, so they need
			// not be consecutive.
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// Uses to transfer image from WIA device.
		/// </summary>
		/// <param name="FormatID">Format ID of received image.</param>
		/// <returns>Image object (use ImageFile property to get ImageFile object)</returns>
        [DispId(7)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Transfer([MarshalAs(UnmanagedType.BStr), In] string FormatID = "{00000000-0000-0000-0000-000000000000}");
	}
}
