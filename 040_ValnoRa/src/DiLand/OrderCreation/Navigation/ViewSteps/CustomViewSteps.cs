/*
 * Wizard steps for order creation that all read and write the shared ViewNavigator.ViewState. Two
 * display steps pick between the composition editor and the preview composition view. Three job
 * steps move product choices between the view state and the current order line: one loads them
 * from a line, one writes them back and rebuilds the pages, and one clears them. The last step
 * checks every line's images against their original files and stops the flow with an exception if
 * one is missing. The load and write steps copy many of the same fields in opposite directions, so
 * a field added to one direction is not carried the other way unless it is added there too.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.DiLand.Library;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.ZenmeNix.Flexy;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.WindowsApp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using ValnoRa.Base;
    using ValnoRa.Base.Configuration;
    using DevExpress.Xpo;
    using System.IO;
    using ValnoRa.Base.IO;
    using System.Xml.Linq;
    using System.Windows.Media;

    /// <summary>
    /// Editor step whose content depends on whether the current order line already holds flexy
    /// composition XML.
    /// </summary>
    internal class FlexyCompositionEditorViewStep : OrderViewStep
    {
        public FlexyCompositionEditorViewStep()
        {
            // The button bar shows only when the preview composition view setting is off. The
            // header bar is always hidden.
            DisplayButtonBar = false;
            if (DiLandApp.Core.SystemSettings.DisplayPreviewCompositionView == false)
            {
                DisplayButtonBar = true;
            }
            DisplayHeaderBar = false;
        }

        public override void PassThrough()
        {
            base.PassThrough();
            // Step number 4 and this description key are the same ones PreviewCompositionViewStep
            // sets, so both steps report the same stage of the wizard.
            ViewNavigator.ViewState.StepNumber = 4;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_personalizzazioneOrdine";
        }

        protected override FrameworkElement GetOrderContent()
        {
            OrderLine orderLine = ViewNavigator.ViewState.GetCurrentOrderLine();
            // A line that exists but has no composition XML yet gets the preview view instead.
            // When there is no current line at all, control falls through to the editor.
            if (orderLine != null && string.IsNullOrEmpty(orderLine.FlexyCompositionXml))
            {
                return new PreviewCompositionView();
            }

            return new FlexyCompositionEditorView();
        }
    }

    internal class PreviewCompositionViewStep : OrderViewStep
    {
        public PreviewCompositionViewStep()
        {
            // The title resource key is chosen by the IsLanrenex setting. The button rule below is
            // checked separately, so both can apply together.
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                Title = "S_Lanrenex_Views_EditPages_Title";
            }
            else
            {
                Title = "S_Views_EditPages_Title";
            }
            // On AlviVik without an order summary, the next-view button is hidden on this step.
            if (DiLandApp.Core.SystemSettings.IsAlviVik && !DiLandApp.Core.Settings.DisplayOrderSummary)
            {
                ForceHideActivateNextViewButton = true;
            }
        }

        public override bool HasLongInitialization
        {
            get
            {
                // Returns true unconditionally, so this step always reports a long initialization
                // to the navigation code that reads it.
                return true;
            }
        }

        public override void PassThrough()
        {
            base.PassThrough();
            ViewNavigator.ViewState.StepNumber = 4;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_personalizzazioneOrdine";
        }

        protected override bool Display()
        {
            // Texture-only selection skips this step before the product is looked at.
            if (ViewNavigator.ViewState.SelectTextureOnly)
            {
                return false;
            }

            Product product = ViewNavigator.ViewState.Product;
            // A product that turns preview off hides the step even if it is a composition. A null
            // product also hides it because of the final check. Example: a composition product
            // with DisplayPreviewComposition true is shown, and the same product with it false is
            // not.
            if (product != null && product.DisplayPreviewComposition == false)
                return false;
            return product != null && product.IsComposition;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new PreviewCompositionView();
        }
    }

    /// <summary>
    /// Copies the stored choices of one order line into the view state so its wizard can be
    /// reopened on that line.
    /// </summary>
    internal class LoadOrderLineViewStateParamsViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// Key of the line to load. Null means the view state's current line is used.
        /// </summary>
        private readonly object orderLineKey;
        public LoadOrderLineViewStateParamsViewStep(object orderLineKey = null)
        {
            this.orderLineKey = orderLineKey;
        }
        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            OrderLine orderLine;

            //if line key is null, we need to get current OrderLine
            if (this.orderLineKey != null)
            {
                // Looks the line up in the view state's XPO unit of work. If no object matches the
                // key, orderLine is null and the view state is left untouched.
                orderLine = viewState.UnitOfWork.GetObjectByKey<OrderLine>(this.orderLineKey);
            }
            else
            {
                orderLine = viewState.GetCurrentOrderLine();
            }

            if (orderLine != null)
            {
                // Points the view state at this line. The product is stored both as the selected
                // product and as the product filter.
                viewState.CurrentOrderLineGuid = orderLine.CurrentOrderLineGuid;
                viewState.Product = orderLine.Product;
                viewState.FilterByProduct = orderLine.Product;
                viewState.FilterByPaperType = orderLine.PaperType;
                viewState.PhotoAlbumCover = orderLine.PhotoAlbumCover;
                viewState.PhotoAlbumBackground = orderLine.PhotoAlbumBackground;
                viewState.CalmelioGraphics = orderLine.CalmelioGraphics;
                viewState.ProductBackground = orderLine.DefaultBackground;
                viewState.ProductCoverBackground = orderLine.DefaultCoverBackground;
                viewState.PhotoBookTitle = orderLine.PhotoBookTitle;
                viewState.ProductSingleText = orderLine.ProductSingleText;
                viewState.ProductColor = orderLine.Color;
                viewState.ProductSize = orderLine.Size;
                viewState.ProductCover = orderLine.Cover;
                viewState.EasyPrintColor = orderLine.EasyPrintColor;
                viewState.EasyPrintPaper = orderLine.EasyPrintPaper;
                viewState.EasyPrintGraphics = orderLine.EasyPrintGraphics;
                viewState.EasyPrintSize = orderLine.EasyPrintSize;
                // The passport parameters are stored on the line as a string and parsed back into
                // Props. When the line has none, the view state keeps its previous value rather
                // than being cleared.
                if (orderLine.InternationalPassportPhotosParams != null)
                {
                    viewState.InternationalPassportPhotosParams = Props.Parse(orderLine.InternationalPassportPhotosParams);
                }

                viewState.MultiPageGadgetTheme = orderLine.MultiPageGadgetTheme;
                viewState.ShippingMethod = orderLine.ShippingMethod;
                viewState.QuickBookTheme = orderLine.QuickBookTheme;

                viewState.QuickBookNumberOfPages = orderLine.QuickBookNumberOfPages;
                // With a null reader the view state keeps whatever flexy theme and graphic it
                // already held.
                DalvoVikReader reader = DiLandRepository.Current.DalvoVik;
                // The flexy theme and graphic are looked up by their stored IDs, and only when the
                // reader is available.
                if (reader != null)
                {
                    viewState.LanrenexFlexyTheme = reader.GetFlexyThemeByID(orderLine.LanrenexFlexyThemeID);
                    viewState.LanrenexFlexyGraphic = reader.GetFlexyGraphicByID(orderLine.LanrenexFlexyGraphicID);
                }

                viewState.CalendarRegion = orderLine.CalendarRegion;
                viewState.CalendarMonth = orderLine.CalendarMonth;
                viewState.CalendarYear = orderLine.CalendarYear;
                viewState.CalendarStyleId = orderLine.CalendarStyleId;
                viewState.CalendarMonthStyleId = orderLine.CalendarMonthStyleId;

                viewState.ProductCulture = orderLine.ProductCulture;

                // Some fields that PreparePagesViewStep writes are not read back here: the
                // non-flexy Lanrenex theme and graphic IDs, the ID photo card graphic, and the
                // Pictureplix style and format.
                viewState.CompositionCreationMode = orderLine.CompositionCreationMode;
            }
        }
    }

    /// <summary>
    /// Writes the view state's choices onto the current line and rebuilds its pages, keeping each
    /// old page's quantity and cut parameters. It then fills in missing backgrounds and applies
    /// theme styling to the flexy composition, and commits the unit of work.
    /// </summary>
    internal class PreparePagesViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// When true, the step is hidden once the current line already has pages.
        /// </summary>
        private bool skipIfPagesAlreadyExist;

        public PreparePagesViewStep()
            : this(false)
        {
        }
        public PreparePagesViewStep(bool skipIfPagesAlreadyExists)
        {
            skipIfPagesAlreadyExist = skipIfPagesAlreadyExists;
        }

        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            // With the flag off, the step shows whenever a product is selected.
            if (this.skipIfPagesAlreadyExist == false)
                return viewState.Product != null;

            //pages already exist?
            OrderLine orderLine = viewState.GetCurrentOrderLine();
            // With the flag on, the product is not checked. Example: a current line with 12 pages
            // gives false, while a line with none, or no current line, gives true.
            int pagesCount = orderLine != null ? orderLine.Pages.Count : 0;
            bool pagesAlreadyExist = skipIfPagesAlreadyExist && pagesCount > 0;
            return !pagesAlreadyExist;
        }

        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            Order order = viewState.Order;

            var uow = viewState.UnitOfWork;

            // Commit still runs at the end when there is no current line, saving whatever the unit
            // of work already holds.
            OrderLine orderLine = viewState.GetCurrentOrderLine();
            if (orderLine != null)
            {
                //reload complete product object (necessary for PrintingParameter collection)
                if (viewState.Product != null)
                    viewState.Product.Reload();

                orderLine.PhotoAlbumCover = viewState.PhotoAlbumCover;
                orderLine.PhotoAlbumBackground = viewState.PhotoAlbumBackground;
                orderLine.CalmelioGraphics = viewState.CalmelioGraphics;
                orderLine.DefaultBackground = viewState.ProductBackground;
                orderLine.DefaultCoverBackground = viewState.ProductCoverBackground;
                orderLine.PhotoBookTitle = viewState.PhotoBookTitle;
                orderLine.ProductSingleText = viewState.ProductSingleText;
                orderLine.Color = viewState.ProductColor;
                orderLine.Size = viewState.ProductSize;
                orderLine.Cover = viewState.ProductCover;
                orderLine.EasyPrintColor = viewState.EasyPrintColor;
                orderLine.EasyPrintPaper = viewState.EasyPrintPaper;
                orderLine.EasyPrintGraphics = viewState.EasyPrintGraphics;
                orderLine.EasyPrintSize = viewState.EasyPrintSize;
                // The extra unit price is the sum of the paper and graphics surcharges. Example:
                // 0.10 + 0.05 gives 0.15.
                orderLine.AdditionalUnitPrice = viewState.EasyPrintPaperAdditionalUnitPrice + viewState.EasyPrintGraphicsAdditionalUnitPrice;
                orderLine.InternationalPassportPhotosParams = viewState.InternationalPassportPhotosParams != null
                                                                  ? viewState.InternationalPassportPhotosParams.ToString()
                                                                  : null;

                orderLine.MultiPageGadgetTheme = viewState.MultiPageGadgetTheme;
                orderLine.ShippingMethod = viewState.ShippingMethod;
                orderLine.QuickBookTheme = viewState.QuickBookTheme;
                orderLine.IDPhotoCardGraphic = viewState.IDPhotoCardGraphic;
                orderLine.QuickBookNumberOfPages = viewState.QuickBookNumberOfPages;

                // A missing theme or graphic is stored as ID 0, and the load step passes that 0 to
                // the reader's lookups.
                orderLine.LanrenexThemeID = viewState.LanrenexTheme != null ? viewState.LanrenexTheme.ThemeID : 0;
                orderLine.LanrenexGraphicID = viewState.LanrenexGraphic != null ? viewState.LanrenexGraphic.GraphicID : 0;
                orderLine.LanrenexFlexyThemeID = viewState.LanrenexFlexyTheme != null ? viewState.LanrenexFlexyTheme.ThemeID : 0;
                orderLine.LanrenexFlexyGraphicID = viewState.LanrenexFlexyGraphic != null ? viewState.LanrenexFlexyGraphic.GraphicID : 0;

                // With no product culture chosen, the view state's language is stored instead, and
                // the check below uses that value.
                orderLine.ProductCulture = viewState.ProductCulture ?? viewState.Language;

                orderLine.CompositionCreationMode = viewState.CompositionCreationMode;

                orderLine.CalendarRegion = viewState.CalendarRegion;
                orderLine.CalendarMonth = viewState.CalendarMonth;
                orderLine.CalendarYear = viewState.CalendarYear;
                orderLine.CalendarStyleId = viewState.CalendarStyleId;
                orderLine.CalendarMonthStyleId = viewState.CalendarMonthStyleId;

                orderLine.PictureplixProductStyle = viewState.PictureplixProductStyle;
                orderLine.PictureplixProductFormat = viewState.PictureplixProductFormat;

                if (orderLine.ProductCulture.Equals("he"))
                {
                    // For culture "he", the copied calendar month and year are overwritten with
                    // month 9 of the current year.
                    orderLine.CalendarMonth = 9;
                    orderLine.CalendarYear = DateTime.Today.Year;
                }


                // Old pages are deleted before CreatePages runs. These maps carry data over from
                // them: quantity keyed by flexy image ref id, and cut parameters keyed by page
                // position.
                var oneImageRefIdToQuantitype = new Dictionary<string, int>();
                var alvovexCutParametersObjectByPageIndices = new Dictionary<int, OrderPage.AlvovexCutParametersObject>();

                int pageIndex = 0;
                if (orderLine.Pages.Count > 0)
                {
                    // Pages removed from the XPO collection are now deleted as objects too, not
                    // just detached from the line.
                    orderLine.Pages.DeleteObjectOnRemove = true;
                    pageIndex = 0;
                    // A ToList snapshot is iterated because each page is removed from the
                    // collection inside the loop.
                    foreach (OrderPage page in orderLine.Pages.ToList())
                    {
                        if (page.OneImageFlexyImageRefId.HasContent())
                        {
                            // If two old pages share a ref id, the later page's quantity wins.
                            oneImageRefIdToQuantitype[page.OneImageFlexyImageRefId] = page.Quantity;
                        }

                        alvovexCutParametersObjectByPageIndices[pageIndex] = page.AlvovexCutParameters;
                        pageIndex++;

                        orderLine.Pages.Remove(page);
                    }

                    // The line is marked as having no created pages before CreatePages runs.
                    orderLine.pagesCreated = false;
                }

                orderLine.CreatePages(viewState.NumberOfPages, viewState.SelectedLayout, viewState.CompositionPreparationMode);

                pageIndex = 0;
                // Quantities come back by ref id match, and cut parameters by position. Example: 3
                // old pages and 5 new ones means new pages 0 to 2 get the old parameters and pages
                // 3 and 4 keep what CreatePages gave them.
                foreach (OrderPage page in orderLine.Pages.ToList())
                {
                    if (page.OneImageFlexyImageRefId.HasContent() &&
                        oneImageRefIdToQuantitype.ContainsKey(page.OneImageFlexyImageRefId))
                    {
                        page.Quantity = oneImageRefIdToQuantitype[page.OneImageFlexyImageRefId];
                    }
                    if (alvovexCutParametersObjectByPageIndices.ContainsKey(pageIndex))
                    {
                        page.UpdateAlvovexCutParametersFromObj(alvovexCutParametersObjectByPageIndices[pageIndex]);
                    }
                    pageIndex++;
                }
                #region flexy
                
                QuickBookTheme qbTheme = orderLine.QuickBookTheme;

                // The first order page gets the cover background when one is set. After this loop
                // isFirstPage is false whenever the line has at least one page, and that affects
                // the flexy loop below.
                bool isFirstPage = true;
                foreach (OrderPage page in orderLine.Pages)
                {
                    // Only pages without a background are filled. The background graphic is stored
                    // on the page as a XAML string.
                    if (string.IsNullOrEmpty(page.Background))
                    {
                        ProductBackground background = viewState.ProductBackground;
                        if (isFirstPage && viewState.ProductCoverBackground != null)
                        {
                            background = viewState.ProductCoverBackground;
                        }

                        if (background != null)
                        {
                            page.Background = XamlUtils.ConvertObjectToString(background.GetGraphic());
                        }
                    }

                    isFirstPage = false;
                }

                if (!string.IsNullOrEmpty(orderLine.FlexyCompositionXml))
                {
                    List<ProductBackground> productBackgrounds = new List<ProductBackground>();
                    // Background pool: every ProductBackground under the theme's presentation
                    // category when the theme uses all backgrounds, otherwise just the single
                    // product background, which may be null.
                    if (viewState.QuickBookTheme != null && viewState.QuickBookTheme.BackgroundMode == QuickBookThemeBackgroundMode.UseAllBackgrounds)
                    {
                        productBackgrounds.AddRange(viewState.QuickBookTheme.BackgroundPresentationCategory.GetAllChildrenByType<ProductBackground>(false));
                    }
                    else
                    {
                        productBackgrounds.Add(viewState.ProductBackground);
                    }

                    int productBackgroundIndex = 0;
                    FlexyComposition flexyComposition = orderLine.GetFlexyComposition();
                    foreach (FlexyPage flexyPage in flexyComposition.Pages)
                    {
                        // Dummy pages and pages that already have a background are skipped and do
                        // not advance the pool index.
                        if (flexyPage.IsDummy == false && flexyPage.Background == null)
                        {
                            // Backgrounds are handed out round-robin. Example: with 3 in the pool,
                            // qualifying pages get indexes 0, 1, 2, 0, 1 and so on.
                            var background = productBackgrounds[productBackgroundIndex];
                            productBackgroundIndex++;
                            if (productBackgroundIndex == productBackgrounds.Count)
                            {
                                productBackgroundIndex = 0;
                            }
                            // The cover override applies here only if the order-page loop ran over
                            // no pages. Otherwise isFirstPage is already false.
                            if (isFirstPage && viewState.ProductCoverBackground != null)
                            {
                                background = viewState.ProductCoverBackground;
                            }

                            if (background != null)
                            {
                                flexyPage.Background = background.ToFlexyPageItem(flexyPage);
                            }
                            else
                            {
                                // Without any background, the page gets a plain white rectangle.
                                flexyPage.Background = new FlexyRectangle(flexyPage, null) { Background = Brushes.White };
                            }

                            // Image-as-background mode sets the composition's defaults to black
                            // text, white borders and shadow 10, and pushes the default font and
                            // text color onto this page's texts. The theme block below can
                            // overwrite these defaults.
                            if (viewState.UseImagesAsBackgrounds)
                            {
                                flexyPage.SetFirstImageAsBackground();

                                flexyComposition.DefaultTextForeground = Brushes.Black;
                                flexyComposition.DefaultImageBorderBrush = Brushes.White;
                                flexyComposition.DefaultShadowDepth = 10;

                                foreach(FlexyText flexyText in flexyPage.Items.OfType<FlexyText>())
                                {
                                    flexyText.FontFamily = flexyComposition.DefaultFontFamily;
                                    flexyText.Foreground = flexyComposition.DefaultTextForeground;
                                }

                                flexyPage.ApplyDefaultParametersOnPageItems();
                            }

                            if (qbTheme != null)
                            {//page style
                                // The composition defaults are reassigned on every styled page, so
                                // after the loop they hold the values from the last page styled.
                                flexyComposition.DefaultFontFamily = new FontFamily(qbTheme.FontName);
                                if (background != null)
                                {
                                    // The text and border brushes come from the background, with
                                    // white as the fallback argument. Without a background they
                                    // are black text and white borders.
                                    flexyComposition.DefaultTextForeground = background.GetTextBrush(Brushes.White);
                                    flexyComposition.DefaultImageBorderBrush = background.GetBorderBrush(Brushes.White);
                                }
                                else
                                {
                                    flexyComposition.DefaultTextForeground = Brushes.Black;
                                    flexyComposition.DefaultImageBorderBrush = Brushes.White;
                                }

                                flexyComposition.DefaultImageBorderThickness = new Thickness(qbTheme.BorderWidth);
                                // The theme's Shadow flag maps to a depth of 10 or 0.
                                flexyComposition.DefaultShadowDepth = qbTheme.Shadow ? 10 : 0;

                                foreach (FlexyImage image in flexyPage.Items.OfType<FlexyImage>())
                                {
                                    image.BorderThickness = flexyComposition.DefaultImageBorderThickness;
                                    image.BorderBrush = flexyComposition.DefaultImageBorderBrush;
                                }

                                foreach (FlexyText text in flexyPage.Items.OfType<FlexyText>())
                                {
                                    // Texts with a custom font family keep their font but still
                                    // receive the theme color, unless the rule below blocks it.
                                    if (!text.UseCustomFontFamily)
                                    {
                                        text.FontFamily = flexyComposition.DefaultFontFamily;
                                    }
                                    if (!(text.IDPhotoCardGraphicFrameName.HasContent()))
                                    {
                                        //Nel caso in cui avessimo un'immagine come background del testo,
                                        //impediamo di cambiarne il colore tramite il tema in quanto saremmo sicuri che la grafica non lo permette.
                                        text.Foreground = flexyComposition.DefaultTextForeground;
                                    }
                                }

                                flexyPage.ApplyDefaultParametersOnPageItems();
                            }

                            isFirstPage = false;
                        }
                    }

                    // The styled composition is serialized back to the line. Order pages are built
                    // from it only when the line has no pages at this point.
                    orderLine.FlexyCompositionXml = flexyComposition.GetNode().ToString();
                    if (orderLine.Pages.Count == 0)
                    {
                        orderLine.CreatePagesFromFlexyComposition();
                    }
                }
                #endregion
            }

            uow.CommitChanges();
        }
    }

    /// <summary>
    /// Clears view state only. The order line and the unit of work are not touched, and
    /// CurrentOrderLineGuid, FilterByProduct and FilterByPaperType are left as they are.
    /// </summary>
    internal class ResetOrderLineViewStateParamsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // This clears the product choices between lines. Title and single text become empty
            // strings rather than null. Calendar, Lanrenex, culture and passport values are left as
            // they are.
            OrderViewState viewState = ViewNavigator.ViewState;

            viewState.Product = null;
            viewState.PhotoAlbumCover = null;
            viewState.PhotoAlbumBackground = null;
            viewState.CalmelioGraphics = null;
            viewState.ProductBackground = null;
            viewState.ProductCoverBackground = null;
            viewState.PhotoBookTitle = string.Empty;
            viewState.ProductSingleText = string.Empty;
            viewState.ProductColor = null;
            viewState.ProductSize = null;
            viewState.ProductCover = null;
            viewState.EasyPrintColor = null;
            viewState.EasyPrintPaper = null;
            viewState.EasyPrintGraphics = null;
            viewState.EasyPrintSize = null;

            viewState.MultiPageGadgetTheme = null;
            viewState.ShippingMethod = null;
            viewState.QuickBookTheme = null;
        }
    }

    /// <summary>
    /// Checks every line of the order and throws on the first image whose original file does not
    /// exist. Images flagged IsNoImage are not checked.
    /// </summary>
    internal class CheckOrderImagesViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            Order order = viewState.Order;
            foreach (OrderLine orderLine in order.Lines)
            {
                //system error
                foreach (OrderLineImage orderLineImage in orderLine.Images)
                {
                    if (!orderLineImage.IsNoImage && !orderLineImage.GetOriginalImageFile().Exists)
                    {
                        throw new ApplicationException("File originali assente");
                    }
                }
            }
        }
    }
}
