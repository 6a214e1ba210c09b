/*
 * Shows one page at a time of an order line's gift preview and lets the user position the photo
 * and edit texts on it. UpdatePage builds the page element from the order line's Flexy composition
 * when its XML is present, and otherwise from the prepared page item. When a matching photo is
 * found, it shows a GiftPositionControl in the element's place. Crop changes in that control are
 * converted from percentages to photo pixels and written back to the photo item. Zoom and text
 * commands are registered by name, act on the most recent position control, and the text dialog
 * writes its results back into that control's text area.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls
{
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.Controls;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Utils;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.ZenmeNix.Flexy;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;

    public class GiftPreviewCompositionControl : PreviewCompositionControl
    {
        #region Fields (6) 
        /// <summary>
        /// Backing property for OperationsOnPhotoVisiblity. It defaults to Visible, and UpdatePage
        /// collapses it when the page's photo item has IsNoImage set.
        /// </summary>
        public static readonly DependencyProperty OperationsOnPhotoVisiblityProperty;
        /// <summary>
        /// Fallback font for new and edited texts. GetDefaultTextFontFamily returns it unless
        /// SystemSettings.IsGalvorio is set.
        /// </summary>
        private readonly FontFamily defaultTextFontFamily = new FontFamily("Times New Roman");
        private readonly Brush defaultTextForeground = Brushes.Black;

        private readonly CommandRegistry registry;

        /// <summary>
        /// Template part PART_Container, whose Child is what is displayed. OnApplyTemplate must
        /// have run before UpdatePage or ClearContent use it.
        /// </summary>
        private Decorator container;

        /// <summary>
        /// Zero-based index of the displayed page, shown one-based in CurrentPageText.
        /// </summary>
        private int currentPageNumber;

        /// <summary>
        /// A new instance is created on each UpdatePage call that has a page element, so the zoom
        /// and text commands act on the most recent one.
        /// </summary>
        private GiftPositionControl giftPositionControl;

        private Grid gridContainer;

        #endregion Fields 

        #region Constructors (2) 
        static GiftPreviewCompositionControl()
        {
            // Registers the visibility property with a Visible default and points the default
            // style key at this type. The theme style for this class therefore supplies the
            // template whose PART_ elements are read in OnApplyTemplate.
            OperationsOnPhotoVisiblityProperty = DependencyProperty.Register("OperationsOnPhotoVisiblity", typeof(Visibility), typeof(GiftPreviewCompositionControl), new PropertyMetadata(Visibility.Visible));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GiftPreviewCompositionControl), new FrameworkPropertyMetadata(typeof(GiftPreviewCompositionControl)));
        }
        public GiftPreviewCompositionControl(OrderLine orderLine)
            : base(orderLine)
        {
            // Binds the five command names to the private handlers of the same names.
            registry = new CommandRegistry(this);

            registry.Register("IncrementZoom", IncrementZoom);
            registry.Register("DecrementZoom", DecrementZoom);
            registry.Register("ResetZoom", ResetZoom);
            registry.Register("AddText", AddText);
            registry.Register("EditText", EditText);
        }
        public Visibility OperationsOnPhotoVisiblity
        {
            get { return (Visibility)GetValue(OperationsOnPhotoVisiblityProperty); }
            set { SetValue(OperationsOnPhotoVisiblityProperty, value); }
        }
        #endregion Constructors 

        #region Properties (1) 

        #endregion Properties 

        #region Methods (28) 

        // Public Methods (10) 

        public override int GetCurrentFlexyPage()
        {
            return currentPageNumber;
        }

        public override OrderPage GetCurrentOrderPage()
        {
            // Indexes the preview page items directly, so it needs at least one item and a current
            // index inside the list.
            OrderPageItem pageItem = pageItems[currentPageNumber];
            return pageItem.Page;
        }

        public override void MoveToFirstPage()
        {
            UpdatePage(0);
        }

        public override void MoveToLastPage()
        {
            // Uses the page item count. With no items the index is -1, which UpdatePage rejects as
            // out of range, so the display stays unchanged.
            UpdatePage(pageItems.Count - 1);
        }

        public override void MoveToNextPage()
        {
            // There is no bounds check here because UpdatePage returns early for an index past the
            // end. With 3 pages shown at index 2, this calls UpdatePage(3), which returns and
            // leaves currentPageNumber at 2.
            UpdatePage(currentPageNumber + 1);
        }

        public override void MoveToPreviousPage()
        {
            UpdatePage(currentPageNumber - 1);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // These are hard casts. A part of another type throws InvalidCastException, while a
            // missing part leaves the field null.
            this.container = (Decorator)GetTemplateChild("PART_Container");
            this.gridContainer = (Grid)GetTemplateChild("PART_GridContainer");
        }

        // Protected Methods (4) 

        protected override void ClearContent()
        {
            // Drops the displayed page so it is no longer held by the container when the base
            // class unloads.
            this.container.Child = null;

        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Refreshes the page counter after the base load has built the page items and shown
            // page 0.
            UpdateCurrentPageText();

        }

        protected override void OnPagePrepared(OrderPageItem pageItem, Dictionary<string, ImageSource> images)
        {
            // The item's cache is cleared and the newly prepared images are attached before any
            // redraw.
            pageItem.DeleteCache();
            pageItem.Images = images;

            FrameworkElement element = pageItem.Element;
            // Only the page currently shown is redrawn, and other pages use their images when
            // navigated to. This is how a page that first showed the loading element gets
            // replaced.
            int indexOf = this.pageItems.IndexOf(pageItem);
            if (indexOf == this.currentPageNumber)
                this.UpdatePage(indexOf);
        }

        protected override void UpdatePage(int pageNumber)
        {
            // Without a navigator nothing changes, not even currentPageNumber.
            ViewNavigator<OrderViewState> nav = NavigationUtils
                .GetViewNavigator<OrderViewState>(this, null);

            if (nav == null)
                return;

            Size pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);
            Size controlSize = new Size(this.ActualWidth, this.ActualHeight);
            // SizeUtils.GetInnerSize derives this from the product's page size and the control's
            // actual size. Both the rendered Flexy page and the page item element get this size.
            Size pageEffectiveSize = Base.SizeUtils.GetInnerSize(pageSize, controlSize);

            FrameworkElement element = null;

            // Non-empty composition XML takes precedence, and the page is rendered from the Flexy
            // composition instead of the prepared page items.
            if (!string.IsNullOrEmpty(orderLine.FlexyCompositionXml))
            {
                FlexyComposition composition = orderLine.GetFlexyComposition();
                // An out-of-range index returns without changing anything, so navigating past
                // either end does nothing.
                if (pageNumber >= 0 && pageNumber < composition.Pages.Count)
                {
                    FlexyPage page = composition.Pages[pageNumber];

                    using (var tempCtx = new TemporaryContext())
                    {
                        string targetPath = tempCtx.GetFile().FullName;
                        Size contentSize = new Size(page.Width, page.Height);
                        element =
                            page.RenderToPreviewElement(pageEffectiveSize);
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (pageNumber >= 0 && pageNumber < this.pageItems.Count)
                {
                    OrderPageItem pageItem = this.pageItems[pageNumber];
                    // The view state's current image reference is set to this page's before
                    // drawing, even when only the loading element can be shown.
                    nav.ViewState.CurrentGadgetPreviewCompositionFlexyImageRefId = pageItem.Page.OneImageFlexyImageRefId;
                    this.currentPageNumber = pageNumber;

                    // Until the preparer has produced this page, a loading element fills the
                    // container and element stays null, so the photo handling below is skipped.
                    // OnPagePrepared calls UpdatePage again once the page is ready.
                    if (pageItem.CachedElement == null)
                    {
                        this.container.Child = this.GetLoadingPageElement();
                    }
                    else
                    {
                        // Each call builds a new control from the page item, with the item itself
                        // as data context.
                        element = pageItem.CreateControl();
                        element.DataContext = pageItem;

                        Canvas.SetTop(element, 0);
                        Canvas.SetLeft(element, 0);
                        element.Width = pageEffectiveSize.Width;
                        element.Height = pageEffectiveSize.Height;
                    }

                }
                else
                {
                    return;
                }
            }

            // Zero depth with a 20-unit blur gives a black glow on all sides instead of an offset
            // shadow. It is applied to whatever the container shows at the end.
            DropShadowEffect shadow = new DropShadowEffect();
            shadow.ShadowDepth = 0;
            shadow.BlurRadius = 20;
            shadow.Color = Colors.Black;

            if (element != null)
            {

                // The page element receives no mouse input. It is placed in the container only
                // when no photo is found below, and otherwise the position control takes its
                // place.
                element.IsHitTestVisible = false;


                giftPositionControl = new GiftPositionControl();

                BitmapSource userImage = null;
                OrderLineImage image = orderLine.GetImageByPagePosition(pageNumber);
                
                // The photo is matched first by the order-line image at this page position.
                PhotoItem photoItem =
                    nav.ViewState.PhotoLoader.Items.OfType<PhotoItem>().FirstOrDefault(
                        x => x.OrderLineImage == image);

                if (photoItem == null)
                {
                    // As a fallback, SingleOrDefault picks the one loaded photo that has any
                    // order-line image. None gives null, and more than one throws
                    // InvalidOperationException.
                    photoItem =
                        nav.ViewState.PhotoLoader.Items.OfType<PhotoItem>().SingleOrDefault(
                            x => x.OrderLineImage != null);
                }

                if (photoItem == null)
                {
                    // No photo is available for this page, so the page is shown without the
                    // position control.
                    this.container.Child = element;
                    element.Effect = shadow;
                    this.currentPageNumber = pageNumber;
                    this.UpdateCurrentPageText();
                    return;
                }

                // For an IsNoImage photo, the photo operations are hidden and shadow becomes null,
                // which clears the container child's effect at the end of this method.
                if (photoItem.IsNoImage)
                {
                    this.OperationsOnPhotoVisiblity = Visibility.Collapsed;
                    shadow = null;
                }

                // The large thumbnail is generated before the Tiny image is taken as the user
                // image for the position control.
                photoItem.CreateLargeThumbnail = true;
                photoItem.GenerateLargeThumbnail();

                userImage = photoItem.Tiny;

                // On every change, the crop rectangle is converted from percentages back to photo
                // pixels and pushed to the order-line image. For example, X = 25 on a
                // 4000-pixel-wide photo becomes 1000.
                this.giftPositionControl.Changed += (sender, e) =>
                                  {
                                      Rect r = this.giftPositionControl.GetCropRectInPerc();
                                      Rect br = new Rect();
                                      br.X = r.X * photoItem.PixelSize.Width / 100;
                                      br.Y = r.Y * photoItem.PixelSize.Height / 100;
                                      br.Width = r.Width * photoItem.PixelSize.Width / 100;
                                      br.Height = r.Height * photoItem.PixelSize.Height / 100;
                                      photoItem.CropRect = br;
                                      photoItem.UpdateOrderLineImage();
                                  };

                // Converts the stored pixel crop to percentages for the control, the inverse of
                // the Changed handler. A CropRect.X of 1000 on a 4000-pixel width gives 25.
                Rect cropRectInPerc = new Rect();
                cropRectInPerc.X = photoItem.CropRect.X * 100 /
                                   photoItem.PixelSize.Width;
                cropRectInPerc.Y = photoItem.CropRect.Y * 100 /
                                   photoItem.PixelSize.Height;
                cropRectInPerc.Width = photoItem.CropRect.Width * 100 /
                                       photoItem.PixelSize.Width;
                cropRectInPerc.Height = photoItem.CropRect.Height * 100 /
                                        photoItem.PixelSize.Height;
                
                // Initialization waits for Loaded, which fires only after the control is placed in
                // the container below, that is, once it is in the visual tree.
                this.giftPositionControl.Loaded += (sender, e) =>
                {
                    GiftPositionData data = orderLine.Product.GetGiftPositionData(orderLine, pageNumber);

                    // For IsNoImage, the user image is replaced by a transparent bitmap with the
                    // same pixel width and height, made by WindowsUtils.ConvertToBitmapSource.
                    if (photoItem.IsNoImage)
                    {
                        Border bd = new Border();
                        bd.Width = userImage.PixelWidth;
                        bd.Height = userImage.PixelHeight;
                        bd.Background = Brushes.Transparent;
                        userImage = Base.WindowsUtils.ConvertToBitmapSource(bd, 72, 72);
                    }

                    this.giftPositionControl.Initialize(data.BackgroundImage, userImage, cropRectInPerc,
                                  data.HolePositionBasedOnBackgroundImage,
                                  data.ImageMaskImage, data.OverlayImage,
                                  data.TextControlPositionBasedOnBackgroundImage);

                    // Texts stored on the photo item are loaded into the text area at that area's
                    // current width and height.
                    EditImageTextControl textControl = this.giftPositionControl.GetTextControl();
                    textControl.LoadTexts(photoItem, textControl.Width, textControl.Height);

                    // The pending text is queued through dispatcherViewManager instead of being
                    // added inline, so it is added after this handler's initialization and text
                    // loading have finished.
                    this.dispatcherViewManager.BeginInvoke(() =>
                    {
                        this.AddGalvorioTextToAdd();
                    });
                };
                

                // Placing the control here is what triggers its Loaded handler above.
                this.container.Child = this.giftPositionControl;
            }

            // This is reached for the loading element, the bare page element and the position
            // control alike, so the index moves even when only the loading element is shown.
            this.currentPageNumber = pageNumber;

            // Applies the shadow, or clears it when shadow is null, on whatever the container now
            // shows.
            if(container.Child != null)
            container.Child.Effect = shadow;

            this.UpdateCurrentPageText();
        }

        // Private Methods (14) 

        private void AddGalvorioTextToAdd()
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils
                    .GetViewNavigator<OrderViewState>(this, null);
            // Adds a text that the view state holds pending, at most once. It gets the default
            // foreground and font, is saved and selected, and the pending value is then cleared so
            // a later redraw does not add it again.
            if (Base.StringUtils.IsNullOrEmpty(nav.ViewState.GalvorioTextToAdd))
                return;

            EditImageTextControl textControl = this.giftPositionControl.GetTextControl();

            ImageTextControl txt = new ImageTextControl();
            txt.Foreground = defaultTextForeground;
            txt.FontFamily = this.GetDefaultTextFontFamily();
            txt.Text = nav.ViewState.GalvorioTextToAdd;

            textControl.Add(txt);
            textControl.SaveToTexts();
            textControl.Select(txt);

            nav.ViewState.GalvorioTextToAdd = null;
        }
        /// <summary>
        /// Clears the current selection and opens the text dialog with no existing text, which
        /// means adding mode. Nothing happens if the position control has no text control.
        /// </summary>
        private void AddText()
        {
            EditImageTextControl textControl = this.giftPositionControl.GetTextControl();
            if (textControl != null)
            {
                textControl.Unselect();

                this.UpdateImageTextControl(textControl, null);
            }

        }

        private void DecrementZoom()
        {
            this.giftPositionControl.ZoomOut();
        }

        /// <summary>
        /// The selected text is read before the selection is cleared. With nothing selected no
        /// dialog opens, and after editing the dialog callback selects the text again.
        /// </summary>
        private void EditText()
        {
            EditImageTextControl textControl = this.giftPositionControl.GetTextControl();
            ImageTextControl ima = textControl.GetSelectedElement();
            textControl.Unselect();

            if (ima != null)
            {
                this.UpdateImageTextControl(textControl, ima);
            }

        }

        private FontFamily GetDefaultTextFontFamily()
        {
            // Galvorio systems use an embedded font; all others use Times New Roman.
            if (WindowsApp.DiLandApp.Core.SystemSettings.IsGalvorio)
                return new FontFamily(new Uri("pack://application:,,,/ValnoRa.DiLand.OrderCreation;component/Fonts/#FrutigerNextLT"), "FrutigerNextLT");
            
            return this.defaultTextFontFamily;
        }

        /// <summary>
        /// Fills the container while a page item is still being prepared. It is an empty grid when
        /// SystemSettings.IsGalvorio is set, and otherwise localized light-gray text scaled by a
        /// Viewbox to the available space.
        /// </summary>
        private FrameworkElement GetLoadingPageElement()
        {
            if (WindowsApp.DiLandApp.Core.SystemSettings.IsGalvorio)
            {
                return new Grid();
            }
            else
            {
                return new Viewbox()
                {
                    Child = new TextBlock()
                    {
                        Text = LocManager.GetString("S_Texts_LoadingElement"),
                        Foreground = Brushes.LightGray
                    }
                };
            }
        }

        private void IncrementZoom()
        {
            this.giftPositionControl.ZoomIn();
        }

        private void ResetZoom()
        {
            this.giftPositionControl.Reset();
        }

        /// <summary>
        /// The localized counter gets the one-based current page and the total. The total is the
        /// composition's page count when Flexy XML is present, and otherwise the pages included in
        /// the preview, the same filter LoadPagesItems uses. For example, index 0 of 4 pages passes
        /// 1 and 4.
        /// </summary>
        private void UpdateCurrentPageText()
        {
            if (!string.IsNullOrEmpty(orderLine.FlexyCompositionXml))
            {
                FlexyComposition composition = orderLine.GetFlexyComposition();

                this.CurrentPageText = LocManager.GetString(
                    "S_Views_EasyPrintViewPagesControl_CurrentPages"
                    , this.currentPageNumber + 1,
                    composition.Pages.Count);
            }
            else
            {
                int pagesCount = orderLine.GetSortedPages().Where(x => x.IncludeInPreview).Count();

                this.CurrentPageText = LocManager.GetString(
                    "S_Views_EasyPrintViewPagesControl_CurrentPages"
                    , this.currentPageNumber + 1,
                    pagesCount);
            }
        }

        /// <summary>
        /// Opens the text dialog for a new text when txt is null, or for editing txt otherwise. The
        /// model starts from the default foreground and font, and an existing text's own properties
        /// then override them.
        /// </summary>
        private void UpdateImageTextControl(EditImageTextControl textControl, ImageTextControl txt)
        {
            bool isAdding = txt == null;

            ViewNavigator<OrderViewState> nav = NavigationUtils
                   .GetViewNavigator<OrderViewState>(this, null);

            List<FontFamily> fonts = WindowsApp.DiLandApp.Core.GetFontFamilies(nav.ViewState.Product);
            EditTextProcessView model = new EditTextProcessView(fonts);

            model.SelectedForeground = this.defaultTextForeground;
            model.SelectedFontFamily = defaultTextFontFamily;

            // The font actually preselected is the system-dependent default from
            // GetDefaultTextFontFamily.
            model.SelectedFontFamily = this.GetDefaultTextFontFamily();

            if (txt != null)
            {
                model.SelectedText = txt.Text;
                model.SelectedForeground = txt.Foreground;
                model.SelectedFontFamily = txt.FontFamily;
                model.SelectedFontWeight = txt.FontWeight;
                model.SelectedFontStyle = txt.FontStyle;
            }

            // The callback copies the dialog's choices onto the text. An empty result changes
            // nothing, so an edited text keeps its old content.
            ViewUtils.OpenDialog(this, "S_Views_EditPhotos_Text", model, () =>
            {
                try
                {
                    if (string.IsNullOrEmpty(model.SelectedText))
                    {
                        return;
                    }

                    if (isAdding)
                        txt = new ImageTextControl();

                    txt.Foreground = model.SelectedForeground;
                    txt.FontFamily = model.SelectedFontFamily;
                    txt.FontWeight = model.SelectedFontWeight;
                    txt.FontStyle = model.SelectedFontStyle;
                    txt.Text = model.SelectedText;

                    // A new text is added to the control, and an existing one has ShrinkWidth
                    // called instead.
                    if (isAdding)
                        textControl.Add(txt);
                    else
                        txt.ShrinkWidth();

                    // The texts are saved back after every change, and the changed text is left
                    // selected.
                    textControl.SaveToTexts();
                    textControl.Select(txt);
                }
                catch (Exception ex)
                {
                    // Any failure while applying is logged and swallowed, so the callback does not
                    // throw.
                    Base.Logging.LogManager.GenericLogger.Error(ex);
                }
            });
        }

        #endregion Methods 
    }
}
