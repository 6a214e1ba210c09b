/*
 * Base for receivers that bring files in from some source and keep them in an internal directory.
 * A subclass calls NotifyNewFile with the path of a file it has found. That file is copied into
 * the internal directory and the source is deleted. FileReceived is then raised, followed by
 * ProgressChanged with 0. ReceivedFiles lists whatever the internal directory currently holds.
 * Subclasses must supply the Bluetooth name and may override the pin and progress support.
 */
using System.ComponentModel;
using System.IO;
using System;
using System.Collections.Generic;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;

namespace ValnoRa.DiLand.WindowsApp.BluetoothReceivers
{
    /// <summary>
    /// Classe base per tutti gli oggetti che reggiuncono file tramite bluetooth
    /// </summary>
    public abstract class BluetoothReceiver : WorkerBase, INotifyProgressChanged
    {
        /// <summary>
        /// Destination of every file passed to NotifyNewFile; ReceivedFiles reads its contents
        /// back.
        /// </summary>
        private readonly DirectoryInfoEx internalDirectory;

        #region Ctor
        
        public BluetoothReceiver(string internalDirectoryFullName)
        {
            this.internalDirectory = new DirectoryInfoEx(internalDirectoryFullName, true);
        }

        #endregion

        #region Events

        public event EventHandler FileReceived;

        #endregion

        #region INotifyProgressChanged

        public event ProgressChangedEventHandler ProgressChanged;

        #endregion

        #region Abstract

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual string BluetoothPin { get { return null; } }
        public abstract string BluetoothName { get; }

        #endregion
        #region Public

        public ICollection<FileInfoEx> ReceivedFiles { get { return internalDirectory.GetFiles("*"); } }
        public virtual bool SupportsProgress { get { return false; } }

        #endregion
        #region Protected

        protected void NotifyNewFile(string fileFullName)
        {
            // Copio il file in internal
            File.Copy(fileFullName, internalDirectory.GetUniqueChildFile(Path.GetFileName(fileFullName)).FullName, true);
            FileUtils.SafeDeleteFile(fileFullName);
            // Notifica
            OnFileReceived();
            // Progress is reset to 0 once a file has been fully handed over.
            OnProgressChanged(0);
        }
        protected virtual void OnFileReceived()
        {
            if (FileReceived != null)
            {
                DelegateUtils.Invoke(FileReceived, this, EventArgs.Empty);
            }
        }
        protected virtual void OnProgressChanged(int progressPercentage) { DelegateUtils.Invoke(ProgressChanged, this, new ProgressChangedEventArgs(progressPercentage, null)); }

        #endregion
    }
}
