using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// One entry a media control shows: a photo, a folder (MediaGroup) or any other item, with its
    /// thumbnail and its place among its siblings (SystemPosition first, then Position).
    /// </summary>
    public abstract class MediaItem : INotifyPropertyChanged
    {
        private bool isChecked;
        private bool isSelected;
        private BitmapSource thumbnail;
        private Size thumbnailSize = Size.Empty;

        protected MediaItem(MediaGroup parent)
        {
            this.Parent = parent;
            this.Visible = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ticked in the control (chosen for the order); groups count their ticked items.
        /// </summary>
        public bool Checked
        {
            get { return this.isChecked; }
            set
            {
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    this.OnPropertyChanged("Checked");
                }
            }
        }

        public bool HasThumbnail
        {
            get { return this.thumbnail != null; }
        }

        /// <summary>
        /// Marked in the control that shows the item (not the order's selection of photos).
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public virtual string Name
        {
            get { return string.Empty; }
        }

        public MediaGroup Parent { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Sorts before Position: folders use 0, files 1.
        /// </summary>
        public int SystemPosition { get; set; }

        /// <summary>
        /// The generated thumbnail, else the default one.
        /// </summary>
        public BitmapSource Thumbnail
        {
            get { return this.thumbnail ?? this.GetDefaultThumbnail(); }
            protected set
            {
                this.thumbnail = value;
                this.OnPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// The size the control shows the item at; empty until it is laid out.
        /// </summary>
        public Size ThumbnailSize
        {
            get { return this.thumbnailSize; }
            set
            {
                if (this.thumbnailSize != value)
                {
                    this.thumbnailSize = value;
                    this.OnThumbnailSizeChanged();
                }
            }
        }

        public bool Visible { get; set; }

        public abstract FrameworkElement CreateControl();

        public virtual FrameworkElement CreateDragControl()
        {
            return this.CreateControl();
        }

        /// <summary>
        /// Errors are the item's own business: the loader goes on with the next item.
        /// </summary>
        public void GenerateThumbnail()
        {
            this.GenerateThumbnailInternal();
            this.OnThumbnailGenerated();
            this.OnPropertyChanged("Thumbnail");
        }

        public virtual void GenerateThumbnailInternal()
        {
        }

        protected virtual BitmapSource GetDefaultThumbnail()
        {
            return null;
        }

        /// <summary>
        /// The thumbnail to show at the requested size.
        /// </summary>
        protected virtual BitmapSource GetThumbnailBySize(Size requestedSize)
        {
            return this.Thumbnail;
        }

        /// <summary>
        /// Runs after GenerateThumbnailInternal, whatever a subclass does there.
        /// </summary>
        protected virtual void OnThumbnailGenerated()
        {
        }

        protected virtual void OnThumbnailSizeChanged()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
