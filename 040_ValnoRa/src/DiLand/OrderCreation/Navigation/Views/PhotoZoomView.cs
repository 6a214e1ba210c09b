/*
 * Shows the photos of a list one at a time, with a cursor list and a preview control rebound to
 * whichever photo is current. On load it sizes every photo's thumbnail to the view and hands them
 * all to the shared photo loader. UpdateCurrentPhoto then optimizes the current and next photo,
 * rebinds the preview and refreshes the name text. Named commands drive navigation, selection,
 * quantity and rotation. Moving past the last photo, or Close, resets the thumbnails, stores the
 * last photo in the view state and activates the next view.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using ValnoRa.Base.Collections;
    using ValnoRa.Base.Commanding;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class PhotoZoomView : OrderViewBase
    {
        /// <summary>
        /// Backs CurrentPhoto so templates can bind to it; defaults to null.
        /// </summary>
        public static readonly DependencyProperty CurrentPhotoProperty;

        /// <summary>
        /// Cursor over the photos; navigation assigns CurrentPhoto from this list's move results,
        /// so the list position and the property stay in step.
        /// </summary>
        private readonly IterableList<PhotoItem> photos;

        private TextBlock nameTextBlock;

        private ContentControl previewControl;

        static PhotoZoomView()
        {
            CurrentPhotoProperty =
                DependencyProperty.Register(
                    "CurrentPhoto", typeof(PhotoItem), typeof(PhotoZoomView), new UIPropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PhotoZoomView), new FrameworkPropertyMetadata(typeof(PhotoZoomView)));
        }

        public PhotoZoomView(IEnumerable<PhotoItem> photos, int currentPhotoIndex, bool selectionEnabled)
            : base(null)
        {
            this.photos = new IterableList<PhotoItem>(photos);
            // The starting photo comes from positioning the cursor, not from indexing the sequence
            // directly.
            this.CurrentPhoto = this.photos.MoveTo(currentPhotoIndex);
            this.SelectionEnabled = selectionEnabled;
        }

        public Visibility ChangeQuantityVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public PhotoItem CurrentPhoto
        {
            get
            {
                return (PhotoItem)this.GetValue(CurrentPhotoProperty);
            }

            set
            {
                this.SetValue(CurrentPhotoProperty, value);
            }
        }

        /// <summary>
        /// A plain property, so UpdateCurrentPhoto raises a change notice for it after each move;
        /// collapsed when there is no view state or selection mode is off.
        /// </summary>
        public Visibility IsSelectedVisibility
        {
            get
            {
                if (this.ViewState != null)
                {
                    return this.SelectionEnabled && this.ViewState.ZoomSelectedPhotos.Contains(this.CurrentPhoto)
                               ? Visibility.Visible
                               : Visibility.Collapsed;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The selection commands already advance to the next photo, so a separate next button is
        /// shown only outside selection mode.
        /// </summary>
        public Visibility MoveToNextPhotoButtonVisibility
        {
            get
            {
                return this.SelectionEnabled ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool SelectionEnabled { get; private set; }

        public Visibility SelectionVisibility
        {
            get
            {
                return this.SelectionEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // These fields are used by UpdateCurrentPhoto, UpdateName and Close, so the template
            // must be applied before those run.
            this.previewControl = (ContentControl)this.GetTemplateChild("PART_PreviewControl");
            this.nameTextBlock = (TextBlock)this.GetTemplateChild("PART_Name");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (this.CurrentPhoto != null && this.ViewState != null)
            {
                foreach (var p in this.photos)
                {
                    // The thumbnail is sized to the whole view so the loader produces a zoom-sized
                    // image; Close puts it back to 200x200.
                    p.ThumbnailSize = new Size(this.ActualWidth, this.ActualHeight);
                    p.IsDisplayed = true;
                    p.ShowThumb();
                }

                // The loader takes a list of MediaItem, so the photos are cast and copied into
                // one.
                this.ViewState.PhotoLoader.OptimizeItems(this.photos.Cast<MediaItem>().ToList());
                this.UpdateCurrentPhoto();
            }
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("MoveToPreviousPhoto", this.MoveToPreviousPhoto, null);
            r.Register("MoveToNextPhoto", this.MoveToNextPhoto, null);
            r.Register("SelectPhoto", () => this.ChangeSelectionAndMoveToNext(true), null);
            r.Register("DeselectPhoto", () => this.ChangeSelectionAndMoveToNext(false), null);
            r.Register("IncrementQuantity", this.IncrementQuantity, null);
            r.Register("DecrementQuantity", this.DecrementQuantity, null);
            // A left turn is passed as 270 rather than a negative angle.
            r.Register("RotateLeft", () => this.Rotate(270), null);
            r.Register("RotateRight", () => this.Rotate(90), null);
            r.Register("Close", this.Close, null);
        }

        /// <summary>
        /// Adding skips a photo already selected and removing skips one not selected, so repeating
        /// a command changes nothing; either way it advances, closing after the last photo.
        /// </summary>
        private void ChangeSelectionAndMoveToNext(bool select)
        {
            var selectedPhotos = this.ViewState.ZoomSelectedPhotos;

            if (select)
            {
                if (!selectedPhotos.Contains(this.CurrentPhoto))
                {
                    selectedPhotos.Add(this.CurrentPhoto);
                }
            }
            else if (selectedPhotos.Contains(this.CurrentPhoto))
            {
                selectedPhotos.Remove(this.CurrentPhoto);
            }

            if (this.photos.CanMoveToNext())
            {
                this.CurrentPhoto = this.photos.MoveToNext();
                this.UpdateCurrentPhoto();
            }
            else
            {
                this.Close();
            }
        }

        private void Close()
        {
            // Dropping the binding first detaches the preview control from the current photo's
            // preview before the view is left.
            BindingOperations.ClearAllBindings(this.previewControl);

            this.ViewState.LastSelectedPhoto = this.CurrentPhoto;
            foreach (var p in this.photos)
            {
                // Undoes the zoom sizing from OnLoaded for every photo, not only the ones viewed.
                p.ThumbnailSize = new Size(200, 200);
                p.IsDisplayed = false;
            }

            this.ViewNavigator.ActivateNextView();
        }

        /// <summary>
        /// In selection mode BoxQuantity is changed and copied into Quantity; both keep a floor of
        /// 1, so from 2 one step gives 1 and a further step does nothing.
        /// </summary>
        private void DecrementQuantity()
        {
            if (this.SelectionEnabled)
            {
                if (this.CurrentPhoto.BoxQuantity > 1)
                {
                    this.CurrentPhoto.BoxQuantity -= 1;
                    this.CurrentPhoto.Quantity = this.CurrentPhoto.BoxQuantity;
                }
            }
            else
            {
                if (this.CurrentPhoto.Quantity > 1)
                {
                    this.CurrentPhoto.Quantity -= 1;
                }
            }
        }

        /// <summary>
        /// No upper bound is applied; in selection mode Quantity follows BoxQuantity.
        /// </summary>
        private void IncrementQuantity()
        {
            if (this.SelectionEnabled)
            {
                this.CurrentPhoto.BoxQuantity += 1;
                this.CurrentPhoto.Quantity = this.CurrentPhoto.BoxQuantity;
            }
            else
            {
                this.CurrentPhoto.Quantity += 1;
            }
        }

        private void MoveToNextPhoto()
        {
            if (this.photos.CanMoveToNext())
            {
                this.CurrentPhoto = this.photos.MoveToNext();
                this.UpdateCurrentPhoto();
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// At the first photo this does nothing, unlike moving next, which closes the view.
        /// </summary>
        private void MoveToPreviousPhoto()
        {
            if (this.photos.CanMoveToPrevious())
            {
                this.CurrentPhoto = this.photos.MoveToPrevious();
                this.UpdateCurrentPhoto();
            }
        }

        private void OptimizePhoto(PhotoItem p)
        {
            this.ViewState.PhotoLoader.OptimizeSingleItem(p);
        }

        private void Rotate(int angle)
        {
            // The photo is optimized again after rotating so the loader can reflect the new angle.
            this.CurrentPhoto.Rotate(angle);
            this.OptimizePhoto(this.CurrentPhoto);
        }

        private void UpdateCurrentPhoto()
        {
            if (this.CurrentPhoto != null && this.ViewState != null)
            {
                // Prefetches the following photo: with the current photo at index 3, the photo at
                // index 4 is optimized before the current one.
                if (this.photos.CanMoveToNext())
                {
                    var p = this.photos[this.photos.IndexOf(this.CurrentPhoto) + 1];
                    this.OptimizePhoto(p);
                }

                this.OptimizePhoto(this.CurrentPhoto);

                // The old binding is cleared before binding Content to the new photo's
                // PreviewControl.
                BindingOperations.ClearAllBindings(this.previewControl);
                BindingOperations.SetBinding(this.previewControl, ContentControl.ContentProperty, new Binding("PreviewControl") { Source = this.CurrentPhoto });
                this.UpdateName();
                this.OnPropertyChanged("IsSelectedVisibility");
            }
        }

        private void UpdateName()
        {
            var name = this.CurrentPhoto.Name;

            // A width of 0 leaves only the name; otherwise "beach" at 4000 by 3000 pixels shows as
            // "beach (4000x3000)".
            if (this.CurrentPhoto.PixelWidth > 0)
            {
                name += " (" + this.CurrentPhoto.PixelWidth + "x" + this.CurrentPhoto.PixelHeight + ")";
            }

            this.nameTextBlock.Text = name;
        }
    }
}
