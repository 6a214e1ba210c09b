/*
 * Static helpers that enumerate WIA devices and return them wrapped as connected Scanner objects.
 * Every method creates its own DeviceManager and scans its DeviceInfos collection. Lookups return
 * the first match, or null when nothing matches. The typed overloads also filter by device type,
 * after translating the program's DeviceType value into the matching WiaDeviceType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WIA;

namespace ValnoRa.DiLand {
    public class ScannerHelper {
        /// <summary>
        /// Returns the ID of every installed WIA device, in the manager's enumeration order. The
        /// array is sized from Count before the loop fills it. No device is connected here.
        /// </summary>
        public static string[] GetDevices() {
            DeviceManager manager = new DeviceManagerClass();
            String[] devices = new String[manager.DeviceInfos.Count];

            int i = 0;
            foreach (DeviceInfo device in manager.DeviceInfos) {
                devices[i] = device.DeviceID;
                i++;
            }
            return devices;
        }

        /// <summary>
        /// Connects to every device returned by GetDevices and wraps each one. Each ID is resolved
        /// through GetDeviceByID, which builds a new manager per device. Any exception is
        /// swallowed, so the list holds only the devices added before the failure, and is empty if
        /// enumeration itself fails.
        /// </summary>
        public static IList GetScanners() {
            ArrayList list = new ArrayList();
            try {
                IList listDevice = GetDevices();
                if (listDevice != null && listDevice.Count > 0) {
                    Scanner s = null;
                    foreach (string deviceID in listDevice) {
                        s = GetDeviceByID(deviceID);
                        // GetDeviceByID returns null when no device has the ID, and that null is
                        // added to the list as it is.
                        list.Add(s);
                    }
                }
            }
            catch {
            }
            return list;
        }

        /// <summary>
        /// Finds the first device whose "Name" property equals deviceName exactly (an ordinal,
        /// case-sensitive comparison) and connects to it. Returns null if no device matches.
        /// </summary>
        public static Scanner GetDeviceByName(string deviceName) {
            DeviceManager manager = new DeviceManagerClass();
            Scanner device = null;
            foreach (DeviceInfo info in manager.DeviceInfos) {
                string currDeviceName = "";
                // Every property is scanned, so if "Name" appeared twice the last value would be
                // compared. A device with no Name property compares as "".
                foreach (Property property in info.Properties) {
                    if (property.Name == "Name") {
                        currDeviceName = property.get_Value().ToString();
                    }
                }
                if (currDeviceName.Equals(deviceName)) {
                    device = new Scanner(info.Connect());
                    break;
                }
            }
            return device;
        }

        /// <summary>
        /// Same lookup as the untyped overload, except that devices whose WIA type differs from the
        /// requested one are skipped before the name is read.
        /// </summary>
        public static Scanner GetDeviceByName(string deviceName, DeviceType type) {
            DeviceManager manager = new DeviceManagerClass();
            WiaDeviceType devType = 0;
            // Any DeviceType other than Camera, Scanner or Video maps to UnspecifiedDeviceType, so
            // such a call matches only devices that report an unspecified type.
            switch (type) {
                case (DeviceType.Camera):
                    devType = WiaDeviceType.CameraDeviceType;
                    break;
                case (DeviceType.Scanner):
                    devType = WiaDeviceType.ScannerDeviceType;
                    break;
                case (DeviceType.Video):
                    devType = WiaDeviceType.VideoDeviceType;
                    break;
                default:
                    devType = WiaDeviceType.UnspecifiedDeviceType;
                    break;
            }

            Scanner device = null;
            foreach (DeviceInfo info in manager.DeviceInfos) {
                if (info.Type.Equals(devType)) {
                    string currDeviceName = "";
                    foreach (Property property in info.Properties) {
                        if (property.Name == "Name") {
                            currDeviceName = property.get_Value().ToString();
                        }
                    }
                    if (currDeviceName.Equals(deviceName)) {
                        device = new Scanner(info.Connect());
                        break;
                    }
                }
            }
            return device;
        }

        /// <summary>
        /// Connects to the first device with exactly this DeviceID, or returns null if none has it.
        /// </summary>
        public static Scanner GetDeviceByID(string deviceID) {
            DeviceManager manager = new DeviceManagerClass();
            Scanner device = null;
            foreach (DeviceInfo info in manager.DeviceInfos) {
                if (info.DeviceID.Equals(deviceID)) {
                    device = new Scanner(info.Connect());
                    break;
                }
            }
            return device;
        }

        /// <summary>
        /// Requires both the ID and the translated WIA type to match. A correct ID with the wrong
        /// type returns null.
        /// </summary>
        public static Scanner GetDeviceByID(string deviceID, DeviceType type) {
            DeviceManager manager = new DeviceManagerClass();
            WiaDeviceType devType = 0;
            switch (type) {
                case (DeviceType.Camera):
                    devType = WiaDeviceType.CameraDeviceType;
                    break;
                case (DeviceType.Scanner):
                    devType = WiaDeviceType.ScannerDeviceType;
                    break;
                case (DeviceType.Video):
                    devType = WiaDeviceType.VideoDeviceType;
                    break;
                default:
                    devType = WiaDeviceType.UnspecifiedDeviceType;
                    break;
            }

            Scanner device = null;
            foreach (DeviceInfo info in manager.DeviceInfos) {
                if (info.DeviceID.Equals(deviceID) && info.Type.Equals(devType)) {
                    device = new Scanner(info.Connect());
                    break;
                }
            }
            return device;
        }
    }
}
