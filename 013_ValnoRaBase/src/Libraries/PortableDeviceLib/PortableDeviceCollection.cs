/*
 * Rebuilds the list of portable devices on each Refresh call, leaving out devices whose name
 * matches a local drive's volume label. Refresh clears the list and has the manager re-enumerate.
 * It then connects to each returned device only long enough to read its friendly name, and
 * disconnects it again whether or not it was added. Any device that throws while being opened is
 * logged and left out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PortableDeviceApiLib;
using ValnoRa.Base.Logging;
using ValnoRa.Base.IO;

namespace ValnoRa.Base.Libraries.PortableDeviceLib
{
    public class PortableDeviceCollection : Collection<PortableDevice>
    {
        private readonly PortableDeviceManager deviceManager;

        public PortableDeviceCollection()
        {
            deviceManager = new PortableDeviceManager();
        }

        public void Refresh()
        {
            Clear();

            deviceManager.RefreshDeviceList();

            var volumeLabelsToIgnore = GetVolumeLabelsToIgnore();

            // Passed in as the size of deviceIds; GetDevices writes back through ref the number of
            // ids it filled, and that value bounds the loop.
            uint numDevices = 32;

            string[] deviceIds = new string[numDevices];

            deviceManager.GetDevices(deviceIds, ref numDevices);

            for (int i = 0; i < numDevices; i++)
            {
                try
                {
                    var device = new PortableDevice(deviceIds[i]);

                    device.Connect();

                    // The finally calls Disconnect on every way out of this block, including the
                    // continue statements that skip a device.
                    try
                    {
                        // Lowercased to match the labels lowercased in GetVolumeLabelsToIgnore,
                        // e.g. a drive labelled Backup and a device named BACKUP both become
                        // backup, so that device is skipped.
                        var friendlyName = StringUtils.OrDefault(device.FriendlyName, "").ToLowerInvariant();

                        try
                        {
                            if (volumeLabelsToIgnore.Contains(friendlyName))
                                continue;

                            try
                            {
                                // A drive-style name such as c:\ counts as rooted and is skipped;
                                // if this check throws, the error is logged and the device is
                                // still added.
                                if (System.IO.Path.IsPathRooted(friendlyName))
                                    continue;
                            }
                            catch(Exception ex)
                            {
                                LogManager.GenericLogger.Error("PortableDeviceCollection.IsPathRooted", LogParams.Add("friendlyName", friendlyName), ex);
                            }
                        }
                        catch(Exception ex)
                        {
                            LogManager.GenericLogger.Error("PortableDeviceCollection.Refresh", LogParams.Add("friendlyName", friendlyName), ex);
                            continue;
                        }
                        
                        Add(device);
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }
                catch(Exception ex)
                {
                    LogManager.GenericLogger.Error(ex);
                }
            }
        }

        private ICollection<string> GetVolumeLabelsToIgnore()
        {
            var volumeLabels = new List<string>();

            // PnD activations
            volumeLabels.Add("LICENSEKEY");
            // PnD tokens
            volumeLabels.Add("DiLandSafeKey");

            foreach (var volume in IOUtils.GetReadyDrives(System.IO.DriveType.Removable, System.IO.DriveType.Fixed))
            {
                // volume label is user generated
                if (!string.IsNullOrEmpty(volume.VolumeLabel))
                    volumeLabels.Add(volume.VolumeLabel);
            }

            return volumeLabels.Select(x => x.ToLowerInvariant()).ToList();
        }
    }
}
