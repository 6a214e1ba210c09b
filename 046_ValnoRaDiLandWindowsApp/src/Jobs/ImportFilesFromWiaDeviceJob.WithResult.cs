/*
 * Copies items from the WIA device whose name matches the configured one into a local folder,
 * skipping items whose local copy already has the same size. Each item is saved to a temporary
 * file and then moved onto its final name. Depending on the removal flag, either the copied items
 * are then deleted from the device, or local files no longer listed on the device are deleted so
 * the folder mirrors it. The job result reports whether any item was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Comparers;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using WIA;
using Attp;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    public class ImportFilesFromWiaDeviceJob : Job
    {
        private readonly string deviceName;
        private readonly DirectoryInfoEx directory;
        private readonly bool removeAfterImporting;

        public ImportFilesFromWiaDeviceJob(string deviceName, string directory, bool removeAfterImporting)
        {
            this.deviceName = deviceName;
            this.directory = new DirectoryInfoEx(directory, true);
            Logger = ValnoRa.Base.Logging.LogManager.GetLogger(this);
            this.removeAfterImporting = removeAfterImporting;
        }

        protected override void OnExecute()
        {
            var hasNewFiles = false;
            var manager = new WiaManager();

            // Every device is visited; an error on one device is logged by the outer catch and the
            // loop goes on to the next.
            foreach (var device in manager.GetDevices())
            {
                CheckStatus();

                try
                {
                    if (device.GetName().Equals(deviceName, StringComparison.OrdinalIgnoreCase))
                    {
                        var images = manager.GetItems(device);
                        var names = new List<string>();
                        if (images.Count > 0)
                        {
                            var index = 0;
                            var removable = new Stack<int>();
                            foreach (var image in images)
                            {
                                CheckStatus();

                                try
                                {
                                    // The counter is bumped before anything can throw, so it keeps
                                    // matching the item's place in the list even after a failed
                                    // item; the first item gets 1.
                                    index++;
                                    var nameWithoutExtension = image.GetName();
                                    var extension = image.GetExtension();
                                    // For example, IMG_001 with extension jpg gives IMG_001.jpg;
                                    // the name is recorded even if the copy below fails.
                                    var name = Path.ChangeExtension(nameWithoutExtension, extension);
                                    names.Add(name);
                                    var file = directory.GetChildFile(name);
                                    // An item is downloaded only when no local file exists or its
                                    // length differs from the size the device reports.
                                    if (!file.Exists || image.GetItemSize() != file.Length)
                                    {
                                        // If the save throws, the move is never reached, so the
                                        // existing target file stays as it was.
                                        var temporary = file.GetTemporary();
                                        temporary.SafeDelete();
                                        manager.Save(image, temporary.FullName);
                                        temporary.MoveTo(file.FullName, true);
                                        hasNewFiles = true;
                                        if (removeAfterImporting)
                                            removable.Push(index);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                }
                            }

                            // The stack pops positions in reverse order, so the highest position
                            // is removed from the device first.
                            while (removable.Count > 0)
                                manager.Remove(device, removable.Pop());

                            // Any local file whose name is not in the device listing is deleted,
                            // except ImportedFiles.txt; this runs only when the device returned at
                            // least one item.
                            if (!removeAfterImporting)
                            {
                                foreach (var file in directory.GetFiles("*"))
                                    if (!file.Name.Equals("ImportedFiles.txt") && !names.Contains(file.Name))
                                        file.SafeDelete();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            manager.Dispose();
            Result = new ImportFilesFromWiaDeviceJobResult(hasNewFiles);
        }
    }

    public class ImportFilesFromWiaDeviceJobResult : JobResult
    {
        public ImportFilesFromWiaDeviceJobResult(bool hasNewFiles)
        {
            HasNewFiles = hasNewFiles;
        }

        public bool HasNewFiles { get; private set; }
    }
}
