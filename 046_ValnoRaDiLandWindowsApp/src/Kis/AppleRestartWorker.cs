/*
 * Watches WMI for Plug and Play entities bound to the USBAAPL service and, when one is created,
 * tries to bring the matching devices back to a working state. OnStart replaces any running
 * watcher with one that polls every second, and OnRequestStop stops it. On a creation event the
 * handler waits three seconds, then Restart counts entities whose name and status match: none logs
 * a warning, two logs success, and any other count starts recovery. Recovery cycles the devices
 * through an external devcon tool, then stops and restarts a Windows service; every error inside
 * Restart is logged, not thrown.
 */
using System;
using System.Linq;
using ValnoRa.Base.Workers;
using System.Management;
using System.Diagnostics;
using System.Threading;
using System.ServiceProcess;

namespace ValnoRa.DiLand.WindowsApp.Kis
{
    class AppleRestartWorker : WorkerBase
    {
        /// <summary>
        /// Null until OnStart runs; replaced each time the worker starts.
        /// </summary>
        ManagementEventWatcher watcher;

        #region WorkerBase derived methods
        protected override void OnRequestStop()
        {
            // Only stops the watcher; it stays assigned, so a later OnStart stops it again before
            // replacing it.
            if (watcher != null)
            {
                watcher.Stop();
            }
        }

        protected override void OnStart()
        {
            // Stops the previous watcher first, so two watchers do not both deliver events after a
            // restart.
            if (watcher != null)
            {
                watcher.Stop();
            }

            // __InstanceOperationEvent covers creation, deletion and modification;
            // WhenEventArrived acts on creations only.
            WqlEventQuery query = new WqlEventQuery(
                "select * " +
                "from __InstanceOperationEvent within 1 " +
                "where TargetInstance ISA 'Win32_PnPEntity' " +
                "and TargetInstance.Service = 'USBAAPL'");
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += WhenEventArrived;
            watcher.Start();
        }
        #endregion WorkerBase derived methods

        #region Private methods
        private void Restart()
        {
            try
            {
                ManagementObjectSearcher searcher = new
                ManagementObjectSearcher("Select * from Win32_PnPEntity where name like '%Apple%' and Status like '%OK%'");

                ManagementObjectCollection collection = searcher.Get();

                // The count of matching entities with OK status picks the branch: 0 warns and
                // stops, 2 is taken as mounted, and 1 or 3 and more fall into recovery below.
                if (collection.Count == 0)
                {
                    Logger.Info(" => WARNING: Apple device not found!");
                }
                else if (collection.Count == 2)
                {
                    Logger.Info(" => Apple device is correctly mounted!");
                }
                else
                {
                    // Queries again without the status filter, so entities in an error state are
                    // included.
                    collection = new ManagementObjectSearcher("Select * from Win32_PnPEntity where name like '%Apple%'").Get();

                    if (collection.Count == 1)
                    {
                        foreach (ManagementObject queryObj in collection)
                        {
                            string deviceID = (string)queryObj["DeviceID"];
                            string devicename = (string)queryObj["Name"];

                            Logger.Info(" => Working on Device ID: " + deviceID);

                            // The first three characters of the PnP device id give the bus; only
                            // USB entities are restarted. An id shorter than three characters
                            // throws and ends Restart through the catch below.
                            string busType = deviceID.Substring(0, 3);

                            if (busType.Equals("USB"))
                            {
                                RunDevCon("restart", deviceID);

                                Logger.Info(" => Restarted " + devicename);

                            }
                        }
                    }

                    // Uses the unfiltered result, so this runs only when exactly two entities
                    // exist; only those whose Status is not "OK" (ignoring case) are disabled and
                    // enabled again.
                    if (collection.Count == 2)
                    {
                        foreach (ManagementObject queryObj in collection)
                        {
                            string deviceID = (string)queryObj["DeviceID"];
                            string devicename = (string)queryObj["Name"];

                            Logger.Info(" => Working on Device ID: " + deviceID);

                            string status = (string)queryObj["Status"];

                            if (!string.Equals(status, "OK", StringComparison.OrdinalIgnoreCase))
                            {
                                RunDevCon("disable", deviceID);
                                Logger.Info(" => Disabled " + devicename);
                                RunDevCon("enable", deviceID);
                                Logger.Info(" => Enabled " + devicename);

                            }
                        }
                    }

                    {
                        // The service cycle runs in every recovery case, even when neither count
                        // branch above matched. If the service does not reach Stopped within 30
                        // seconds, WaitForStatus throws, Start is skipped and the error is logged.
                        ServiceController controller = new ServiceController("Apple Mobile Device");
                        controller.Stop();
                        Logger.Info("Service Stopped");
                        // Start is called only once the service has fully stopped.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));

                        controller.Start();
                        Logger.Info("Service Started");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Chooses the devcon path from the OS: major version 6 and above picks the x64 or x32 copy
        /// by OS bitness, lower versions use the Distrib path.
        /// </summary>
        private void RunDevCon(string command, string deviceID)
        {
            string devconPath = @"C:\Tools\Distrib\devcon.exe";

            if (Environment.OSVersion.Version.Major >= 6)
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    devconPath = @"C:\Tools\UTILITY\x64\devcon.exe";
                }
                else
                {
                    devconPath = @"C:\Tools\UTILITY\x32\devcon.exe";
                }
            }

            
            // If no executable exists at the chosen path, the command is skipped without error and
            // the caller still logs it as done.
            if (System.IO.File.Exists(devconPath))
            {
                ProcessStartInfo info = new ProcessStartInfo(devconPath);
                // Builds arguments such as: disable "@<device id>", with the id quoted after the @
                // prefix.
                info.Arguments = command + " \"@" + deviceID + "\"";
                info.CreateNoWindow = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                Process p = Process.Start(info);
                // Waits for devcon to exit and then one more second, which spaces out the disable
                // and enable calls made back to back.
                p.WaitForExit();

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on a thread owned by the watcher, so the sleep and Restart block that thread, not
        /// the worker's own.
        /// </summary>
        private void WhenEventArrived(object sender, EventArrivedEventArgs e)
        {
            Logger.Info(e.NewEvent.ClassPath.ClassName);

            switch (e.NewEvent.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    Thread.Sleep(3000);
                    Restart();
                    break;
            }
        }
        #endregion Private methods
    }
}
