/*
 * Finds license keys among ready removable and fixed drives by their volume label. It reads each
 * key's License.dat and can read the serial number of the USB disk behind a drive letter.
 * GetHardwareKeys feeds both the connection check and the writing of an activation code to every
 * key. Serial lookup goes through the private USBSerialNumber helper. It maps a drive letter to a
 * physical disk with Win32_LogicalDiskToPartition, then takes that disk's serial from
 * Win32_DiskDrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.WindowsApp.Licensing;

namespace ValnoRa.DiLand.WindowsApp.Utils
{
    public static class HardwareKeyUtils
    {
        public static String HardwareKeyVolumeName
        {
            get
            {
                return DiLandApp.Core.SystemSettings.HardwareKeyVolumeName;
            }
        }

        public static IEnumerable<DriveInfo> GetHardwareKeys()
        {
            // Drives are yielded lazily, so each enumeration queries the drives again.
            foreach (var drive in IOUtils.GetReadyDrives(DriveType.Removable, DriveType.Fixed))
            {
                if (IsHardwareKey(drive)) yield return drive;
            }
        }

        public static FileInfoEx GetLicenseFile(DriveInfo drive)
        {
            // The license file always sits in the drive root, e.g. E:\License.dat.
            var licenseFileName = Path.Combine(drive.RootDirectory.FullName, "License.dat");
            return new FileInfoEx(licenseFileName);
        }

        public static string GetUSBSerialNumber(DriveInfo drive)
        {
            return GetUSBSerialNumber(drive, 0);
        }

        /// <summary>
        /// The key's serial number as its disk gives it in one of two forms: 0 the serial carried in
        /// the disk's PNP device id (as GetUSBSerialNumber(drive)), 1 the SerialNumber WMI reports
        /// for the disk drive. Null where that form is not read.
        /// </summary>
        public static string GetUSBSerialNumber(DriveInfo drive, int diskNumber)
        {
            var usbSerial = new USBSerialNumber { ReadsDiskSerialNumber = diskNumber == 1 };
            // Only the first two characters of the root path are passed, so "E:\" becomes "E:".
            return usbSerial.getSerialNumberFromDriveLetter(drive.RootDirectory.FullName.Substring(0,2));
        }

        public static Boolean IsHardwareKey(DriveInfo drive)
        {
            try
            {
                var isRemovableOrFixed = drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Fixed;

                if (isRemovableOrFixed)
                {
                    var rootPath = drive.RootDirectory.FullName;

                    if (Directory.Exists(rootPath))
                    {
                        // The label match ignores case and needs only the suffix, so
                        // "MyLicenseKey" qualifies.
                        if (drive.VolumeLabel.EndsWith("LicenseKey", StringComparison.OrdinalIgnoreCase)) return true;
                        if (drive.VolumeLabel.EndsWith("DiLandSafeKey", StringComparison.OrdinalIgnoreCase)) return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // Any error, such as reading the label of a drive that went away, is logged and
                // treated as not a key.
                LogManager.GenericLogger.Error("Errore in IsHardwareKey", e);
                return false;
            }

        }

        public static Boolean IsHardwareKeyConnected()
        {
            var keys = GetHardwareKeys().ToList();
            // The whole enumeration runs even though one key is enough.
            return keys.Count > 0;
        }

        public static void RegisterActivationCodeToAllHardwareKeys(String code)
        {
            var keys = GetHardwareKeys();

            // Each key is updated on its own, so a failure on one is logged and the rest still get
            // the code.
            foreach (var key in keys)
                try
                {
                    var licenseFile = GetLicenseFile(key);
                    var licence = new HardwareKeyLicenceFile(licenseFile.FullName);
                    // The new code goes first in the list, ahead of codes already stored.
                    licence.Codes.Insert(0, code);
                    licence.Save();
                }
                catch (Exception e)
                {
                    DiLandApp.Core.Logger.Error(e);
                }
        }

        private class USBSerialNumber
        {
            private string _driveLetter;
            private string _serialNumber;

            public bool ReadsDiskSerialNumber { get; set; }

            public string getSerialNumberFromDriveLetter(string driveLetter)
            {
                // The letter is upper-cased and given a colon, so "e" becomes "E:", matching the
                // form in the WMI Dependent value.
                _driveLetter = driveLetter.ToUpper();
                if (!(_driveLetter.Contains(":"))) _driveLetter += ":";
                matchDriveLetterWithSerial();
                
                return _serialNumber;
            }

            private string getValueInQuotes(string inValue)
            {
                string _returnValue = "";
                int _posStart = 0, _posEnd = 0;

                // Returns the text between the first two double quotes. For
                // Win32_LogicalDisk.DeviceID="E:" this yields E:.
                _posStart = inValue.IndexOf("\"");
                _posEnd = inValue.IndexOf("\"", _posStart + 1);
                _returnValue = inValue.Substring(_posStart + 1, _posEnd - _posStart - 1);
                return _returnValue;
            }


            private void matchDriveLetterWithSerial()
            {
                try
                {
                    // Any error in the WMI queries ends the lookup with a null serial.
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition"))
                    {
                        // Getting the Physical disk number that matches with the drive letter
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            string[] _strAry = null;
                            string _idDrive = null, _ltrDrive = null;

                            _ltrDrive = getValueInQuotes(queryObj["Dependent"].ToString());
                            _strAry = getValueInQuotes(queryObj["Antecedent"].ToString()).Split(',');
                            // Antecedent names a partition as "Disk #1, Partition #0". The part
                            // before the comma loses its first six characters "Disk #", leaving
                            // the disk number "1".
                            _idDrive = _strAry[0].Remove(0, 6).Trim();

                            if (_ltrDrive == _driveLetter)
                            {
                                using (var deviceCollection =
                                    new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                                {
                                    foreach (ManagementObject deviceObj in deviceCollection.Get())
                                    {
                                        try
                                        {
                                            // Only a USB disk whose physical drive name carries
                                            // that number is read. If several qualify, the last
                                            // one read wins.
                                            if ((deviceObj["Name"].ToString() == @"\\.\PHYSICALDRIVE" + _idDrive) &
                                                (deviceObj["InterfaceType"].ToString() == "USB"))
                                            {
                                                _serialNumber = parseSerialFromDeviceID(deviceObj["PNPDeviceID"].ToString());
                                                // The PNP-derived serial is always computed first
                                                // and is replaced when the disk's own SerialNumber
                                                // form is asked for.
                                                if (ReadsDiskSerialNumber) _serialNumber = deviceObj["SerialNumber"].ToString().Trim();
                                            }
                                        }
                                        catch
                                        {
                                            // An error reading one device clears the serial, but
                                            // the remaining devices are still checked.
                                            _serialNumber = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    _serialNumber = null;
                }
            }


            private string parseSerialFromDeviceID(string deviceId)
            {
                // The serial is the last backslash segment up to its first '&'. For
                // USBSTOR\DISK&VEN_X\ABC123&0 this gives ABC123.
                string[] splitDeviceID = deviceId.Split('\\');
                int arrayLen = splitDeviceID.Length - 1;
                string[] serialArray = splitDeviceID[arrayLen].Split('&');
                string serial = serialArray[0];
                return serial;
            }
        }
    }
}
