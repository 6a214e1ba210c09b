/*
 * Holds per-screen settings for a photo editing view. An abstract base supplies defaults for the
 * toolbar, selection, key commands and add-photo behaviour, and each subclass overrides only what
 * its screen needs. The view reads these properties and calls GetDefaultMediaFilter with the
 * current OrderViewState to choose which photos show first. The only per-instance state is the
 * okCancel flag taken by the composition controller's constructor, which the ID photo card
 * controller inherits.
 */
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Subclasses must supply PreviewMode, ShowCommandsBorder and the default filter; every other
    /// member has a default here.
    /// </summary>
    public abstract class EditPhotosViewController
    {
        public abstract PhotoPreviewMode PreviewMode
        {
            get;
        }

        public abstract bool ShowCommandsBorder
        {
            get;
        }

        public abstract MediaFilter GetDefaultMediaFilter(OrderViewState state);

        public virtual AddPhotosStrategy AddPhotosStrategy => AddPhotosStrategy.AddEndUserPhotos;

        public virtual bool DisplayEventTagsController => false;

        public virtual bool DisplayToolbar => true;

        public virtual bool EditEventPhotos => false;

        public virtual Brush GlobalInEvidenceBrush => Brushes.Transparent;

        public virtual System.Windows.Controls.SelectionMode InitialSelectionMode => System.Windows.Controls.SelectionMode.Extended;

        public virtual bool OkCancel => false;

        public virtual bool OnlyInEditMode => false;

        public virtual bool OpenPhotoOnDoubleClick => false;

        /// <summary>
        /// Panel and border are exclusive by default: a controller with ShowCommandsBorder true,
        /// such as the dry lab one, gets no commands panel, while the composition and cover
        /// controllers get one.
        /// </summary>
        public virtual bool ShowCommandsPanel => !ShowCommandsBorder;

        public virtual bool ShowConfirmCommands => true;

        public virtual bool ShowDoNotApplyCropWarning => true;

        public virtual bool ShowPJP => false;

        /// <summary>
        /// Maps a key to a command name: Delete gives RemoveFromOrder, and any other key gives
        /// null, meaning no command.
        /// </summary>
        public virtual string GetCommandOnKey(Key key)
        {
            switch (key)
            {
                case Key.Delete:
                    return "RemoveFromOrder";
            }

            return null;
        }
    }

    public class DryLabEditPhotosViewController : EditPhotosViewController
    {
        public override bool DisplayToolbar => false;

        public override Brush GlobalInEvidenceBrush => new SolidColorBrush(ValnoRa.Base.WindowsUtils.ConvertStringToColor("#6FB1B8"));

        public override bool OnlyInEditMode => false;

        public override bool OpenPhotoOnDoubleClick => true;

        public override PhotoPreviewMode PreviewMode
        {
            get
            {
                bool isDSLab = WindowsApp.DiLandApp.Core.SystemSettings.IsDSLab;
                return PhotoPreviewMode.PhotoPreview;
            }
        }

        public override bool ShowCommandsBorder => true;

        public override bool ShowDoNotApplyCropWarning => false;

        /// <summary>
        /// Uses the loader's root filter, so the photos are not narrowed by selection or order
        /// line.
        /// </summary>
        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            return state.PhotoLoader.Root;
        }
    }

    public class EditCompositionPhotosViewController : EditPhotosViewController
    {
        private readonly bool okCancel;

        /// <summary>
        /// okCancel defaults to false and cannot change after construction, because OkCancel only
        /// returns it.
        /// </summary>
        public EditCompositionPhotosViewController(bool okCancel = false)
        {
            this.okCancel = okCancel;
        }

        public override bool OkCancel => okCancel;

        public override bool OnlyInEditMode => true;

        public override PhotoPreviewMode PreviewMode => PhotoPreviewMode.PhotoPreview;

        public override bool ShowCommandsBorder => false;

        /// <summary>
        /// Narrows to the selected photos using the state's product, paper type and current order
        /// line guid, as they are when this is called.
        /// </summary>
        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            return new AllSelectedPhotosMediaFilter(
                state.PhotoLoader, state.FilterByProduct, state.FilterByPaperType, state.CurrentOrderLineGuid);
        }
    }

    public class EditCoverPhotosViewController : EditPhotosViewController
    {
        public override bool OnlyInEditMode => true;

        public override PhotoPreviewMode PreviewMode => PhotoPreviewMode.PhotoPreview;

        public override bool ShowCommandsBorder => false;

        /// <summary>
        /// Takes the selected items flagged as cover photos, sorts them by Position and keeps only
        /// the lowest; for example, covers at positions 4 and 2 give the one at 2. If no cover is
        /// selected, First throws InvalidOperationException.
        /// </summary>
        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            return new ListMediaFilter(new List<MediaItem>
            {
                state.PhotoLoader.GetSelectedItems().Where(x => x.IsCoverPhoto).OrderBy(x => x.Position).First()
            });
        }
    }

    public class EditEventPhotosEditPhotosViewController : EditPhotosViewController
    {
        public override AddPhotosStrategy AddPhotosStrategy => AddPhotosStrategy.Disabled;

        public override bool DisplayEventTagsController => true;

        public override bool DisplayToolbar => false;

        public override bool EditEventPhotos => true;

        public override PhotoPreviewMode PreviewMode => PhotoPreviewMode.TagsController;

        public override bool ShowCommandsBorder => true;

        public override bool ShowConfirmCommands => false;

        /// <summary>
        /// Delete maps to ShowOrHideEventPhotos rather than the base RemoveFromOrder; other keys
        /// give null.
        /// </summary>
        public override string GetCommandOnKey(Key key)
        {
            switch (key)
            {
                case Key.Delete:
                    return "ShowOrHideEventPhotos";
            }

            return null;
        }

        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            return new AllPhotosMediaFilter(state.PhotoLoader);
        }
    }

    /// <summary>
    /// Inherits the composition settings, such as OnlyInEditMode and the okCancel constructor, and
    /// changes only the default filter.
    /// </summary>
    public class EditIDPhotoCardProductPhotosViewController : EditCompositionPhotosViewController
    {
        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            // Keeps the order line's selected photo items whose frame name equals the state's
            // current one, then casts them to MediaItem to build a List<MediaItem>.
            return new ListMediaFilter(state.GetSelectedPhotoItemsOrEmptyByOrderLine().Where(x => x.IDPhotoCardGraphicFrameName == state.IDPhotoCardGraphicFrameName).Cast<MediaItem>().ToList());
        }
    }
}
