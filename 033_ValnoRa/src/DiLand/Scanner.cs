/*
 * Wraps a connected WIA device and snapshots its named properties into fields when the object is
 * built. The constructor walks the device's property collection once and keeps each recognised
 * name as its string value. Names it does not know are ignored, and known names the device does
 * not report stay null. DeviceID is the one property read live from the device. The numeric
 * properties are parsed from the stored strings each time they are read, and 0 is returned when
 * nothing was stored.
 */
using System;

using ValnoRa.Common;

namespace ValnoRa.DiLand {
    public class Scanner {
        #region Variabili Private
        
        private int _dpi;
        /// <summary>
        /// The connected device. It is kept so that DeviceID can be read from it, while every other
        /// value comes from the copied fields below.
        /// </summary>
        private WIA.Device _scanner;
        
        /// <summary>
        /// Each of these fields holds the ToString() of a WIA property value, or null if the device
        /// did not report that property.
        /// </summary>
        private string _item_name = null;
        private string _full_item_name = null;
        private string _item_flags = null;
        private string _unique_device_ID = null;
        private string _manufacturer = null;
        private string _description = null;
        private string _type = null;
        private string _port = null;
        private string _name = null;
        private string _server = null;
        private string _remote_device_id = null;
        private string _ui_class_id = null;
        private string _hardware_configuration = null;
        private string _baud_rate = null;
        private string _sti_generic_capabilities = null;
        private string _wia_version = null;
        private string _driver_version = null;
        private string _pnp_id_string = null;
        private string _sti_driver_version = null;
        private string _access_rights = null;
        private string _firmware_version = null;
        private string _private_tma_select = null;
        /// <summary>
        /// These bed-size, registration, resolution and scan-time strings are kept as text and are
        /// converted to int only when their properties are read.
        /// </summary>
        private string _horizontal_bed_size = null;
        private string _vertical_bed_size = null;
        private string _horizontal_bed_registration = null;
        private string _vertical_bed_registration = null;
        private string _horizontal_optical_resolution = null;
        private string _vertical_optical_resolution = null;
        private string _max_scan_time = null;
        #endregion

        #region Properties
        /// <summary>
        /// Read from the device on every call and not copied at construction, unlike every other
        /// property of this class.
        /// </summary>
        public string DeviceID {
            get {
                return _scanner.DeviceID;
            }
        }

        /// <summary>
        /// Null when the device has no "Item Name" property.
        /// </summary>
        public string ItemName {
            get {
                return this._item_name;
            }
        }

        public string FullItemName {
            get {
                return this._full_item_name;
            }
        }

        public string ItemFlags {
            get {
                return _item_flags;
            }
        }

        public string UniqueDeviceID {
            get {
                return _unique_device_ID;
            }
        }

        public string Manufacturer {
            get {
                return _manufacturer;
            }
        }

        public string Description {
            get {
                return _description;
            }
        }

        public string DeviceType {
            get {
                return _type;
            }
        }

        public string Port {
            get {
                return _port;
            }
        }

        /// <summary>
        /// The device's "Name" property. ScannerHelper.GetDeviceByName matches against the same
        /// property.
        /// </summary>
        public string DeviceName {
            get {
                return _name;
            }
        }

        public string Server {
            get {
                return _server;
            }
        }

        public string RemoteDeviceID {
            get {
                return _remote_device_id;
            }
        }

        public string UI_ClassID {
            get {
                return _ui_class_id;
            }
        }

        public string HardwareConfiguration {
            get {
                return _hardware_configuration;
            }
        }

        /// <summary>
        /// Text of the device's "BaudRate" property, whose name is written without a space in the
        /// constructor's switch.
        /// </summary>
        public string BaudRate {
            get {
                return _baud_rate;
            }
        }

        public string STI_GenericCapabilities {
            get {
                return _sti_generic_capabilities;
            }
        }

        public string WIA_Version {
            get {
                return _wia_version;
            }
        }

        public string DriverVersion {
            get {
                return _driver_version;
            }
        }

        public string PnP_ID_String {
            get {
                return _pnp_id_string;
            }
        }

        public string STI_DriverVersion {
            get {
                return _sti_driver_version;
            }
        }

