/*
 * Base for removable-media kinds such as discs: subclasses state which drive types they use and
 * override capability flags, images and open/close hooks, which otherwise default to false, null
 * or doing nothing. GetDirectory turns the drive types into the first usable drive root, and
 * IsAvailable reports whether one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;
using System.IO;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Imaging;
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    public abstract class RemovableMediaBehaviour
    {
        public abstract string Name { get; }

        public virtual bool CopyLocalBeforeBetterThumb
        {
            get { return false; }
        }

        public virtual bool IsSlowToDetect
        {
            get { return false; }
        }

        public virtual bool SupportsAutoDetect
        {
            get { return false; }
        }

        public virtual bool SupportsDeviceBackupOnDisc
        {
            get { return false; }
        }

        public virtual bool SupportsOpenClose
        {
            get { return false; }
        }

        public virtual bool TryToPresentAllItems
        {
            get { return false; }
        }

        public virtual void Close()
        {
        }

        public DirectoryInfoEx GetDirectory()
        {
            // Materialized once so the filter below does not re-run the subclass iterator for each
            // drive.
            var driveTypes = GetDriveTypes().ToList();

            foreach (var drive in IOUtils.GetReadyDrives().Where(x => driveTypes.Contains(x.DriveType)))
            {
                // Drives the detector says to ignore are skipped before their root is wrapped.
                if (RemovableMediaDetector.HasToIgnoreThisDrive(drive.RootDirectory.FullName)==false)
                {
                    var directory = new DirectoryInfoEx(drive.RootDirectory.FullName);
                    //we need to check, as a drive could be ready but empty, which the Exists property could be false!
                    if (directory.Exists == false)
                        continue;
                    return directory;
                }
            }

            // Null means no ready, non-ignored drive of a wanted type has an existing root;
            // callers such as IsAvailable must check for it.
            return null;
        }

        protected abstract IEnumerable<DriveType> GetDriveTypes();

        public virtual BitmapSource GetImage()
        {
            return null;
        }

        public virtual BitmapSource GetInsertionOverlayImage()
        {
            return null;
        }

        public virtual string GetKisMediaCode()
        {
            return null;
        }

        public virtual BitmapSource GetRemotionOverlayImage()
        {
            return null;
        }

        public bool IsAvailable()
        {
            var directory = GetDirectory();

            // The null check guards GetDirectory's no-drive result; Exists is read again on the
            // returned directory.
            return directory != null && directory.Exists;
        }

        public virtual void Open()
        {
        }
    }
}
