/*
 * Offers a folder reachable from the kiosk as a photo source. The path is wrapped once at
 * construction. GetViewSteps then yields a folder check, a not-found step and a password step
 * before setting the media group. When an archive directory is configured, it also records the
 * source and archive paths in the view state. Two instances count as equal when their full paths
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using System.Collections;
using ValnoRa.Base.WindowsApp;
using System.Windows;
using ValnoRa.Base.Collections;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    /// <summary>
    /// Defines the PhotoSource for a directory accessible from the kiosk
    /// </summary>
    internal class DirectoryPhotoSource : PhotoSource
    {
        private readonly DirectoryInfoEx directory;

        public DirectoryPhotoSource(string path)
        {
            this.directory = new DirectoryInfoEx(path);
        }

        public bool DeleteOriginalSourceFilesAtEndOfOrder { get; set; }

        public string OneOrderDirectoryPhotoSourceArchiveDirectory { get; set; }

        public override string Name
        {
            get { return "Directory"; }
        }

        public override bool SupportsReloadPhotos
        {
            get { return false; }
        }

        /// <summary>
        /// Paths are compared with ordinal, case-sensitive ==, so "D:\A" and "d:\a" fall through to
        /// base.Equals, which is reference equality since PhotoSource does not override it.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DirectoryPhotoSource;

            if (other != null && other.directory.FullName == this.directory.FullName)
            {
                return true;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new VerifyPhotoSourceDirectoryViewStep(this.directory.FullName);
            yield return new PhotoSourceDirectoryNotFoundViewStep();
            yield return new TypeProtectedPhotoSourcesPasswordViewStep();
            var setMediaGroup = new SetMediaGroupViewStep(this.directory.FullName);
            // Copied when enumeration reaches this step, not at construction, so setting the
            // property any time before the steps are enumerated still takes effect.
            setMediaGroup.DeleteOriginalSourceFilesAtEndOfOrder = this.DeleteOriginalSourceFilesAtEndOfOrder;
            yield return setMediaGroup;

            // Without archive content this view-state step is not yielded at all.
            if (StringUtils.HasContent(OneOrderDirectoryPhotoSourceArchiveDirectory))
            {
                yield return new ModifyViewStateViewStep(x =>
                {
                    x.OneOrderDirectoryPhotoSourceSourceDirectory = this.directory.FullName;
                    x.OneOrderDirectoryPhotoSourceArchiveDirectory = this.OneOrderDirectoryPhotoSourceArchiveDirectory;
                });
            }
        }

        public override bool IsValid()
        {
            return this.directory.Exists;
        }
    }
}
