/*
 * Shows a popup in which the user crops one photo inside a single-page composition editor and
 * picks a frame for it. The constructor reads the product's page size and swaps width and height
 * when the photo's crop rectangle is oriented the other way. On load it reuses the photo's
 * existing composition order item, keeping its XML, or lets PrepareComposition build a new one. It
 * then fills a list box with thumbnails of the frames valid for the product, plus a leading blank
 * entry. Each change of selection builds a fresh editor with the chosen frame and keeps the
 * current quantity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;
using ValnoRa.Base.Imaging;
using FlexyImageStretchMode = ValnoRa.DiLand.SL.SilverlightApp.Domain.FlexyImageStretchMode;

namespace ValnoRa.DiLand.SL.SilverlightApp.Popups.ProcessView
{
    public partial class FullEditImageProcessView : UserControl, IConfirmable
    {

        /// <summary>
        /// Side length in pixels of each square frame thumbnail cell, also used as the width of the
        /// leading blank entry.
        /// </summary>
        const int PreviewFrameHeight = 170;

        private readonly PhotoItem photoItem;
        private FlexyCompositionEditorView editorControl;

        /// <summary>
        /// Set on load to the XML of the photo's existing composition, taken before
        /// PrepareComposition resizes it, or to null when the photo had none.
        /// </summary>
        public string OriginalCompositionXml=null;

        /// <summary>
        /// Page size from the product, possibly swapped in the constructor so its orientation
        /// matches the crop rectangle.
        /// </summary>
        readonly int w;
        readonly int h;
        

        /// <summary>
        /// Width over height, used to size the blank list entry; for example w = 300 and h = 200
        /// give 1.5, so the entry is 170 / 1.5 ≈ 113 pixels high.
        /// </summary>
        double Proportion { get { return (double)w / (double)h; } }

        public int Quantity
        {
            get
            {
                // Reads from the current editor, which exists only after the Loaded handler has
                // run.
                return editorControl.Quantity;
            }
        }

        public ProductFrame SelectedFrame { get; private set; }

        public CompositionOrderItem CompositionOrderItem { get; private set; }

        public FullEditImageProcessView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FullEditImageProcessView_Loaded);
        }

        public FullEditImageProcessView(PhotoItem photoItem)
            : this()
        {
            this.photoItem = photoItem;

            w = photoItem.Product.Width;
            h = photoItem.Product.Height;

            // Example: a 200×300 product with a 400×300 crop gives w = 300 and h = 200. A square
            // crop or a square product never swaps.
            if ((photoItem.CropRect.Width > photoItem.CropRect.Height && w < h) ||
                (photoItem.CropRect.Width < photoItem.CropRect.Height && w > h))
            {
                var t = w;
                w = h;
                h = t;
            }

        }

        void FullEditImageProcessView_Loaded(object sender, RoutedEventArgs e)
        {
            OriginalCompositionXml = null;
             CompositionOrderItem = null;

            if (photoItem.CompositionOrderItem!=null)
            {
                OriginalCompositionXml = photoItem.CompositionOrderItem.Composition.GetNode().ToString();

           CompositionOrderItem = photoItem.CompositionOrderItem;
            }

            // Must follow the assignment above, because PrepareComposition reuses
            // CompositionOrderItem when it is not null and otherwise creates a new one.
            this.editorControl = PrepareComposition();

            this.MaxWidth = 1000;
            this.MaxHeight = Application.Current.MainWindow.Height;
            G.Children.Add(editorControl);

            var frames = DiLandApp.Core.GetFrames().Object;
            foreach (var frame in frames)
            {
                if (DomainHelper.IsValidProductFrame(photoItem.Product, frame))
                {
                    var gridFrame = new Grid() { Width = PreviewFrameHeight, Height = PreviewFrameHeight, Tag = frame };

                    var image = new Image { Source = ImagingUtils.GetBitmapImage(frame.ThumbFile.FullName) };
                    var imageBorder = new Border()
                    {
                        Child = image,
                        Background = Brushes.White,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };

                    gridFrame.Children.Add(imageBorder);
                    gridFrame.DataContext = frame;

                    lb.Items.Add(gridFrame);

                    // Preselects the frame whose Id matches the photo's stored FrameId; when none
                    // matches, SelectedFrame keeps its earlier value.
                    if (frame.Id == photoItem.FrameId)
                    {
                        SelectedFrame = frame;
                        lb.SelectedItem = gridFrame;
                    }
                }
            }


            // At this point the count holds only the valid frames, since the blank entry has not
            // been inserted yet.
            if (lb.Items.Count > 0)
            {
                lb.Height = PreviewFrameHeight + 51;
                // The blank entry at index 0 has no Tag, so selecting it sets SelectedFrame to
                // null, which stands for no frame.
                lb.Items.Insert(0, new Border()
                {
                    Background = Brushes.White,
                    Height = (PreviewFrameHeight) / Proportion,
                    Width = PreviewFrameHeight,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });

                lb.SelectionChanged += new SelectionChangedEventHandler((ss, ee) =>
                {
                    var o = (lb.SelectedItem as FrameworkElement).Tag;
                    SelectedFrame = o == null ? null : o as ProductFrame;

                    // A rebuilt editor starts at photoItem.Quantity, so the quantity the user set
                    // is carried over to the new one.
                    var currentQuantity = editorControl.Quantity;
                    this.editorControl = PrepareComposition();
                    editorControl.Quantity = currentQuantity;
                    editorControl.UpdateSingleFrame(SelectedFrame, photoItem);

                    // Lets the LayoutUpdated handler apply the frame a second time only once, on
                    // the first layout pass after the new editor is added; the handler stays
                    // attached afterwards.
                    bool loaded = false;

                    editorControl.LayoutUpdated += new EventHandler((s1, e1) =>
                    {
                        if (!loaded)
                        {
                            editorControl.UpdateSingleFrame(SelectedFrame, photoItem);
                            loaded = true;
                        }
                    });


                    // Replaces the old editor, so G only ever holds the editor for the current
                    // selection.
                    this.G.Children.Clear();
                    this.G.Children.Add(editorControl);
                });


                lb.Visibility = System.Windows.Visibility.Visible;
                lb.Height = 190;
            }
            else
            {
                lb.Visibility = System.Windows.Visibility.Collapsed;
                lb.Height = 0;
            }

            // Gives the editor grid the window height minus the list height and a fixed 70 pixel
            // margin.
            G.MaxHeight = Application.Current.MainWindow.Height - lb.Height - 70;
        }


        public bool Confirm()
        {
            return true;
        }

        /// <summary>
        /// Reuses CompositionOrderItem when it is set; otherwise it creates one with a single w×h
        /// page holding one user image that fills it. In both cases it then resizes the first page
        /// and its first image to w×h, copies paper type and product onto the order item, and
        /// returns a new crop-mode editor with most buttons hidden. It runs on load and on every
        /// frame change, so each editor works on the same order item.
        /// </summary>
        public FlexyCompositionEditorView PrepareComposition()
        {                  


            if (CompositionOrderItem == null)
            {
                CompositionOrderItem = new CompositionOrderItem()
                {
                    CompositionOrderItemId = Guid.NewGuid().ToString(),
                    NumberOfPages = 1,
                    Composition = new FlexyComposition()
                    {
                        ImageProvider = new MyFlexyImageProvider(null),
                        FontProvider = new MyFlexyFontProvider(null),
                        DefaultUniformToFill = photoItem.Product.FlexyImageStretchMode == FlexyImageStretchMode.UniformToFill
                    }
                };

                var cmp = CompositionOrderItem.Composition;
                var pg = new FlexyPage(cmp, null)
                {
                     MemberOfVariablePages=false,
                     Width = w,
                     Height = h,
                     LayoutArea = new FlexyRect(0, 0, w, h),
                     BackgroundArea = new FlexyRect(0, 0, w, h),
                     IsAutoLayoutApplied =false,
                     CanChangeBackground=false,
                     CanChangeLayout=false
                };

                var itm = new FlexyImage(pg, null) 
                { 
                    ImageRefId = photoItem.FlexyImageRefId,
                    ImageSource = FlexyImageSource.UserImage,
                    X = 0, 
                    Y = 0, 
                    Width = pg.Width, 
                    Height = pg.Height };
                pg.Items.Add(itm);


                CompositionOrderItem.Composition.Pages.Add(pg);
            }

            // For a reused composition this forces the first page to the current, possibly
            // swapped, size; only the first item is resized, and only when it is a FlexyImage.
            if (CompositionOrderItem.Composition.Pages.Count > 0)
            { 
                var pg = CompositionOrderItem.Composition.Pages[0];
                    pg.Width = w;
                    pg.Height = h;
                    pg.LayoutArea = new FlexyRect(0, 0, w, h);
                    pg.BackgroundArea = new FlexyRect(0, 0, w, h);
           
                    if (pg.Items.Count>0)
                    {
                        var img = pg.Items[0] as FlexyImage;
                        if (img != null)
                        {
                            img.X = 0;
                            img.Y = 0;
                            img.Width = w;
                            img.Height = h;
                        }
                    }
            }

            CompositionOrderItem.PaperType = photoItem.PaperType;
            CompositionOrderItem.Product = photoItem.Product;
            CompositionOrderItem.ProductId = photoItem.ProductId;

            var c = new FlexyCompositionEditorView(CompositionOrderItem, null, FlexyEditPageMode.EditCrop)
            {
                SupportsPaging = false,
                SupportsWorkingArea  = false,

                HideLayoutButton = true,
                HideBackgroundButton = true,
                HideClipartButton = true,
                HideImageButton = true,
                HideConfirmButton = true,
                DisableSelectionPageBorder = true,
                
                Quantity = photoItem.Quantity
            };

            return c;
        }
    }
}
