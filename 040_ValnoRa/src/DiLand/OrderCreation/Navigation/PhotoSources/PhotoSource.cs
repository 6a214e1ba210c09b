using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    /// <summary>
    /// Defines an object capable of creating and returning <see cref="OrderViewStep"/>s
    /// </summary>
    public abstract class PhotoSource
    {
        /// <summary>
        /// Provides information about the name/kind of this PhotoSource
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Indicates whether the photos of this source are selected by default.
        /// </summary>
        public virtual bool AutoSelectPhotos
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates if the MediaItemsControl supports reloading photos.
        /// </summary>
        public virtual bool SupportsReloadPhotos
        {
            get { return false; }
        }

        /// <summary>
        /// Default sort passes true, false with no key functions; sources that need ordering by
        /// date taken override this.
        /// </summary>
        public virtual void ApplySort(Controls.MediaItemsControl mediaItemsControl)
        {
            mediaItemsControl.ApplySortByFunctions(true, false);
        }

        /// <summary>
        /// Creates and returns the ViewSteps required to implement the logic specific for this PhotoSource
        /// </summary>
        /// <returns>The steps to do this PhotoSource work</returns>
        public abstract IEnumerable<OrderViewStep> GetViewSteps();

        /// <summary>
        /// Gets the KIS media index for this photo source.
        /// </summary>
        /// <returns>
        /// Media index.
        /// </returns>
        public int GetKisMediaIndex()
        {
            // Yields -1 when the source has no media code or the code is absent from the
            // configuration, so callers must treat -1 as no device.
            return KisFileHelper.GetKisMediaIndex(GetKisMediaCode());
        }

        /// <summary>
        /// Returns the <see cref="ValnoRa.DiLand.Library.Domain.PhotoSource"/> of this <see cref="PhotoSource"/>
        /// </summary>
        /// <returns>The type of this <see cref="PhotoSource"/> or null, if this kind of <see cref="PhotoSource"/> does not have an equivalent <see cref="ValnoRa.DiLand.Library.Domain.PhotoSource"/></returns>
        public virtual ValnoRa.DiLand.Library.Domain.PhotoSource? GetPhotoSource()
        {
            return null;
        }

        public virtual PhotoSourceMode GetPhotoSourceMode()
        {
            return PhotoSourceMode.Directory;
        }

        /// <summary>
        /// Wraps this source's steps in a task; GetViewSteps is called here, and iterator-based
        /// overrides run lazily as the task consumes them.
        /// </summary>
        public Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetViewTask()
        {
            return new ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks.PhotoSourceViewTask(GetViewSteps());
        }

        /// <summary>
        /// Verifies the validity of this <see cref="PhotoSource"/>
        /// </summary>
        /// <returns>True if it is valid, otherwise false</returns>
        /// <example>When a kind of <see cref="PhotoSource"/> depends on resources external to the kiosk system, like a file, directory or a remote service, it can verify the presence or intactness of all those resources and return true or false accordingly</example>
        public virtual bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Null by default, which makes GetKisMediaIndex return -1 for sources that do not override
        /// it.
        /// </summary>
        protected virtual string GetKisMediaCode()
        {
            return null;
        }
    }
}
