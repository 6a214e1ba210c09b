/*
 * Wraps the native printer SDK for callers: the constructor takes one of the native-method
 * bindings and initializes the SDK through it, GetPrinters lists connected printers with a
 * size-query call followed by a fill call, and a static helper turns a media code into a size
 * label. Native access goes only through the injected object, so the subclass passed in decides
 * how calls reach the DLL.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    public class MitsubishiCPUSBXPMApi
    {
        private readonly MitsubishiCPUSBXPMNativeMethodsBase nativeMethods;

        public MitsubishiCPUSBXPMApi(MitsubishiCPUSBXPMNativeMethodsBase nativeMethods )
        {
            this.nativeMethods = nativeMethods;
            // The SDK is initialized here, once per instance, so it is ready before GetPrinters
            // makes its first search.
            this.nativeMethods.CPUXInit();
        }

        /// <summary>
        /// Codes 0x04 and 0x84 both give "13x18", and 0x0F and 0x8F both give "15x20"; any other
        /// code, such as 0x03 or 0x81, gives "None".
        /// </summary>
        public static string GetMediaTypeStringFromHex( UInt16 hex )
        {
            switch( hex )
            {
                case 0x01:
                    return "9x13";
                case 0x02:
                    return "10x15";
                case 0x04:
                case 0x84:
                    return "13x18";
                case 0x05:
                    return "15x23";
                case 0x0F:
                case 0x8F:
                    return "15x20";
                
                default:
                    return "None";
            }
        }

        public IEnumerable<CPDIDinfo> GetPrinters()
        {            
            Int32 sizeNeeded = 0;
            int numInfo = 0;
            List<CPDIDinfo> result = new List<CPDIDinfo>();

            // Step 1: determine how much memory buffer we need to
            // have to get all the information back.
            this.nativeMethods.CPUXSearchPrinters( IntPtr.Zero, 0, ref sizeNeeded, ref numInfo );

            // The first call passes a null buffer and size 0 and is read only for numInfo; if no
            // printers are reported, nothing is allocated and an empty list is returned.
            if( numInfo > 0 )
            {
                // count is fixed from the first call, so the loop reads exactly as many entries as
                // the buffer was sized for. With 2 printers, size is 2 × infoSize and entry i
                // starts at buffer + i × infoSize.
                var count = numInfo;
                int infoSize = Marshal.SizeOf( typeof( CPDIDinfo ) );
                int size = infoSize * count;

                IntPtr buffer = Marshal.AllocHGlobal( size );
                
                // Step 2: get malloc'd CP9 identification struct data.
                this.nativeMethods.CPUXSearchPrinters( buffer, size, ref sizeNeeded, ref numInfo );
                
                for( int i = 0; i < count; i++ )
                {
                    CPDIDinfo value = (CPDIDinfo)Marshal.PtrToStructure( new IntPtr( buffer.ToInt64() + i * infoSize ), typeof( CPDIDinfo ) );

                    var vid = Marshal.ReadInt16( buffer );
                    var pid = Marshal.ReadInt16( buffer, 2 );
                    var ptr = new IntPtr( buffer.ToInt64() + 4 );
                    Marshal.PtrToStringAnsi( ptr, 6 );
                    var size2 = Marshal.ReadInt16( buffer, 10 );

                    result.Add( value );
                }
                // The unmanaged block from AllocHGlobal is released here, after every entry has
                // been copied into a managed struct.
                Marshal.FreeHGlobal( buffer );
            }

            return result;
        }
    }
}
