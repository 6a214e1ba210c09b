/*
 * Declares the struct that the native library-info query fills in: callers set size to its
 * marshaled size first, and both strings travel as inline 201-character buffers.
 */
using System.Runtime.InteropServices;

namespace SDK_HP
{
    public class Header
    {
        public struct HPDRLGL_LibraryInfo
        {
            public uint size;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 201)]
            public string libName;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 201)]
            public string provider;

            public uint version;
        }
    }
}
