/*
 * Shows a grid of previews, one per image filter, for a single photo, and forwards the chosen
 * filter's id as an "ApplyFilter" command. Initialize and every Loaded event call LoadFilters.
 * LoadFilters stops and clears any previous loader, builds one FilterMediaItem per filter from the
 * photo's FilterPreview, and starts a FilterMediaLoader whose load action renders each thumbnail.
 * Selecting an item sends its FilterId to EditPhotosView.CurrentEditPhotosView when one exists,
 * and otherwise routes it through ViewUtils from this control. Unloading stops the loader and
 * clears the items.
 */
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImageEffectServices;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for EditPhotosFiltersControl.xaml
    /// </summary>
    public partial class EditPhotosFiltersControl: UserControl
    {
        public EditPhotosFiltersControl()
        {
            this.InitializeComponent();

            this.Loaded += this.WhenLoaded;
            this.Unloaded += this.WhenUnloaded;

            this.mic.SelectionChanged += this.WhenSelectionChanged;
        }

        /// <summary>
        /// LoadFilters reads this photo's FilterPreview, so it must be set before LoadFilters runs
        /// with a navigator present.
        /// </summary>
        private PhotoItem currentPhoto;

        public void Initialize(PhotoItem photo)
        {
            // Passing the same photo again returns early, so thumbnails are not rebuilt. A
            // different photo triggers a full reload.
            if (photo == this.currentPhoto)
            {
                return;
            }
            
            this.currentPhoto = photo;

            this.LoadFilters();
        }

        private void LoadFilters()
        {
            // Without an OrderViewState navigator above this control, nothing is loaded and the
            // current items are left as they are.
            var navigationService = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (navigationService == null)
            {
                return;
            }
          
            var imageFilterService = ServiceManager.GetService<IImageEffectService>();
            var imageFilters = imageFilterService.GetImageFilters();

            // The old loader is stopped and the items are cleared before a new loader replaces it,
            // so it does not keep running alongside the new one.
            if (this.mic.Loader != null)
            {
                this.mic.Loader.Stop();
            }
            this.mic.Clear();

            List<MediaItem> mediaItems = new List<MediaItem>();
            // Every item shares this one preview bitmap and applies its own filter to it when its
            // thumbnail is generated.
            var previewSource = this.currentPhoto.FilterPreview;

            foreach (var filter in imageFilters)
            {
                mediaItems.Add(new FilterMediaItem(previewSource, filter, null));
            }

            var rootGroup = new ListMediaGroup(null, String.Empty, mediaItems);

            // The loader is started and given the root group before ApplyFilter receives its Root,
            // so the control shows the loader's root of filter items.
            this.mic.Loader = new FilterMediaLoader();
            this.mic.Loader.Start();
            this.mic.Loader.BeginSession(rootGroup, true, false);
            this.mic.ApplyFilter(this.mic.Loader.Root);

            // Lanrenex gets 2 rows. Otherwise 3 rows are set only when IsPrintToolOrBramerenLab is
            // false and IsIxvonoQuickLabButNotSLPro is true. In every other case Rows keeps its
            // current value, and columns are computed afterwards from it.
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                this.mic.Rows = 2;
            }
            else if (DiLandApp.Core.SystemSettings.IsPrintToolOrBramerenLab == false)
            {
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
                {
                    this.mic.Rows = 3;
                }
            }

            this.mic.AutoCalcColumns();
            this.mic.UpdateView(null, false);
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            this.LoadFilters();
        }

        private void WhenSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast assumes this handler is attached only to mic. A cleared selection or a
            // non-filter item yields null and is ignored.
            var list = (MediaItemsControl)sender;
            var filterMediaItem = list.SelectedItem as FilterMediaItem;

            if (filterMediaItem != null)
            {
                // The static current EditPhotosView is preferred. Routing from this control is
                // used only when none is set.
                if (EditPhotosView.CurrentEditPhotosView != null)
                {
                    EditPhotosView.CurrentEditPhotosView.ExecuteParameterizedCommand("ApplyFilter", filterMediaItem.FilterId);                    
                }
                else
                {
                    ViewUtils.ExecuteParameterizedCommand(this, "ApplyFilter", filterMediaItem.FilterId);
                }
            }
        }

        /// <summary>
        /// Leaves the control empty with no running loader; a later Loaded event rebuilds
        /// everything through LoadFilters.
        /// </summary>
        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.mic.Loader != null)
            {
                this.mic.Loader.Stop();
            }

            this.mic.Clear();
        }

        /// <summary>
        /// Appends, after the base load actions, one action that casts each item to FilterMediaItem
        /// and renders its thumbnail. Any item of another type would fail that cast, and
        /// LoadFilters only supplies FilterMediaItem instances.
        /// </summary>
        private class FilterMediaLoader : MediaLoader
        {
            public FilterMediaLoader()
                : base(0)
            {
            }

            protected override void AddLoadActions(Action<Action<MediaItem>> add)
            {
                base.AddLoadActions(add);

                add((item) =>
                {
                    var mediaItem = (FilterMediaItem)item;
                    mediaItem.GenerateThumbnail();
                });
            }
        }

        /// <summary>
        /// Pairs the shared source bitmap with one ImageFilter. Preview stays null until
        /// GenerateThumbnailInternal runs, so Content shows an empty brush until then.
        /// </summary>
        private class FilterMediaItem: MediaItem
        {
            private BitmapSource bitmapSource;
            private ImageFilter filter;

            public FilterMediaItem(BitmapSource file, ImageFilter filter, MediaGroup parent)
                : base(parent)
            {
                this.bitmapSource = file;
                this.filter = filter;
            }

            private BitmapSource preview;

            /// <summary>
            /// A new brush is built from preview on every read. The change notification raised
            /// after rendering makes bound borders read it again with the filled preview.
            /// </summary>
            public Brush Content
            {
                get
                {
                    return new ImageBrush(this.preview) { Stretch = Stretch.Uniform };
                }
            }

            public Int32 FilterId
            {
                get
                {
                    return this.filter.Id;
                }
            }
            public String FilterName
            {
                get
                {
                    return this.filter.Name;
                }
            }

            #region Methods

            /// <summary>
            /// The "Content" and "FilterName" bindings have no explicit source, so they read from
            /// the element's DataContext.
            /// </summary>
            public override FrameworkElement CreateControl()
            {
                var grid = new Grid();

                var border = new Border();
                border.SetBinding(Border.BackgroundProperty, new Binding("Content"));
                grid.Children.Add(border);

                var textBlock = new TextBlock()
                {
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Padding = new Thickness(3),
                    FontSize = 15,
                    Background = new SolidColorBrush(Colors.Black) { Opacity = 0.5 },
                };
                textBlock.SetBinding(TextBlock.TextProperty, new Binding("FilterName"));
                grid.Children.Add(textBlock);

                return grid;
            }

            public override void GenerateThumbnailInternal()
            {
                using (var image = ImagingUtils.OpenImage(this.bitmapSource))
                {
                    // The source image is opened, the DiLandFilter effect with this filter's Id is
                    // applied, and the resulting bitmap is kept as preview. Only then are both
                    // properties announced as changed, so bindings refresh with the rendered
                    // image.
                    image.ApplyCommands(new ImageCommand(ImageEffect.DiLandFilter, this.filter.Id));
                    this.preview = image.BitmapSource;

                    this.OnPropertyChanged("FilterName");
                    this.OnPropertyChanged("Content");
                }
            }
            #endregion
        }
    }
}