        /// <summary>
        /// Parses "Horizontal Bed Size" with Int32.Parse under the current culture. A null or empty
        /// value gives 0, so 0 also stands for "not reported". For example, a stored "8500" returns
        /// 8500.
        /// </summary>
        public int HorizontalBedSize {
            get {
                if (!String.IsNullOrEmpty(_horizontal_bed_size))
                    return Int32.Parse(_horizontal_bed_size);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Same parsing rule as HorizontalBedSize, applied to "Vertical Bed Size". A missing value
        /// gives 0.
        /// </summary>
        public int VerticalBedSize {
            get {
                if (!String.IsNullOrEmpty(_vertical_bed_size))
                    return Int32.Parse(_vertical_bed_size);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Int32.Parse of "Horizontal Bed Registration", or 0 when the device did not report it.
        /// </summary>
        public int HorizontalBedRegistration {
            get {
                if (!String.IsNullOrEmpty(_horizontal_bed_registration))
                    return Int32.Parse(_horizontal_bed_registration);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Int32.Parse of "Vertical Bed Registration", or 0 when it was not reported.
        /// </summary>
        public int VerticalBedRegistration {
            get {
                if (!String.IsNullOrEmpty(_vertical_bed_registration))
                    return Int32.Parse(_vertical_bed_registration);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Parsed on each read from "Horizontal Optical Resolution". For example, "1200" gives
        /// 1200, and a missing value gives 0.
        /// </summary>
        public int HorizontalOpticalResolution {
            get {
                if (!String.IsNullOrEmpty(_horizontal_optical_resolution))
                    return Int32.Parse(_horizontal_optical_resolution);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Parsed on each read from "Vertical Optical Resolution", falling back to 0 when it is
        /// absent.
        /// </summary>
        public int VerticalOpticalResolution {
            get {
                if (!String.IsNullOrEmpty(_vertical_optical_resolution))
                    return Int32.Parse(_vertical_optical_resolution);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Int32.Parse of "Max Scan Time", or 0 when the device did not provide it.
        /// </summary>
        public int MaxScanTime {
            get {
                if (!String.IsNullOrEmpty(_max_scan_time))
                    return Int32.Parse(_max_scan_time);
                else
                    return 0;
            }
        }

        public string AccessRights {
            get {
                return _access_rights;
            }
        }

        public string FirmwareVersion {
            get {
                return _firmware_version;
            }
        }

        public string PrivateTMASelect {
            get {
                return _private_tma_select;
            }
        }
        #endregion
        
        #region Costruttore
        /// <summary>
        /// The device must already be connected; ScannerHelper passes the result of
        /// DeviceInfo.Connect(). Each property value is turned into text with ToString, whatever
        /// its WIA type. If a name appears more than once, the last value wins.
        /// </summary>
        public Scanner(WIA.Device device) {
            _scanner = device;
            foreach (WIA.Property property in device.Properties) {
                // The match is an exact, case-sensitive comparison with the WIA property name. A
                // driver that spells a name differently leaves the matching field null.
                switch (property.Name) {
                    case "Item Name":
                        // Each case stores the string form of the current value. Numeric values
                        // are converted back by the int properties above.
                        _item_name = property.get_Value().ToString();
                        break;
                    case "Full Item Name":
                        _full_item_name = property.get_Value().ToString();
                        break;
                    case "Item Flags":
                        _item_flags = property.get_Value().ToString();
                        break;
                    case "Unique Device ID":
                        _unique_device_ID = property.get_Value().ToString();
                        break;
                    case "Manufacturer":
                        _manufacturer = property.get_Value().ToString();
                        break;
                    case "Description":
                        _description = property.get_Value().ToString();
                        break;
                    case "Type":
                        _type = property.get_Value().ToString();
                        break;
                    case "Port":
                        _port = property.get_Value().ToString();
                        break;
                    case "Name":
                        _name = property.get_Value().ToString();
                        break;
                    case "Server":
                        _server = property.get_Value().ToString();
                        break;
                    case "Remote Device ID":
                        _remote_device_id = property.get_Value().ToString();
                        break;
                    case "UI Class ID":
                        _ui_class_id = property.get_Value().ToString();
                        break;
                    case "Hardware Configuration":
                        _hardware_configuration = property.get_Value().ToString();
                        break;
                    case "BaudRate":
                        _baud_rate = property.get_Value().ToString();
                        break;
                    case "STI Generic Capabilities":
                        _sti_generic_capabilities = property.get_Value().ToString();
                        break;
                    case "WIA Version":
                        _wia_version = property.get_Value().ToString();
                        break;
                    case "Driver Version":
                        _driver_version = property.get_Value().ToString();
                        break;
                    case "PnP ID String":
                        _pnp_id_string = property.get_Value().ToString();
                        break;
                    case "STI Driver Version":
                        _sti_driver_version = property.get_Value().ToString();
                        break;
                    // The numeric WIA properties are stored here as text too; the int conversion
                    // happens in the property getters.
                    case "Horizontal Bed Size":
                        _horizontal_bed_size = property.get_Value().ToString();
                        break;
                    case "Vertical Bed Size":
                        _vertical_bed_size = property.get_Value().ToString();
                        break;
                    case "Horizontal Bed Registration":
                        _horizontal_bed_registration = property.get_Value().ToString();
                        break;
                    case "Vertical Bed Registration":
                        _vertical_bed_registration = property.get_Value().ToString();
                        break;
                    case "Access Rights":
                        _access_rights = property.get_Value().ToString();
                        break;
                    case "Horizontal Optical Resolution":
                        _horizontal_optical_resolution = property.get_Value().ToString();
                        break;
                    case "Vertical Optical Resolution":
                        _vertical_optical_resolution = property.get_Value().ToString();
                        break;
                    case "Firmware Version":
                        _firmware_version = property.get_Value().ToString();
                        break;
                    case "Max Scan Time":
                        _max_scan_time = property.get_Value().ToString();
                        break;
                    case "Private TMA Select":
                        _private_tma_select = property.get_Value().ToString();
                        break;
                    // Unrecognised property names are skipped without error.
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
