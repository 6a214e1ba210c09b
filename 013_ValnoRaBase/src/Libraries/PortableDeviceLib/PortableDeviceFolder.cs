/*
 * Represents a folder in a device's object tree whose children are fetched from the device at most
 * once per instance. LoadChildren guards that fetch with a flag under a lock on the folder, and
 * ExtractRoot and GetAllFiles both call it before reading Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.Base.Libraries.PortableDeviceLib
{
    public class PortableDeviceFolder : PortableDeviceObject
    {
        private bool childrenLoaded = false;

        public PortableDeviceFolder(PortableDevice portableDevice, string id, string name) : base(portableDevice, id, name)
        {
            this.Children = new List<PortableDeviceObject>();
        }

        public List<PortableDeviceObject> Children { get; private set; }

        public int CountChildren()
        {
            lock(this)
                return PortableDevice.CountFolderChildren(this);
        }

        public PortableDeviceFolder ExtractRoot()
        {
            PortableDeviceFolder currentFolder = this;
            // Subfolders with exactly this name, matched case-sensitively, are not counted when
            // deciding whether to descend.
            var foldersToIgnore = new List<string>() { "RenderingInformation" };

            currentFolder.LoadChildren();

            bool hasFiles = currentFolder.Children.Any(x => x is PortableDeviceFile);

            if (hasFiles)
                return currentFolder;

            var childFolder = currentFolder.Children.Where(x => x is PortableDeviceFolder && !foldersToIgnore.Contains(x.Name)).Cast<PortableDeviceFolder>().ToList();

            if (childFolder.Count == 0)
                return currentFolder;

            // Descends only through a single candidate subfolder, e.g. Root holding only Device,
            // which holds only DCIM with files, returns DCIM; two subfolders stop the walk here.
            if (childFolder.Count == 1)
                return childFolder.First().ExtractRoot();

            return currentFolder;
        }

        public List<PortableDeviceFile> GetAllFiles(string[] foldersToIgnore)
        {
            var files = new List<PortableDeviceFile>();

            this.LoadChildren();

            foreach(var child in Children)
            {
                if(child is PortableDeviceFolder)
                {
                    var folder = (PortableDeviceFolder)child;

                    // The same ignore list is passed down, so matching folders are skipped
                    // case-insensitively at every depth, while files directly in this folder are
                    // always kept.
                    if(!foldersToIgnore.Any(x => folder.Name.Equals(x, StringComparison.OrdinalIgnoreCase)))
                        files.AddRange(folder.GetAllFiles(foldersToIgnore));
                }
                else if(child is PortableDeviceFile)
                {
                    files.Add((PortableDeviceFile)child);
                }
            }

            return files;
        }

        public void LoadChildren(System.Action onChildLoad = null)
        {
            lock(this)
            {
                // Repeat calls do nothing, so onChildLoad is only passed on the first load; the
                // flag is set after the load returns, so a load that throws is tried again next
                // time.
                if(!childrenLoaded)
                {
                    PortableDevice.LoadFolderChildren(this, onChildLoad);
                    childrenLoaded = true;
                }
            }
        }
    }
}
