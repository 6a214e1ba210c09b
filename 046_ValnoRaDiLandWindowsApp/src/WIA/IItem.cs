/*
 * COM interop view of a WIA item, embedded by type identifier and bound by the shown GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace WIA
{
    [
    ComImport,
    TypeIdentifier,
    Guid("68F2BF12-A755-4E2B-9BCD-37A22587D078")]
    public interface IItem
    {
        string ItemID { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)]
                          get; }

        Properties Properties { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)]
                                get; }

        Formats Formats { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)]
                          get; }

        /// <summary>
        /// Members are reached through their DispIds, which must match the COM type. Transfer
        /// returns a VARIANT as object, so callers must cast it.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Transfer([In, MarshalAs(UnmanagedType.BStr)] string FormatID = "{00000000-0000-0000-0000-000000000000}");
    }
}
