/*
 * Polls a watched directory once per second and passes each file found there to the base class,
 * which moves it into the internal directory and raises the notifications. The poll is scheduled
 * on a JobScheduler from the constructor. OnRequestStop stops that scheduler, and the scheduler is
 * also registered for disposal with the worker. Name and pin are fixed values passed in at
 * construction, and no progress is reported.
 */
using System.Collections.Generic;
using System;

using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.WindowsApp.BluetoothReceivers
{
    /// <summary>
    /// Un ricevitore bluetooth che usa semplicemente un file watcher per cercare file da copiare localmente
    /// </summary>
    public class DirectoryWatcherBluetoothReceiver : BluetoothReceiver
    {
        private readonly string bluetoothName;
        private readonly string bluetoothPin;
        private readonly DirectoryInfoEx directoryToWatch;
        private readonly JobScheduler scheduler = new JobScheduler();

        #region Ctor

        public DirectoryWatcherBluetoothReceiver(string internalDirectoryFullName, string directoryToWatch, string bluetoothName, string bluetoothPin)
            : base(internalDirectoryFullName)
        {
            this.directoryToWatch = new DirectoryInfoEx(directoryToWatch, true);
            this.bluetoothName = bluetoothName;
            this.bluetoothPin = bluetoothPin;
            // Each tick lists the whole directory again, so a file skipped on one pass is picked
            // up on a later one.
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(Scan));
        }

        #endregion

        #region BluetoothReceiver

        public override string BluetoothName { get { return bluetoothName; } }
        public override string BluetoothPin { get { return bluetoothPin; } }
        public override bool SupportsProgress { get { return false; } }

        #endregion

        #region WorkerBase

        protected override void OnRequestStop()
        {
            scheduler.Stop();
        }
        protected override void OnStart()
        {
            
        }
        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);
            disposableObjects.Add(scheduler);
        }

        #endregion

        private void Scan()
        {
            // Serializes Scan calls on this instance. Overlapping ticks therefore cannot pass the
            // same file to NotifyNewFile at the same time, and a later pass lists the directory
            // only after the earlier pass has deleted its files.
            lock (this)
            {
                foreach (FileInfoEx fileInfo in directoryToWatch.GetFiles("*.*"))
                {
                    // Locked files, for example ones still being written, are skipped and retried
                    // on the next tick.
                    if (!fileInfo.IsLocked)
                    {
                        NotifyNewFile(fileInfo.FullName);
                    }
                }
            }
        }
    }
}
