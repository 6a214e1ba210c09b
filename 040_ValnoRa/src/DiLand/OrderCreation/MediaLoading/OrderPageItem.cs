/*
 * Wraps one OrderPage as a media item and builds its WPF page composition on demand, caching the
 * element and wiring its PageControl events back to this item. Drops of backgrounds, layouts,
 * clipart or images change the OrderPage or the canvas. Update then writes the canvas content as
 * XAML into Page.Layout, clears the cache and raises a change for Element so bound views rebuild
 * it. AddImage and ApplyAutoLayout count portrait and landscape file images and pick a layout with
 * exactly those counts. An optional AssociatedPageItem shares this page's layout string and is
 * reloaded whenever this item saves or the page control goes out.
 */
namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ValnoRa.Base;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.OrderCreation.Controls;
    using ValnoRa.DiLand.Library.Controls;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.Base.Logging;
    using DevExpress.Xpo;

    /// <summary>
    /// This class defines a single file.
    /// </summary>
    public class OrderPageItem : MediaItem
    {
        /// <summary>
        /// The partner item that mirrors this layout. Save and GoingOut copy Page.Layout to it,
        /// Update and GoingOut reload it, and ChangeLayout unlinks both sides.
        /// </summary>
        public OrderPageItem AssociatedPageItem;

        private readonly OrderPage orderPage;

        /// <summary>
        /// Built lazily by Element. Reload, Update, DeleteCache, AddImage and
        /// OnThumbnailSizeChanged set it to null so that the next Element read builds a new one.
        /// </summary>
        private FrameworkElement cachedElement;

        #region Construct
    
        /// <summary>
        /// Creates a new OrderPageItem.
        /// </summary>
        /// <param name="orderPage">The OrderPage that this such instance wraps.</param>
        /// <param name="parent">The parent.</param>
        public OrderPageItem(OrderPage orderPage, MediaGroup parent = null)
            : base(parent)
        {
            this.orderPage = orderPage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passed unchanged to OrderPage.GetElement whenever the element is built.
        /// </summary>
        public Dictionary<string,ImageSource> Images { get; set; }

        /// <summary>
        /// Gets the cached element without creating it.
        /// </summary>
        public FrameworkElement CachedElement
        {
            // Uses the same lock as Element, so a reader waits while an element is being built and
            // wired, and creation never triggers here.
            get { lock (this) { return this.cachedElement; } }
        }

        /// <summary>
        /// Gets the Element, that is the UI (page composition) that represents the OrderPage.
        /// </summary>
        public FrameworkElement Element
        {
            get
            {
                // Without an order line there is nothing to compose, and null is returned before
                // any locking.
                if (orderPage.OrderLine == null)
                {
                    return null;
                }
                // Without the follwoing rows we will get exceptions sometimes in the part where it 
                // Looks Up the editor
                //
                if (!String.IsNullOrEmpty(orderPage.OrderLine.FlexyCompositionXml))
                {
                    return null;
                }

                lock (this)
                {
                    // An empty ThumbnailSize returns null without caching anything. Once a size
                    // arrives, OnThumbnailSizeChanged clears the cache and notifies.
                    if (this.ThumbnailSize.IsEmpty) 
                    {
                        return null;
                    }

                    if (this.cachedElement == null)
                    {
                        this.cachedElement = this.orderPage.GetElement(true, ThumbnailSize, 96, 96, Images);
                        // Single() demands exactly one PageControl in the built element and throws
                        // for none or several.
                        PageControl pageControl = this.cachedElement.GetVisualChildren<PageControl>().Single();
                        pageControl.AllowDrop = true;
                        // Handlers are attached once for each built element, so a rebuilt element
                        // gets its own fresh subscriptions.
                        pageControl.UpdateRequired += WhenPageUpdateRequired;
                        pageControl.AutoLayoutRequired += WhenPageAutoLayoutRequired;
                        pageControl.FreeLayout += WhenPageFreeLayout;
                        pageControl.GoingOut += pageControl_GoingOut;
                        pageControl.Drop += WhenPageControlDrop;
                        pageControl.PreviewMouseDown += pageControl_PreviewMouseDown;
                        pageControl.PreviewMouseUp += pageControl_PreviewMouseUp;
                    }

                    return this.cachedElement;
                }
            }
        }

        /// <summary>
        /// Gets the wrapped OrderPage.
        /// </summary>
        public OrderPage Page
        {
            get { return this.orderPage; }
        }

        private Canvas CurrentCanvas
        {
            // Both helpers go through Element, so reading them may build and cache the element.
            get { return this.CurrentPageControl.GetVisualChildren<Canvas>().Single(); }
        }

        private PageControl CurrentPageControl
        {
            get { return this.Element.GetVisualChildren<PageControl>().Single(); }
        }
        #endregion

        #region Action-like Methods

        public void DeleteCache ()
        {
            // Clears the cache without raising a change, unlike Reload.
            this.cachedElement = null;
        }

        /// <summary>
        /// Counts the file-sourced images already on the cached element, adds the dropped one, and
        /// applies the first layout whose landscape and portrait counts both match. For example,
        /// two landscape images plus a portrait drop give 2 horizontal and 1 vertical, so only a
        /// 3-image layout with 2 and 1 qualifies. Returns false and leaves the page untouched when
        /// no layout matches.
        /// </summary>
        public bool AddImage(IImageAssignable image)
        {
            LayoutsProvider provider = this.Page.OrderLine.GetLayoutsProvider();
            // The template page is found from this page's position and the order line's page
            // count. Its LayoutGroupId limits which layouts are offered.
            TemplatePage templatePage = this.orderPage.OrderLine.Product
                .GetTemplatePageByPosition(
                    this.Page.Position, 
                    this.Page.OrderLine.Pages.Count);

            int horizontalImages = 0;
            int verticalImages = 0;

            foreach (PageImageControl pageImageControl in cachedElement.GetVisualChildren<PageImageControl>())
            {
                if (pageImageControl.PageImageSource == PageImageSource.File)
                {
                    // Orientation comes from the control's size on the canvas, not from pixels. A
                    // square control counts as horizontal.
                    if (pageImageControl.Height > pageImageControl.Width)
                    {
                        verticalImages++;
                    }
                    else
                    {
                        horizontalImages++;
                    }
                }
            }

            // The dropped image counts as vertical when it is taller than wide; square ones count
            // as horizontal.
            if (image.PixelHeight > image.PixelWidth)
            {
                verticalImages++;
            }
            else
            {
                horizontalImages++;
            }

            List<IProductPageLayout> layouts = provider.GetLayoutsByNoOfImages(templatePage.LayoutGroupId, verticalImages + horizontalImages).ToList();

            IProductPageLayout okLayout = null;
            foreach (IProductPageLayout layout in layouts)
            {
                if (layout.HorizontalImages == horizontalImages && layout.VerticalImages == verticalImages)
                {
                    okLayout = layout;
                    break;
                }
            }

            if (okLayout != null)
            {
                // Applying the layout changes the page, so the cache is dropped and Element builds
                // the new composition. The first control without a valid ImageRefId then receives
                // the dropped image.
                Page.ApplyLayout(okLayout);
                cachedElement = null;
                foreach (PageImageControl pageImageControl in Element.GetVisualChildren<PageImageControl>())
                {
                    if (!pageImageControl.ImageRefId.IsValid())
                    {
                        pageImageControl.ImageRefId = image.ImageRefId;
                        pageImageControl.PageImageSource = PageImageSource.File;
                        // Update saves the assignment and rebuilds the element. The break stops
                        // iteration over the discarded element.
                        Update();
                        break;
                    }
                }
            }

            return (okLayout != null);
        }

        /// <summary>
        /// Repeats AddImage's counting without an extra image and re-picks a layout matching the
        /// current counts, but only while AutoLayout is on. It is called from the page control's
        /// AutoLayoutRequired event.
        /// </summary>
        public void ApplyAutoLayout()
        {
            if (!Page.AutoLayout )
            {
                return;
            }

            LayoutsProvider provider = Page.OrderLine.GetLayoutsProvider();
            TemplatePage templatePage = this.orderPage.OrderLine.Product
                .GetTemplatePageByPosition(
                    this.Page.Position,
                    this.Page.OrderLine.Pages.Count);

            int horizontalImages = 0;
            int verticalImages = 0;

            foreach (PageImageControl pageImageControl in cachedElement.GetVisualChildren<PageImageControl>())
            {
                if (pageImageControl.PageImageSource == PageImageSource.File)
                {
                    if (pageImageControl.Height > pageImageControl.Width)
                    {
                        verticalImages++;
                    }
                    else
                    {
                        horizontalImages++;
                    }
                }
            }

            List<IProductPageLayout>layouts = provider.GetLayoutsByNoOfImages(templatePage.LayoutGroupId, verticalImages + horizontalImages).ToList();

            IProductPageLayout okLayout = null;
            foreach (IProductPageLayout layout in layouts)
            {
                if ( layout.HorizontalImages == horizontalImages && layout.VerticalImages == verticalImages )
                {
                    okLayout = layout;
                    break;
                }
            }

            if (okLayout != null)
            {
                // Save writes the current canvas into Page.Layout before ChangeLayout applies the
                // new layout and reloads.
                Save();
                ChangeLayout(okLayout);
            }
        }

        public void ChangeBackground(ProductBackground newBackground)
        {
            // The graphic is stored as a XAML string on this page and, if there is one, on its
            // associated OrderPage. Update then saves and rebuilds.
            string graphic = XamlUtils.ConvertObjectToString(newBackground.GetGraphic());
            this.orderPage.BackgroundChanged = true;
            this.orderPage.Background = graphic;
            if (this.orderPage.AssociatedPage != null)
            {
                this.orderPage.AssociatedPage.Background = graphic;
            }

            Update();
        }

        public void ChangeLayout(IProductPageLayout layout)
        {
            // A linked pair is split first: DividePages runs on the page and both links are
            // cleared, so the partner stops mirroring this layout.
            if (this.AssociatedPageItem != null)
            {
                Page.DividePages();
                this.AssociatedPageItem.AssociatedPageItem = null;
                this.AssociatedPageItem = null;
            }
            Page.ApplyLayout(layout);

            // Reload only drops and notifies. Unlike Update, it does not first write the current
            // canvas back into Page.Layout.
            this.Reload();
        }

        /// <summary>
        /// Creates the used control for this type of items, that is an OrderPageControl.
        /// </summary>
        /// <returns>A new OrderPageControl with high quality bitmap scaling.</returns>
        public override FrameworkElement CreateControl()
        {
            OrderPageControl control = new OrderPageControl();
            RenderOptions.SetBitmapScalingMode(control, BitmapScalingMode.HighQuality);
            return control;
        }

        /// <summary>
        /// Adds a control a quarter of the canvas in each dimension, centred on the drop point,
        /// with a new GUID ItemId. On an 800x600 canvas, a drop at (400,300) gives a 200x150
        /// control with its top-left corner at (300,225).
        /// </summary>
        public void InsertImage(string imageRefId, PageImageSource pageImageSource, Point p)
        {
            var canvas = this.CurrentCanvas;
            var thumb = new PageImageControl
            {
                ItemId = Guid.NewGuid().ToString(),
                ImageRefId = imageRefId,
                PageImageSource = pageImageSource,
                Stretch = Stretch.Uniform,
                Height = canvas.Height / 4,
                Width = canvas.Width / 4
            };
            switch (pageImageSource)
            {
                case PageImageSource.Clipart:
                    // Clipart goes to Z-index 300, above every other source at 200.
                    Panel.SetZIndex(thumb, 300);
                    break;
                default:
                    Panel.SetZIndex(thumb, 200);
                    break;
            }

            Canvas.SetLeft(thumb, p.X - (thumb.Width / 2));
            Canvas.SetTop(thumb, p.Y - (thumb.Height / 2));
            canvas.Children.Add(thumb);
            
            // Update saves the canvas with the new control into Page.Layout and rebuilds the
            // element.
            this.Update();
        }

        public void Reload()
        {
            this.cachedElement = null;
            // Raising the change makes bound views read Element again, which builds a fresh
            // element.
            this.OnPropertyChanged("Element");
        }

        public void Save()
        {
            // Does nothing when no element is cached.
            if (this.cachedElement != null)
            {
                PageControl pageControl = this.CurrentPageControl;
                foreach (PageImageControl pageImageControl in pageControl.GetVisualChildren<PageImageControl>())
                {
                    // Sources and opacity masks are cleared before serialising, so the stored
                    // layout keeps placement without image data. The live controls lose them too;
                    // Update and ChangeLayout discard the element afterwards.
                    pageImageControl.Source = null;
                    pageImageControl.OpacityMask = null;
                }

                this.Page.Layout = XamlWriter.Save(pageControl.Content);
                if (this.AssociatedPageItem != null)
                {
                    // The partner gets the same layout string here but is not reloaded; Update
                    // takes care of that.
                    this.AssociatedPageItem.Page.Layout = this.Page.Layout;
                }
            }
        }

        public void Update()
        {
            this.Save();
            this.cachedElement = null;
            this.OnPropertyChanged("Element");
            if (this.AssociatedPageItem != null)
            {
                this.AssociatedPageItem.Reload();
            }
        }
        #endregion


        #region Protected Methods

        /// <summary>
        /// Overriden from <see cref="MediaItem" />.
        /// </summary>
        protected override BitmapSource GetDefaultThumbnail()
        {
            return GetImageHelper.GetImage("Media", "NotYetLoadedImage.png", true);
        }

        /// <summary>
        /// Explicit methods to allow to define what to do when a new thumbnail gets loaded and thus
        /// a thumbnail, that is just marginal now, becomes one of a bigger width.
        /// </summary>
        protected override void OnThumbnailSizeChanged()
        {
            // Dropping the cache lets Element build a composition at the new size on its next
            // read.
            this.cachedElement = null;
            this.OnPropertyChanged("Element");
        }

        #endregion

        #region Handlers

        private void pageControl_GoingOut(object sender, EventArgs e)
        {
            // With a partner, the canvas is serialised directly, without Save's clearing of
            // sources, copied to the partner, and the partner is reloaded. Without a partner
            // nothing is saved here.
            if (AssociatedPageItem != null)
            {
                var content = CurrentPageControl.Content;
                Page.Layout = XamlWriter.Save(content);
                AssociatedPageItem.Page.Layout = Page.Layout;

                // force update on second page control
                AssociatedPageItem.Reload();
            }
        }

        private void pageControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void pageControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void WhenPageAutoLayoutRequired(object sender, EventArgs e)
        {
            ApplyAutoLayout();
        }

        private void WhenPageControlDrop(object sender, DragEventArgs e)
        {
            // A DragEntity is dispatched by Name: "b" carries a ProductBackground, "t" an
            // IProductPageLayout, and "c" a clipart path string. Any other name is ignored but
            // still marked handled.
            DragEntity backgroundOrLayout = e.Data.GetData(typeof(DragEntity)) as DragEntity;
            Point p = e.GetPosition(CurrentCanvas);
            if (backgroundOrLayout != null)
            {
                if (backgroundOrLayout.Name == "b")
                {
                    ProductBackground newBackground = (ProductBackground)backgroundOrLayout.Value;
                    this.ChangeBackground(newBackground);
                }
                else if (backgroundOrLayout.Name == "t")
                {
                    IProductPageLayout newLayout = (IProductPageLayout)backgroundOrLayout.Value;
                    ChangeLayout(newLayout);
                }
                else if (backgroundOrLayout.Name == "c")
                {
                    String imgPath = (String)backgroundOrLayout.Value;
                    InsertImage(imgPath, PageImageSource.Clipart, p);
                }

                e.Handled = true;
                return;
            }


            var image = e.Data.GetData(typeof(IImageAssignable)) as IImageAssignable;
            if (image != null)
            {
                bool layoutSucceeds = true;

                // File images on an auto-layout page go through AddImage and can be rejected.
                // Everything else is placed at the drop point.
                if( image.PageImageSource == PageImageSource.File && Page.AutoLayout ) // only Insert Files in Autolayout Mode
                {
                   layoutSucceeds = AddImage(image);
                }
                else 
                {
                    InsertImage(image.ImageRefId , image.PageImageSource , p  );
                }

                // If the image came from another page and placement succeeded, it is removed from
                // that page's canvas and that page asks for re-layout. A rejected AddImage leaves
                // the source page unchanged.
                if (layoutSucceeds && image.ParentPage != null)
                {
                    PageControl parentPageControl = image.ParentPage;
                    foreach (PageImageControl pageImageControl in parentPageControl.GetVisualChildren<PageImageControl>())
                    {
                        // Matching is by reference, so only the dragged control itself is removed.
                        if (pageImageControl == (PageImageControl)image)
                        {
                            pageImageControl.FindAncestor<Canvas>().Children.Remove(pageImageControl);
                            parentPageControl.OnAutoLayoutRequired();
                        }
                    }
                }

            }

            e.Handled = true;
        }

        private void WhenPageFreeLayout(object sender, EventArgs e)
        {
            // After switching to free layout, later file drops are inserted at the drop point
            // instead of re-laying the page.
            Page.AutoLayout = false;
        }

        private void WhenPageUpdateRequired(object sender, EventArgs e)
        {
            // Edits signalled by the page control take the usual save-and-rebuild path.
            Update();
        }

        #endregion

    }
}
