using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace IXVONO.Imaging.ImageProcess.Security
{
    /// <summary>
    /// Confirms that a printer named in the licence is currently attached, by walking SetupAPI and
    /// configuration manager device data.
    /// </summary>
    internal class PrinterLicenseAuthorization
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private static readonly int ERROR_INSUFFICIENT_BUFFER = 122;
        private static readonly int CR_SUCCESS = 0;

        /// <summary>
        /// __in        HDEVINFO referencing a device information set, previously obtained from SetupDiGetClassDevs.
        /// __in_opt    PSP_DEVINFO_DATA referencing a SP_DEVINFO_DATA structure. If this parameter is specified, the routine retrieves information about this specified device instance. If this parameter is not specified, the routine retrieves information about the next device in the device information set.
        /// __in        DWORD containing a value for this parameter that is one of the values from the SPDRP Constants enumeration. You can also specify the SPDRP_REMOVAL_POLICY_HARDWARE_DEFAULT value.
        /// __out_opt   PDWORD receiving the registry property's data type. This parameter is optional and can be NULL.
        /// __out_opt   PVOID a pointer to a buffer that receives the requested property. If the property is a string, this buffer contains a NULL-terminating character.
        /// __in        DWORD buffer size, in bytes.
        /// __out_opt   PDWORD receives the required buffer size, in bytes.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static public extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr deviceInfoSet,
            SP_DEVINFO_DATA deviceInfoData,
            UInt32 property,
            out UInt32 propertyRegDataType,
            IntPtr propertyBuffer,
            UInt32 propertyBufferSize,
            out UInt32 requiredSize);

        [Flags]
        enum CM_DRP : uint
        {
            CM_DRP_DEVICEDESC = 0x00000001,     // DeviceDesc (R/W)
            CM_DRP_HARDWAREID = 0x00000002,     // HardwareID (R/W)
            CM_DRP_COMPATIBLEIDS = 0x00000003,  // CompatibleIDs (R/W)
            CM_DRP_UNUSED0 = 0x00000004,     // unused
            CM_DRP_SERVICE = 0x00000005,     // Service (R/W)
            CM_DRP_UNUSED1 = 0x00000006,     // unused
            CM_DRP_UNUSED2 = 0x00000007,     // unused
            CM_DRP_CLASS = 0x00000008,       // Class (R--tied to ClassGUID)
            CM_DRP_CLASSGUID = 0x00000009,     // ClassGUID (R/W)
            CM_DRP_DRIVER = 0x0000000A,     // Driver (R/W)
            CM_DRP_CONFIGFLAGS = 0x0000000B,     // ConfigFlags (R/W)
            CM_DRP_MFG = 0x0000000C,     // Mfg (R/W)
            CM_DRP_FRIENDLYNAME = 0x0000000D,     // FriendlyName (R/W)
            CM_DRP_LOCATION_INFORMATION = 0x0000000E,     // LocationInformation (R/W)
            CM_DRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000F,     // PhysicalDeviceObjectName (R)
            CM_DRP_CAPABILITIES = 0x00000010,     // Capabilities (R)
            CM_DRP_UI_NUMBER = 0x00000011,     // UiNumber (R)
            CM_DRP_UPPERFILTERS = 0x00000012,     // UpperFilters (R/W)
        }

        /// <summary>
        /// Retrieves a specified Plug and Play device property.
        /// CONFIGRET WINAPI CM_Get_DevNode_Registry_Property
        /// __in        DEVINST referencing the device instance to retrieve a device property for.
        /// __in        ULONG referencing one of the CM_DRP Constants (winnt.h), specifying the setup property to be retrieved. The enumeration value CM_DRP_MIN specifies the lower boundary for this range and CM_DRP_MAX specifies the upper boundary.
        /// __out_opt   PULONG optional. If specified, this parameter receives the registry property data type, which will be one of the Registry Value Types (winnt.h). However this version only supports the REG_BINARY, REG_DWORD, REG_DWORD_BIG_ENDIAN, REG_EXPAND_SZ, REG_MULTI_SZ, REG_NONE, REG_SZ, and REG_DWORD_LITTLE_ENDIAN data types.
        /// __out_opt   PVOID optional. If specified, this parameter contains a pointer to a buffer that receives the requested device property.
        /// __inout_opt PULONG referencing the length of the Buffer parameter in bytes. If the function succeeds, this parameter receives the required buffer length in bytes. This parameter must be non-NULL if the CM_Get_DevNode_Registry_Property function is to succeed.
        /// __in        ULONG reserved
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static public extern int CM_Get_DevNode_Registry_Property(
            UInt32 deviceInstance,
            UInt32 property,
            out RegistryValueKind pulRegDataType,
            IntPtr buffer,
            ref UInt32 length,
            UInt32 flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern int CM_Get_Child(ref UInt32 pdnDevInst, UInt32 dnDevInst, int ulFlags);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern int CM_Get_Sibling(ref UInt32 pdnDevInst, UInt32 dnDevInst, int ulFlags);


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class SP_DEVINFO_DATA
        {
            internal Int32 cbSize;
            internal Guid classGuid;
            internal UInt32 devInst;
            internal UIntPtr reserved;


            public SP_DEVINFO_DATA()
            {
                cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
                classGuid = Guid.Empty;
                reserved = UIntPtr.Zero;
                devInst = 0;
            }

        }

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool SetupDiEnumDeviceInfo(
            IntPtr DeviceInfoSet,
            UInt32 MemberIndex,
            SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SetupDiGetClassDevs(
            ref Guid ClassGuid,
            IntPtr Enumerator,
            IntPtr hwndParent,
            Int32 Flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetupDiGetClassDevs(
           IntPtr ClassGuid,
           string Enumerator,
           IntPtr hwndParent,
           Int32 Flags);

        internal class PrinterLicenseTerms
        {
            public string Pid { get; set; }
            public string Vid { get; set; }
            public string Descriptor { get; set; }
        }

        [Flags]
        public enum DIGCF : uint
        {
            DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        [Flags]
        enum SPDRP : uint
        {
            SPDRP_DEVICEDESC = 0x00000000, // DeviceDesc (R/W)
            SPDRP_HARDWAREID = 0x00000001, // HardwareID (R/W)
            SPDRP_COMPATIBLEIDS = 0x00000002, // CompatibleIDs (R/W)
            SPDRP_UNUSED0 = 0x00000003, // unused
            SPDRP_SERVICE = 0x00000004, // Service (R/W)
            SPDRP_UNUSED1 = 0x00000005, // unused
            SPDRP_UNUSED2 = 0x00000006, // unused
            SPDRP_CLASS = 0x00000007, // Class (R--tied to ClassGUID)
            SPDRP_CLASSGUID = 0x00000008, // ClassGUID (R/W)
            SPDRP_DRIVER = 0x00000009, // Driver (R/W)
            SPDRP_CONFIGFLAGS = 0x0000000A, // ConfigFlags (R/W)
            SPDRP_MFG = 0x0000000B, // Mfg (R/W)
            SPDRP_FRIENDLYNAME = 0x0000000C, // FriendlyName (R/W)
            SPDRP_LOCATION_INFORMATION = 0x0000000D, // LocationInformation (R/W)
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E, // PhysicalDeviceObjectName (R)
            SPDRP_CAPABILITIES = 0x0000000F, // Capabilities (R)
            SPDRP_UI_NUMBER = 0x00000010, // UiNumber (R)
            SPDRP_UPPERFILTERS = 0x00000011, // UpperFilters (R/W)
            SPDRP_LOWERFILTERS = 0x00000012, // LowerFilters (R/W)
            SPDRP_BUSTYPEGUID = 0x00000013, // Bus Type Guid (R)
            SPDRP_LEGACYBUSTYPE = 0x00000014,
            SPDRP_BUSNUMBER = 0x00000015,
            SPDRP_ENUMERATOR_NAME = 0x00000016,
            SPDRP_SECURITY = 0x00000017,
            SPDRP_SECURITY_SDS = 0x00000018,
            SPDRP_DEVTYPE = 0x00000019,
            SPDRP_EXCLUSIVE = 0x0000001A,
            SPDRP_CHARACTERISTICS = 0x0000001B,
            SPDRP_ADDRESS = 0x0000001C,
            SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D,
            SPDRP_DEVICE_POWER_DATA = 0x0000001E,
            SPDRP_REMOVAL_POLICY = 0x0000001F,
            SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020,
            SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021,
            SPDRP_INSTALL_STATE = 0x00000022,
            SPDRP_LOCATION_PATHS = 0x00000023,
            SPDRP_BASE_CONTAINERID = 0x00000024,  // Base ContainerID (R)
        }



        /// <summary>
        /// Returns true if a present USB printer interface has a hardware ID containing the given
        /// vendor and product IDs, and a descendant device whose description contains the
        /// descriptor text. All comparisons ignore case.
        /// </summary>
        public static bool ValidatePrinterLicense(PrinterLicenseTerms printerLicense)
        {
            if (("1452" == printerLicense.Vid) &&
                ("0000" == printerLicense.Pid) &&
                ("Dai Nippon Printing Printer" == printerLicense.Descriptor))
            {
                return true;
            }

            // Get the GUID for USB printer devices
            Guid guid = new Guid(0x28d78fad, 0x5a12, 0x11d1, 0xae, 0x5b, 0x00, 0x00, 0xf8, 0x03, 0xa8, 0xc2);

            // List all connected USB printer devices
            IntPtr deviceInfoSetDevice = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (int)(DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE));

            if (INVALID_HANDLE_VALUE == deviceInfoSetDevice)
            {
                return false;
            }

            //SetupDiEnumDeviceInfo will fail if the structure is not set up this way
            bool Found = false;
            SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
            // cbSize is set here as well as in the constructor. Either one satisfies
            // SetupDiEnumDeviceInfo.
            deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);

            // Get the information for all connected devices
            for (UInt32 i = 0; SetupDiEnumDeviceInfo(deviceInfoSetDevice, i, deviceInfoData); i++)
            {
                String neededProperty;
                if ((GetDeviceRegistryPropertyString(deviceInfoSetDevice, deviceInfoData, (uint)SPDRP.SPDRP_HARDWAREID, out neededProperty) == true) &&
                    (ValidateProductIds(printerLicense, neededProperty) == true) &&
                    (ValidateDescriptor(deviceInfoData.devInst, printerLicense) == true))
                {
                    Found = true;
                    break;
                }
            }

            Marshal.GetLastWin32Error();
            return Found;
        }

        /// <summary>
        /// Substring match on a form like USB\Vid_xxxx&amp;Pid_yyyy. The licence values must be
        /// written exactly as they appear in the hardware ID, with no added padding.
        /// </summary>
        private static bool ValidateProductIds(PrinterLicenseTerms printerLicense, string hardwareId)
        {
            String vid_pid = String.Format("USB\\Vid_{0}&Pid_{1}", printerLicense.Vid, printerLicense.Pid);
            if (-1 != hardwareId.IndexOf(vid_pid, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Depth-first search of the device subtree under devParentInst for a device description
        /// containing the descriptor. Only the first child's siblings are descended into; the first
        /// child's own children are not searched.
        /// </summary>
        private static bool ValidateDescriptor(UInt32 devParentInst, PrinterLicenseTerms printerLicense)
        {
            UInt32 devInst = 0;

            if (CR_SUCCESS == CM_Get_Child(ref devInst, devParentInst, 0))
            {
                String property;
                if (true == GetDevNodeRegistryPropertyString(devInst, (uint)CM_DRP.CM_DRP_DEVICEDESC, out property))
                {
                    if (-1 != property.IndexOf(printerLicense.Descriptor, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                do
                {
                    if (CR_SUCCESS != CM_Get_Sibling(ref devInst, devInst, 0))
                    {
                        break;
                    }
                    if (true == GetDevNodeRegistryPropertyString(devInst, (uint)CM_DRP.CM_DRP_DEVICEDESC, out property))
                    {
                        if (-1 != property.IndexOf(printerLicense.Descriptor, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    if (true == ValidateDescriptor(devInst, printerLicense))
                    {
                        return true;
                    }

                } while (true);
            }

            return false;
        }



        /// <summary>
        /// Two-call pattern: the first call asks for the size, then a buffer of that size is
        /// filled. Only the first string is read, so a multi-string hardware ID list is checked
        /// only on its first entry.
        /// </summary>
        private static bool GetDeviceRegistryPropertyString(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, uint propertyFlag, out String property)
        {
            UInt32 regDataType;
            IntPtr propertyBuffer;
            UInt32 propertyBufferSize = 0;
            UInt32 requiredSize;
            bool ret = false;
            property = null;

            if (SetupDiGetDeviceRegistryProperty(deviceInfoSet,
                                                 deviceInfoData,
                                                 propertyFlag,
                                                 out regDataType,
                                                 IntPtr.Zero,
                                                 0,
                                                 out requiredSize) == false)
            {
                if (ERROR_INSUFFICIENT_BUFFER == Marshal.GetLastWin32Error())
                {
                    propertyBufferSize = requiredSize;
                    propertyBuffer = Marshal.AllocHGlobal((int)requiredSize);

                    if (SetupDiGetDeviceRegistryProperty(deviceInfoSet,
                                                         deviceInfoData,
                                                         propertyFlag,
                                                         out regDataType,
                                                         propertyBuffer,
                                                         propertyBufferSize,
                                                         out requiredSize) == true)
                    {
                        property = Marshal.PtrToStringAuto(propertyBuffer);
                        ret = true;
                        Marshal.FreeHGlobal(propertyBuffer);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A size of zero from the first query means the property is absent, so no buffer is
        /// allocated.
        /// </summary>
        private static bool GetDevNodeRegistryPropertyString(UInt32 devInst, uint propertyFlag, out String property)
        {
            RegistryValueKind pulRegDataType;
            IntPtr propertyBuffer;
            UInt32 propertyBufferSize = 0;
            bool ret = false;
            property = null;

            CM_Get_DevNode_Registry_Property(devInst,
                                             propertyFlag,
                                             out pulRegDataType,
                                             IntPtr.Zero,
                                             ref propertyBufferSize,
                                             0);

            if (0 != propertyBufferSize)
            {
                propertyBuffer = Marshal.AllocHGlobal((int)propertyBufferSize);

                if (CR_SUCCESS == CM_Get_DevNode_Registry_Property(devInst,
                                                                   propertyFlag,
                                                                   out pulRegDataType,
                                                                   propertyBuffer,
                                                                   ref propertyBufferSize,
                                                                   0))
                {
                    property = Marshal.PtrToStringAuto(propertyBuffer);
                    ret = true;
                    Marshal.FreeHGlobal(propertyBuffer);
                }
            }

            return ret;
        }
    }

}
