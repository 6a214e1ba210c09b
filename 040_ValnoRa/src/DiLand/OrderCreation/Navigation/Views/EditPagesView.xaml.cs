/*
 * Code-behind for a WPF view in which the user edits the pages of the current order line. The
 * constructor maps command names to actions in a CommandRegistry, and WhenCommandExecutionInvoked
 * passes each incoming command name to that registry. The direct edit commands act on
 * selectedElement, the PageImageControl chosen by a mouse hit test or a right-click; the other
 * commands start a SimpleViewTask on the ViewNavigator whose step list ends with
 * EditPagesViewStep. On the first Loaded event ResetView builds the pages control that matches the
 * product's composition mode and keeps it in viewPagesControl, which Confirm, deletion and element
 * lookups then read. Thumb drags move the selected picture from the canvas position stored at
 * mouse-down, scaled by Getsc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class EditPagesView : IConfirmable
    {
        /// <summary>
        /// Amount added to or taken from Angle or CropAngle by each of the four rotate commands.
        /// </summary>
        private const double AngleStep = 1d;
        /// <summary>
        /// Passed to ChangeOpacity as +0.02 for IncrementOpacity and as -0.02 for DecrementOpacity.
        /// </summary>
        private const double OpacityStep = 0.02d;
        private readonly CommandRegistry commandRegistry;
        /// <summary>
        /// Guards WhenLoaded so that ResetView runs only the first time, because WPF can raise
        /// Loaded more than once for the same element.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Canvas left of the selected picture, read at mouse-down and again at mouse-up;
        /// WhenThumbDragDelta adds the scaled drag change to this value, not to the current left.
        /// </summary>
        private double origx;
        /// <summary>
        /// Canvas top of the selected picture, kept in step with origx and used the same way for
        /// vertical drags.
        /// </summary>
        private double origy;
        /// <summary>
        /// Picture that the element commands work on. Thumb_PreviewMouseDown and
        /// WhenItemRightClicked set it, and the lambdas registered in the constructor dereference
        /// it directly.
        /// </summary>
        private PageImageControl selectedElement;
        /// <summary>
        /// Control currently hosted in PagesViewControlContainer; ResetView assigns it, so Confirm,
        /// DeleteElement and both lookup methods need ResetView to have run first.
        /// </summary>
        private IViewPagesControl viewPagesControl;

        #region Construction

        /// <summary>
        /// InitializeComponent comes first so the named XAML parts exist. Each Register call ties a
        /// string command name to an action, and the rest of the setup waits for WhenLoaded.
        /// </summary>
        public EditPagesView()
        {
            this.InitializeComponent();

            this.commandRegistry = new CommandRegistry(this);
            this.commandRegistry.Register("MoveToUp", () => this.selectedElement.MoveToUp());
            this.commandRegistry.Register("MoveToDown", () => this.selectedElement.MoveToDown());
            this.commandRegistry.Register("MoveToRight", () => this.selectedElement.MoveToRight());
            this.commandRegistry.Register("MoveToLeft", () => this.selectedElement.MoveToLeft());
            this.commandRegistry.Register("IncrementSize", () => this.selectedElement.IncrementSize());
            this.commandRegistry.Register("DecrementSize", () => this.selectedElement.DecrementSize());
            this.commandRegistry.Register("MoveCropToUp", () => this.selectedElement.MoveCropToUp());
            this.commandRegistry.Register("MoveCropToDown", () => this.selectedElement.MoveCropToDown());
            this.commandRegistry.Register("MoveCropToRight", () => this.selectedElement.MoveCropToRight());
            this.commandRegistry.Register("MoveCropToLeft", () => this.selectedElement.MoveCropToLeft());
            // The rotation commands change the CropAngle and Angle properties directly by
            // AngleStep rather than calling a method on the control.
            this.commandRegistry.Register("IncrementCropAngle", () => selectedElement.CropAngle += AngleStep);
            this.commandRegistry.Register("DecrementCropAngle", () => selectedElement.CropAngle -= AngleStep);
            this.commandRegistry.Register("IncrementCropSize", () => this.selectedElement.IncrementCropSize());
            this.commandRegistry.Register("DecrementCropSize", () => this.selectedElement.DecrementCropSize());
            this.commandRegistry.Register("IncrementOpacity",
                                          () => this.selectedElement.ChangeOpacity(OpacityStep));
            this.commandRegistry.Register("DecrementOpacity",
                                          () => this.selectedElement.ChangeOpacity(-1*OpacityStep));
            this.commandRegistry.Register("IncrementAngle", () => selectedElement.Angle += AngleStep);
            this.commandRegistry.Register("DecrementAngle", () => selectedElement.Angle -= AngleStep);
            this.commandRegistry.Register("BringToFront", () => this.selectedElement.MoveToFront());
            this.commandRegistry.Register("SendToBack", () => this.selectedElement.MoveToBack());
            // From here on the actions are method groups of this class, most of which start a
            // navigator task rather than touching the selection.
            this.commandRegistry.Register("SetAsBackground", SetAsBackground);
            this.commandRegistry.Register("ToggleStretch", ToggleStretch);
            this.commandRegistry.Register("Delete", DeleteElement);
            this.commandRegistry.Register("ChangePhotoAlbumCover", ChangePhotoAlbumCover);
            this.commandRegistry.Register("ChangePhotoAlbumBackground", ChangePhotoAlbumBackground);
            this.commandRegistry.Register("ChangePhotoBookTitle", ChangePhotoBookTitle);
            this.commandRegistry.Register("ChangeProductBackground", ChangeProductBackground);
            this.commandRegistry.Register("EditPhoto", EditPhoto);
            this.commandRegistry.Register("SortPhotos", SortPhotos);
            this.commandRegistry.Register("ChangePhoto", ChangePhoto);
            this.commandRegistry.Register("ChangeProductFrame", ChangeProductFrame);
            this.commandRegistry.Register("ChangeProductSize", ChangeProductSize);
            this.commandRegistry.Register("ChangeProductColor", ChangeProductColor);
            this.commandRegistry.Register("ChangeEasyPrintProductPaper", ChangeEasyPrintProductPaper);
            this.commandRegistry.Register("ChangeEasyPrintProductGraphics", ChangeEasyPrintProductGraphics);
            this.commandRegistry.Register("ChangeEasyPrintProductSize", ChangeEasyPrintProductSize);
            this.commandRegistry.Register("ChangeEasyPrintProductColor", ChangeEasyPrintProductColor);
            this.commandRegistry.Register("ChangeMultiPageGadgetProductTheme", ChangeMultiPageGadgetProductTheme);
            this.commandRegistry.Register("RecreateOrderChangingPhotos", RecreateOrderChangingPhotos);

            this.Loaded += this.WhenLoaded;
        }

        #endregion

        #region Implementation of IConfirmable

        /// <summary>
        /// Saves every page item the pages control currently reports. It returns true whenever the
        /// loop completes, so the return value never blocks confirmation.
        /// </summary>
        public bool Confirm()
        {
            foreach (OrderPageItem item in viewPagesControl.GetCurrentPageItems())
            {
                item.Save();
            }
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts AddPhotosViewTask. Unlike the command handlers below, it does not check the
        /// navigator for null first.
        /// </summary>
        void AddPhotos(object sender, RoutedEventArgs e)
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            navigator.StartTask(new AddPhotosViewTask());
        }

        /// <summary>
        /// Each product-change handler below follows the same pattern: when a navigator exists, it
        /// starts a SimpleViewTask with a selection step first and EditPagesViewStep last, and most
        /// have PreparePagesViewStep just before that.
        /// </summary>
        void ChangeEasyPrintProductColor()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectEasyPrintProductColorViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// Adds ApplyEasyPrintProductCropSizeOnPhotosViewStep between the graphics selection and
        /// page preparation, which the paper, size and color variants do not include.
        /// </summary>
        void ChangeEasyPrintProductGraphics()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectEasyPrintProductGraphicsViewStep(),
                                                       new ApplyEasyPrintProductCropSizeOnPhotosViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        void ChangeEasyPrintProductPaper()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectEasyPrintProductPaperViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        void ChangeEasyPrintProductSize()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectEasyPrintProductSizeViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// After the theme is chosen, the chain runs ApplyMultiPageGadgetProductThemeFrameViewStep
        /// with false and CreateOrderLinesViewStep before the pages are prepared.
        /// </summary>
        void ChangeMultiPageGadgetProductTheme()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectMultiPageGadgetProductThemeViewStep(),
                                                       new ApplyMultiPageGadgetProductThemeFrameViewStep(false),
                                                       new CreateOrderLinesViewStep(), new PreparePagesViewStep(),
                                                       new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// Longest chain in the view: photo selection in Warning preview mode, product assignment,
        /// crop size, theme frame, photo composition and order line creation, then page preparation
        /// and a return to editing.
        /// </summary>
        void ChangePhoto()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(
                                        new SelectPhotosViewStep(PhotoPreviewMode.Warning),
                                        new SetProductToSelectedPhotosViewStep(),
                                        new ApplyEasyPrintProductCropSizeOnPhotosViewStep(),
                                        new ApplyMultiPageGadgetProductThemeFrameViewStep(false),
                                        new EditCompositionPhotosViewStep(),
                                        new CreateOrderLinesViewStep(),
                                        new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        void ChangePhotoAlbumBackground()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectPhotoAlbumBackgroundViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        void ChangePhotoAlbumCover()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectPhotoAlbumCoverViewStep(), new PreparePagesViewStep(),
                                                       new EditPagesViewStep()));
            }
        }

        void ChangePhotoBookTitle()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new InsertPhotoBookTitleViewStep(), new PreparePagesViewStep(),
                                                       new EditPagesViewStep()));
            }
        }

        void ChangeProductBackground()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectBackgroundViewStep(), new PreparePagesViewStep(),
                                                       new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// Has only two steps, with no PreparePagesViewStep, the same shape as ChangeProductSize.
        /// </summary>
        void ChangeProductColor()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectProductColorViewStep(), new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// Same shape as ChangeProductBackground but uses SelectCoverBackgroundViewStep as the
        /// selection step.
        /// </summary>
        void ChangeProductCoverBackground()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectCoverBackgroundViewStep(), new PreparePagesViewStep(),
                                                       new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// After a frame is chosen, the product is set on the selected photos, the photos are
        /// recomposed and the order lines are rebuilt before the pages are prepared.
        /// </summary>
        void ChangeProductFrame()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectProductFrameViewStep(),
                                                       new SetProductToSelectedPhotosViewStep(),
                                                       new EditCompositionPhotosViewStep(),
                                                       new CreateOrderLinesViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        void ChangeProductSize()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectProductSizeViewStep(), new EditPagesViewStep()));
            }
        }


        void CloseContextMenu()
        {
        }

        /// <summary>
        /// Any change to the pages triggers a full recount of photo usage.
        /// </summary>
        void Current_PagesChanged(object sender, EventArgs e)
        {
            RefreshAllUsage();
        }

        /// <summary>
        /// Removes the selected picture from its canvas. The page item that holds it is then refreshed
        /// and its auto layout reapplied, so the remaining pictures can fill the gap.
        /// </summary>
        void DeleteElement()
        {
            if (selectedElement != null)
            {
                CloseContextMenu();
                // The owning item is found once, before the loop, while the picture is still in
                // the visual tree; inside the loop only the item equal to it is changed.
                OrderPageItem owner = GetCurrentPageItem();
                foreach (OrderPageItem item in viewPagesControl.GetCurrentPageItems())
                {
                    Canvas canvasParent = selectedElement.FindAncestor<Canvas>();
                    if (canvasParent != null && item == owner)
                    {
                        canvasParent.Children.Remove(selectedElement);
                        item.Update();
                        item.ApplyAutoLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Reopens photo composition, then rebuilds the order lines and pages before returning
        /// here.
        /// </summary>
        void EditPhoto()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new EditCompositionPhotosViewStep(),
                                                       new CreateOrderLinesViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// Returns the first order line whose Product equals ViewState.Product under ==, or null if
        /// none does; if two lines share the product, the earlier one wins.
        /// </summary>
        OrderLine GetCurrentOrderLine()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            foreach (OrderLine orderLine in navigator.ViewState.Order.Lines)
            {
                if (orderLine.Product == navigator.ViewState.Product)
                {
                    return orderLine;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the page item that contains the selected picture by walking each non-null item's
        /// visual PageImageControl children and comparing them to selectedElement by reference. It
        /// returns null when nothing matches, including when nothing is selected.
        /// </summary>
        OrderPageItem GetCurrentPageItem()
        {
            foreach (OrderPageItem item in viewPagesControl.GetCurrentPageItems())
            {
                if (item != null)
                {
                    foreach (PageImageControl pageImage in item.Element.GetVisualChildren<PageImageControl>())
                    {
                        if (pageImage == selectedElement)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first PageImageControl on the current items whose ItemId matches, using an
        /// ordinal case-insensitive comparison, so an ItemId of "AB" matches a search for "ab".
        /// </summary>
        PageImageControl GetPageElementByItemId(string itemId)
        {
            foreach (OrderPageItem item in viewPagesControl.GetCurrentPageItems())
            {
                if (item != null)
                {
                    foreach (PageImageControl pageImage in item.Element.GetVisualChildren<PageImageControl>())
                    {
                        if (pageImage.ItemId.Equals(itemId, StringComparison.OrdinalIgnoreCase))
                        {
                            return pageImage;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Assumes the selected picture's direct parent is a Canvas whose parent is a Viewbox.
        /// </summary>
        Double Getsc()
        {
            Canvas canvas = selectedElement.Parent as Canvas;
            FrameworkElement viewbox = canvas.Parent as Viewbox;
            List<double> widths = new List<double>();
            widths.Add(canvas.ActualWidth);
            widths.Add(viewbox.ActualWidth);
            while (viewbox.Parent != null)
            {
                viewbox = viewbox.Parent as FrameworkElement;
                if (viewbox is Viewbox)
                {
                    widths.Add(((FrameworkElement) viewbox.Parent).ActualWidth);
                }
            }
            double sc = 1;
            widths.Reverse();
            foreach (double w in widths)
            {
                var ww = (double) w;
                sc = ww/sc;
            }
            // The returned drag scale depends only on the canvas width: 1/(600/ActualWidth), so a
            // 300-wide canvas gives 0.5 and a 1200-wide canvas gives 2.
            return 1.0d/(600/canvas.ActualWidth);
        }

        /// <summary>
        /// Asks the product which composition mode object applies to the given step and picks one
        /// of five pages controls to match, each built around the order line. Any other object type
        /// throws NotSupportedException.
        /// </summary>
        FrameworkElement GetViewPagesControl(OrderLine orderLine, TemplateCompositionModeStep step)
        {
            object viewObject = orderLine.Product.GetTemplateCompositionMode(step);
            if (viewObject is SinglePagesView)
            {
                return new SinglePageViewPagesControl(orderLine);
            }
            if (viewObject is MultiPagesView)
            {
                return new MultiPagesViewPagesControl(orderLine);
            }
            if (viewObject is BookPagesView)
            {
                return new BookViewPagesControl(orderLine);
            }
            if (viewObject is GadgetPagesView)
            {
                return new GadgetViewPagesControl(orderLine);
            }
            if (viewObject is EasyPrintPagesView)
            {
                return new EasyPrintViewPagesControl(orderLine);
            }
            throw new NotSupportedException();
        }


        /// <summary>
        /// Runs only when the product has backgrounds and its presentation category yields at least
        /// one ProductBackground.
        /// </summary>
        void InitBackgrounds()
        {
            var navigator = this.GetViewNavigator();

            Product product = navigator.ViewState.Product;
            ProductTheme productTheme = navigator.ViewState.ProductTheme;

            List<MediaItem> mediaItems = new List<MediaItem>();
            if (product.HasBackgrounds)
            {
                ICollection<ProductBackground> backgrounds =
                    product.BackgroundPresentationCategory.GetAllChildrenByType<ProductBackground>(false);
                if (backgrounds.Count > 0)
                {
                    foreach (ProductBackground productBackground in backgrounds)
                    {
                        var graphic = productBackground.GetGraphic();
                        // Applies images to each background graphic for the current order line at
                        // a 300x300 size and 96 dpi on both axes.
                        OrderPageCompositionHelper.ApplyImages(graphic, navigator.ViewState.CurrentOrderLine, true, true,
                                                               new Size(300, 300), 96, 96, null);
                    }

                    // Gives micBackgrounds a new MediaLoader, starts a session over a list media
                    // group, filters to the loader root and refreshes the view, in that order.
                    micBackgrounds.Loader = new MediaLoader(0);
                    micBackgrounds.Loader.BeginSession(
                        new ListMediaGroup(null, String.Empty, mediaItems, null), true, false);
                    micBackgrounds.ApplyFilter(micBackgrounds.Loader.Root);
                    micBackgrounds.UpdateView(null, false);
                }
            }
        }

        void InitBorders()
        {
        }


        void InitCliparts()
        {
        }

        void InitLayouts()
        {
        }


        void InitStyles()
        {
        }

        void InsertPage(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Like ChangePhoto, but it runs automatic and then manual photo sorting after composition
        /// and before the order lines are rebuilt.
        /// </summary>
        void RecreateOrderChangingPhotos()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new SelectPhotosViewStep(PhotoPreviewMode.Warning),
                                                       new SetProductToSelectedPhotosViewStep(),
                                                       new EditCompositionPhotosViewStep(),
                                                       new AutoSortPhotosViewStep(),
                                                       new SortPhotosViewStep(),
                                                       new CreateOrderLinesViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        void RefreshAllUsage()
        {
            UpdateUsage();
        }

        /// <summary>
        /// Optimizes the loader's PhotoItem entries, then replaces the container's child with a new
        /// pages control for the Edit step. The cast to IViewPagesControl requires every control
        /// GetViewPagesControl can return to implement that interface.
        /// </summary>
        void ResetView()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            OrderLine orderLine = GetCurrentOrderLine();
            IList<PhotoItem> photoItems = navigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>();
            navigator.ViewState.PhotoLoader.OptimizeItems(photoItems.ToArray());
            PagesViewControlContainer.Child = GetViewPagesControl(orderLine, TemplateCompositionModeStep.Edit);
            viewPagesControl = (IViewPagesControl) PagesViewControlContainer.Child;
        }

        /// <summary>
        /// Sets the order status to Working before the save task is started.
        /// </summary>
        void SaveWork(object sender, RoutedEventArgs e)
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            navigator.ViewState.Order.Status = OrderStatus.Working;
            navigator.StartTask(new SaveOrderViewTask());
        }

        /// <summary>
        /// Turns the selected picture into the page background, using a new control with a fresh
        /// Guid ItemId, UniformToFill stretch, the same ImageRefId and the UserPhoto source.
        /// </summary>
        void SetAsBackground()
        {
            if (selectedElement != null)
            {
                CloseContextMenu();

                // The owning item must be looked up before the picture is removed, because
                // GetCurrentPageItem searches the visual tree for it.
                OrderPageItem item = GetCurrentPageItem();
                if (item != null)
                {
                    PageImageControl control = new PageImageControl
                        {
                            ItemId = Guid.NewGuid().ToString(),
                            Stretch = Stretch.UniformToFill,
                            ImageRefId = selectedElement.ImageRefId,
                            PageImageSource = PageImageSource.UserPhoto
                        };
                    Canvas.SetZIndex(control, 0);
                    selectedElement.FindAncestor<Canvas>().Children.Remove(selectedElement);

                    // The page stores its background as a XAML string, so the new control is
                    // serialized rather than added to a canvas; item.Update then rebuilds the item
                    // from the page.
                    item.Page.Background = XamlUtils.ConvertObjectToString(control);
                    item.Update();
                }
            }
        }

        /// <summary>
        /// Fills the side list with every selected photo, using the same update path as
        /// ShowNotUsedPhotos.
        /// </summary>
        void ShowAllPhotos(object sender, RoutedEventArgs e)
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            UpdateNonIncludedPhotos(new AllSelectedPhotosMediaFilter(navigator.ViewState.PhotoLoader));
        }

        /// <summary>
        /// Fills the side list with only the photos that are not placed on pages.
        /// </summary>
        void ShowNotUsedPhotos(object sender, RoutedEventArgs e)
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            UpdateNonIncludedPhotos(new NonIncludedInPagesPhotosMediaFilter(navigator.ViewState.PhotoLoader));
        }

        /// <summary>
        /// Re-sorts the photos (automatic, then manual), reapplies the easy-print crop size and
        /// rebuilds the order lines and pages.
        /// </summary>
        void SortPhotos()
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                navigator.StartTask(new SimpleViewTask(new AutoSortPhotosViewStep(), new SortPhotosViewStep(),
                                                       new ApplyEasyPrintProductCropSizeOnPhotosViewStep(),
                                                       new CreateOrderLinesViewStep(),
                                                       new PreparePagesViewStep(), new EditPagesViewStep()));
            }
        }

        /// <summary>
        /// Hit-tests the container at the pointer and walks up from the visual hit to the nearest
        /// PageImageControl. If the test finds something outside any picture, the selection becomes
        /// whatever FindAncestor returns; if it finds nothing, the selection stays unchanged.
        /// </summary>
        void Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this.PagesViewControlContainer);
            HitTestResult result = VisualTreeHelper.HitTest(this.PagesViewControlContainer, position);
            if (result != null && result.VisualHit != null)
            {
                selectedElement = result.VisualHit.FindAncestor<PageImageControl>();
                if (selectedElement != null)
                {
                    origx = Canvas.GetLeft(selectedElement);
                    origy = Canvas.GetTop(selectedElement);
                }
            }
        }

        /// <summary>
        /// Reads the final position so the next drag starts from where this one ended, not from the
        /// earlier mouse-down position.
        /// </summary>
        void Thumb_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedElement != null)
            {
                origx = Canvas.GetLeft(selectedElement);
                origy = Canvas.GetTop(selectedElement);
            }
        }

        /// <summary>
        /// Only Uniform switches to UniformToFill; any other stretch value, including Fill or None,
        /// becomes Uniform.
        /// </summary>
        void ToggleStretch()
        {
            if (selectedElement.Stretch == Stretch.Uniform)
            {
                selectedElement.Stretch = Stretch.UniformToFill;
            }
            else
            {
                selectedElement.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// The loader has to be assigned before the filter and sort are applied. The sort subtracts
        /// positions, so positions 3 and 7 give -4 and 3 is listed first.
        /// </summary>
        void UpdateNonIncludedPhotos(MediaFilter filter)
        {
            var navigator = this.GetViewNavigator();
            NotIncludedImagesControl.Loader = navigator.ViewState.PhotoLoader;
            NotIncludedImagesControl.ApplyFilter(filter);
            NotIncludedImagesControl.ApplySort((a,
                                                b) =>
                                               (a.Position - b.Position));
            NotIncludedImagesControl.UpdateView(null, false);
        }

        /// <summary>
        /// Parses each page's Layout XAML, adds every non-null ImageRefId to a set, and marks each
        /// order line image with 1 if its GlobalUniqueId string is in the set and 0 otherwise, so
        /// the value is a flag, not a count.
        /// </summary>
        void UpdateUsage()
        {
            try
            {
                ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
                OrderLine orderLine = GetCurrentOrderLine();
                HashSet<string> usedPhotos = new HashSet<string>();
                foreach (OrderPage orderPage in orderLine.Pages)
                {
                    var frameworkElement = XamlUtils.ConvertStringToObject<FrameworkElement>(orderPage.Layout);
                    foreach (PageImageControl page in frameworkElement.GetVisualChildren<PageImageControl>())
                    {
                        if (page.ImageRefId != null && !usedPhotos.Contains(page.ImageRefId))
                        {
                            usedPhotos.Add(page.ImageRefId);
                        }
                        // The flags are reassigned after every picture found; the set only grows,
                        // so an image marked 1 on an earlier page stays 1, and the set matches IDs
                        // case-sensitively.
                        foreach (OrderLineImage image in orderLine.Images)
                        {
                            image.NumberOfUsages = usedPhotos.Contains(image.GlobalUniqueId.ToString()) ? 1 : 0;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// e.Command is the name that was passed to Register in the constructor.
        /// </summary>
        void WhenCommandExecutionInvoked(object sender, CommandEventArgs e)
        {
            commandRegistry.Execute(e.Command);
        }

        /// <summary>
        /// The clicked item is cast to PageImageControl, and only its ItemId is used to find the
        /// matching control on the current pages. If there is no match, selectedElement is left
        /// null and the method returns.
        /// </summary>
        void WhenItemRightClicked(object sender, ItemEventArgs e)
        {
            if (e.Item != null)
            {
                selectedElement = GetPageElementByItemId(((PageImageControl)((object)e.Item)).ItemId);
                if (selectedElement == null)
                {
                    return;
                }

                switch (selectedElement.PageImageSource)
                {
                    case PageImageSource.UserPhoto:
                        break;
                    case PageImageSource.UserClipart:
                        break;
                    case PageImageSource.UserLogo:
                        break;
                    case PageImageSource.UserTitle:
                        break;
                    case PageImageSource.UserSign:
                        break;
                    case PageImageSource.JalririaClipart:
                        break;
                    case PageImageSource.JalririaStyle:
                        break;
                }
            }
        }

        /// <summary>
        /// Marks the view state as needing cancel confirmation and builds the pages control, once
        /// per view instance.
        /// </summary>
        void WhenLoaded(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                return;
            }
            loaded = true;

            var viewNavigator = this.GetViewNavigator();
            viewNavigator.ViewState.RequiresCancelConfirmation = true;
            this.ResetView();
        }

        /// <summary>
        /// Moves the picture to its stored origin plus the drag change times Getsc; for example,
        /// origx 100, a horizontal change of 20 and a 300-wide canvas give 100 + 20 × 0.5 = 110.
        /// </summary>
        void WhenThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (selectedElement != null)
            {
                double xx = e.HorizontalChange;
                double yy = e.VerticalChange;
                var m = Getsc();
                Canvas.SetLeft(selectedElement, origx+((xx*m)));
                Canvas.SetTop(selectedElement, origy+((yy*m)));
            }
        }

        #endregion
    }
}
