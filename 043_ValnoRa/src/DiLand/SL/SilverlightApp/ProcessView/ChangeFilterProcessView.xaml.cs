/*
 * Lets the user pick an image filter by showing one preview tile per filter from FilterManager. On
 * load, each filter is paired with a fresh temp JPEG path, and its tile first shows the source
 * image. The current filter, if found, is preselected. A background task then renders every
 * filtered preview and swaps each tile's image on the dispatcher. SelectedFilter reads the chosen
 * filter back from the selected tile's DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    public partial class ChangeFilterProcessView : IConfirmable
    {
        private readonly int currentFilterId;
        private readonly FilterManager filterManager;
        private List<FilterItem> items;
        private readonly string tinyFile;

        public ChangeFilterProcessView(string tinyFile, int currentFilterId)
            : this()
        {
            filterManager = new FilterManager();
            this.tinyFile = tinyFile;
            this.currentFilterId = currentFilterId;
            Loaded += ChangeFilterProcessView_Loaded;
        }

        public ChangeFilterProcessView()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The value comes from the DataContext that GetControl sets on each tile's Grid.
        /// </summary>
        public ImageFilter SelectedFilter
        {
            get
            {
                var selected = lb.SelectedItem as FrameworkElement;
                return selected.DataContext as ImageFilter;
            }
        }

        #region IConfirmable Members

        /// <summary>
        /// Always accepts, so confirming never blocks on the selection.
        /// </summary>
        public bool Confirm()
        {
            return true;
        }

        #endregion

        private void ChangeFilterProcessView_Loaded(object sender, RoutedEventArgs e)
        {
            // The view takes two thirds of the main window in each direction; a 900-wide window
            // gives 600 (900/3 = 300, times 2).
            Width = Application.Current.MainWindow.Width/3*2;
            Height = Application.Current.MainWindow.Height/3*2;

            var filters = filterManager.GetImageFilters();
            items =
                filters.Select(
                    x =>
                    {
                        // A new Guid name means the file does not exist yet, so Thumbnail falls
                        // back to the source until Generate writes it.
                        var fl = DiLandRepository.Current.TempDirectory.GetChildFile(Guid.NewGuid() + ".jpg");
                        return new FilterItem(tinyFile, x, fl.FullName);
                    }).ToList();

            DataContext = this;
            foreach (var item in items)
            {
                var control = item.GetControl();

                lb.Items.Add(control);
                // An id of zero or less means no current filter, and nothing is preselected in
                // this loop.
                if (currentFilterId > 0 && item.Filter.Id == currentFilterId)
                {
                    lb.SelectedItem = control;
                }
            }
            // Falls back to the first tile when no filter id matched.
            if (lb.SelectedItem == null)
            {
                lb.SelectedIndex = 0;
            }


            if (currentFilterId > 0)
            {
                var current = items.FirstOrDefault(x => x.Filter.Id == currentFilterId);
                if (current != null)
                {
                    // Tiles were added in the same order as items, so an index in items is also
                    // the index in the list box.
                    lb.SelectedIndex = items.IndexOf(current);
                }
            }

            // Previews are rendered one after another off the UI thread, so the view shows at once
            // with unfiltered images.
            var t = Task.Factory.StartNew(() => { foreach (var filterItem in items) { filterItem.Generate(); } });
        }


        /// <summary>
        /// Pairs one filter with its source and preview path, and owns the Image that is updated
        /// once the preview exists.
        /// </summary>
        private class FilterItem
        {
            private readonly string destination;
            private readonly ImageFilter filter;
            private readonly Image image;
            private readonly string source;


            public FilterItem(string source, ImageFilter filter, string destination)
            {
                this.filter = filter;
                this.source = source;
                this.destination = destination;
                // The Image is created here, so Thumbnail runs before Generate and shows the
                // source picture.
                image = new Image
                {
                    Width = 200,
                    Source = Thumbnail,
                    Margin = new Thickness(6),
                    DataContext = filter
                };
            }


            public ImageFilter Filter
            {
                get { return filter; }
            }

            public string FilterName
            {
                get { return filter.Name; }
            }

            public BitmapSource Thumbnail
            {
                get
                {
                    // The rendered preview wins once it exists; until then the original source
                    // image is returned.
                    if (System.IO.File.Exists(destination))
                    {
                        return ImagingUtils.GetBitmapImage(destination);
                    }
                    return ImagingUtils.GetBitmapImage(source);
                }
            }


            public void Generate()
            {
                // Applies this filter as a single correction command to the source and writes the
                // result to the temp destination.
                LeadtoolsImagingUtils.PrepareImage(source, destination,
                                                   new ImageCorrection
                                                       { Commands = new List<ImageCommand>{ new ImageCommand(ImageEffect.Filter, filter.Id) } });
                // Generate runs on the background task, so the Image is updated through the
                // dispatcher rather than directly.
                Application.Current.Dispatcher.InvokeAsync(() => 
                {
                    image.Source = Thumbnail;
                });

            }

            public FrameworkElement GetControl()
            {
                var brush = Brushes.Black;
                brush.Opacity = 0.5;
                // The grid's DataContext is the filter, which is how SelectedFilter finds it from
                // the list box selection.
                var grid = new Grid { DataContext = filter };
                grid.Children.Add(image);
                // The filter name sits in a half-transparent black strip at the tile's
                // bottom-left, over the image.
                grid.Children.Add(new Border
                {
                    Child = new TextBlock { Text = filter.Name, FontSize = 14, Padding = new Thickness(2), Foreground = Brushes.White, },
                    Background = brush,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    HorizontalAlignment = HorizontalAlignment.Left,

                });
                return grid;
            }
        }
    }
}
