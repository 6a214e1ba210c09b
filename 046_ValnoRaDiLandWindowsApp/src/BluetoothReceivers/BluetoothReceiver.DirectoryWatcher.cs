/*
 * Each received file is copied into an internal directory, its source is deleted, and then
 * FileReceived and a ProgressChanged of 0 are raised. DirectoryWatcherBluetoothReceiver produces
 * these files by polling a watched directory once a second and passing every file not reported
 * locked to NotifyNewFile. The polling job is scheduled in the constructor, not in OnStart.
 * OnRequestStop halts the scheduler, and the scheduler is also registered for disposal with the
 * worker.
 */
using System;
using ValnoRa.Base.Workers;

namespace ValnoRa.DiLand.WindowsApp.BluetoothReceivers {

    public abstract class BluetoothReceiver: WorkerBase, ValnoRa.Base.INotifyProgressChanged
    {

        /// <summary>
        /// Destination for received files, and the directory that ReceivedFiles lists.
        /// </summary>
        private readonly ValnoRa.Base.IO.DirectoryInfoEx internalDirectory;

        #region INotifyProgressChanged Members

        public event EventHandler FileReceived;

        public abstract string BluetoothName { get; }

        public virtual string BluetoothPin { get { return null; } }

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        public System.Collections.Generic.ICollection<ValnoRa.Base.IO.FileInfoEx> ReceivedFiles
        {
            // Reads the directory again on each access, so it shows the files present at that
            // moment, including those NotifyNewFile copied in.
            get { return internalDirectory.GetFiles("*"); }
        }

        public virtual bool SupportsProgress { get { return false; } }
        #endregion

        public BluetoothReceiver(string internalDirectoryFullName) {
            internalDirectory = new ValnoRa.Base.IO.DirectoryInfoEx(internalDirectoryFullName, true);
        }

        protected void NotifyNewFile(string fileFullName)
        {
            // The target name comes from GetUniqueChildFile, based on the source file name, and
            // the copy may replace an existing target. If Copy throws, the source is not deleted
            // and no events are raised.
            System.IO.File.Copy(fileFullName, internalDirectory.GetUniqueChildFile(System.IO.Path.GetFileName(fileFullName)).FullName, true);
            ValnoRa.Base.IO.FileUtils.SafeDeleteFile(fileFullName);
            OnFileReceived();
            // Progress is reported as 0 after each completed file.
            OnProgressChanged(0);
        }

        protected virtual void OnFileReceived() {
            if (FileReceived != null)
                ValnoRa.Base.Utils.DelegateUtils.Invoke(FileReceived, new object[] { this, EventArgs.Empty });
        }

        protected virtual void OnProgressChanged(int progressPercentage)
        {
            ValnoRa.Base.Utils.DelegateUtils.Invoke(ProgressChanged, new object[] { this, new System.ComponentModel.ProgressChangedEventArgs(progressPercentage, null) });
        }
    }

    public class DirectoryWatcherBluetoothReceiver: BluetoothReceiver
    {
        private readonly string bluetoothName;
        private readonly string bluetoothPin;
        private readonly ValnoRa.Base.IO.DirectoryInfoEx directoryToWatch;
        /// <summary>
        /// Runs the one-second Scan job and is disposed along with the worker.
        /// </summary>
        private readonly ValnoRa.Base.Jobs.JobScheduler scheduler = new ValnoRa.Base.Jobs.JobScheduler();

        public DirectoryWatcherBluetoothReceiver(string internalDirectoryFullName, string directoryToWatch, string bluetoothName, string bluetoothPin) : base(internalDirectoryFullName) {
            this.directoryToWatch = new ValnoRa.Base.IO.DirectoryInfoEx(directoryToWatch, true);
            this.bluetoothName = bluetoothName;
            this.bluetoothPin = bluetoothPin;

            // Scheduled from the constructor, so scanning is set up as soon as the object is
            // built, before OnStart.
            this.scheduler.ScheduleEvery(TimeSpan.FromSeconds(1),
            new Base.Jobs.RelayJob(this.Scan));
        }

        public override string BluetoothName {
            get { return bluetoothName; }
        }

        public override string BluetoothPin {
            get { return bluetoothPin; }
        }

        public override bool SupportsProgress { get { return false; } }

        protected override void OnRequestStop() {
            // Stops the scheduler so no further Scan calls are queued.
            scheduler.Stop();
        }

        protected override void OnStart() {

        }

        protected override void RegisterDisposableObjects(System.Collections.Generic.ICollection<IDisposable> disposableObjects) {
            base.RegisterDisposableObjects(disposableObjects);
            // Adds the scheduler so it is disposed together with the objects the base class
            // registers.
            disposableObjects.Add(this.scheduler);
        }

        private void Scan() {
            // Locking the instance keeps two scans from running at once if a tick comes while an
            // earlier scan is still copying files.
            lock (this) {
                foreach (var fileInfo in this.directoryToWatch.GetFiles("*.*")) {
                    // Files reported as locked stay in the watched directory and are tried again
                    // on a later tick, a second or more later.
                    if (!fileInfo.IsLocked) {
                        NotifyNewFile(fileInfo.FullName);
                    }
                }
            }
        }
    }
}
