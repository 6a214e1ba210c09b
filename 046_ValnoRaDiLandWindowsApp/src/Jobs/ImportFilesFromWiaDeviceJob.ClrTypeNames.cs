/*
 * Copies files from a WIA device with a given name into a local directory, skipping files already
 * present with the same size. Each item is written to a temporary file and then moved into place.
 * With removeAfterImporting, newly copied items are then deleted from the device; otherwise, local
 * files not found on the device are deleted so the directory mirrors it. Errors are logged per
 * item and per device while the loop carries on, and the result tells whether any file was copied.
 */
namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using WIA;
    using FileInfoEx = ValnoRa.Base.IO.FileInfoEx;

    public class ImportFilesFromWiaDeviceJob : Job
    {
        #region Constructors

        public ImportFilesFromWiaDeviceJob(String deviceName, String directory, Boolean removeAfterImporting)
        {
            this.deviceName = deviceName;
            this.directory = new DirectoryInfoEx(directory, true);
            this.Logger = LogManager.GetLogger(this);
            this.removeAfterImporting = removeAfterImporting;
        }

        #endregion Constructors

        #region Base Class Overrides

        protected override void OnExecute()
        {
            Boolean hasNewFiles = false;
            WiaManager manager = new WiaManager();
            foreach (Device device in manager.GetDevices())
            {
                CheckStatus(true);
                try
                {
                    if (device.GetName().Equals(this.deviceName, StringComparison.OrdinalIgnoreCase))
                    {
                        List<Item> items = manager.GetItems(device);
                        List<String> importedFiles = new List<String>();
                        if (items.Count > 0)
                        {
                            Int32 indexInSession = 0;
                            Stack<Int32> lifoRemoveStack = new Stack<Int32>();
                            foreach (Item item in items)
                            {
                                CheckStatus(true);
                                try
                                {
                                    // The counter is incremented before anything that can throw,
                                    // so it stays the item's 1-based position in items even after
                                    // an earlier item failed.
                                    indexInSession++;
                                    String fileName = item.GetName();
                                    String extension = item.GetExtension();
                                    String newFileName = Path.ChangeExtension(fileName, extension);
                                    // The name is recorded before the copy, so a file whose copy
                                    // fails still counts as present and survives the cleanup
                                    // below.
                                    importedFiles.Add(newFileName);
                                    FileInfoEx destinationFile = this.directory.GetChildFile(newFileName);
                                    // A file is copied only when it is missing locally or its size
                                    // differs from the device item. A parse failure in GetItemSize
                                    // lands in the per-item catch.
                                    if (!destinationFile.Exists || item.GetItemSize() != destinationFile.Length)
                                    {
                                        // Writing to a temporary file and then moving it over the
                                        // destination keeps a half-written file from taking the
                                        // destination name.
                                        FileInfoEx temporaryFile = destinationFile.GetTemporary(true);
                                        temporaryFile.SafeDelete();
                                        manager.Save(item, temporaryFile.FullName);
                                        temporaryFile.MoveTo(destinationFile.FullName, true);
                                        hasNewFiles = true;
                                        if (this.removeAfterImporting)
                                        {
                                            lifoRemoveStack.Push(indexInSession);
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    this.Logger.Error(exc);
                                }
                            }
                            // The highest index is popped first, so if removing an item shifts
                            // later items down, the indexes still waiting are unaffected. For
                            // example, items 2 and 5 are removed as 5, then 2.
                            while (lifoRemoveStack.Count > 0)
                            {
                                manager.Remove(device, lifoRemoveStack.Pop());
                            }
                            if (!this.removeAfterImporting)
                            {
                                // This cleanup only runs when the device reported at least one
                                // item, so an empty device leaves the directory untouched;
                                // ImportedFiles.txt is always kept.
                                foreach (FileInfoEx file in this.directory.GetFiles("*"))
                                {
                                    if (!file.Name.Equals("ImportedFiles.txt") && !importedFiles.Contains(file.Name))
                                    {
                                        file.SafeDelete();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    this.Logger.Error(exc);
                }
            }
            manager.Dispose();
            this.Result = new ImportFilesFromWiaDeviceJobResult(hasNewFiles);
        }

        #endregion Base Class Overrides

        #region Fields

        private readonly String deviceName;
        private readonly DirectoryInfoEx directory;
        private readonly Boolean removeAfterImporting;

        #endregion Fields
    }
}
