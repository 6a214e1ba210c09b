/*
 * Defines the steps of an order wizard that all share the order state held in
 * ViewNavigator.ViewState. Steps derived from OrderViewStep return a view from GetOrderContent and
 * a condition from Display; several Display overrides also write defaults into the view state, so
 * evaluating them has side effects. Steps derived from ExecuteRelayJobViewStep do their work in
 * OnExecute without a view: saving and processing the order, rendering, refreshing product
 * availability, and binding selected photos to the chosen product. Option steps build a list on
 * demand and react to a choice by updating the view state and then either advancing with
 * ActivateNextView or starting a new task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Domain.Products;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;
using ValnoRa.DiLand.SL.ServerInterface;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    class PreparePhotosForEditingViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// OnExecute is empty, so executing this step changes no state; the same holds for
        /// PreparePhotosForSelectionViewStep.
        /// </summary>
        protected override void OnExecute()
        {
        }
    }

    class PreparePhotosForSelectionViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
        }
    }

    class ProcessOrderViewStep : ExecuteRelayJobViewStep
    {
        public ProcessOrderViewStep()
        {
            // Turns RunAsync off for this step, the same setting SavingOrderViewStep uses.
            RunAsync = false;
        }

        /// <summary>
        /// Marks and saves the order first, then removes working files from the order directory,
        /// and only outside customer mode queues the order and its jobs.
        /// </summary>
        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;
            var order = viewState.Order;
            order.IsProcessed = true;
            order.IsDemo = DiLandApp.Core.EnterInDemoMode;
            // The processed and demo flags are saved before any file is deleted.
            order.Save();

            var orderDir = order.Directory;

            // cancello le stampe semplici esportate
            foreach (var p in order.GetSimplePrints()) {
                // Exported simple prints are named after the print Id, so an Id whose text is 42
                // maps to "42.jpg" in the order directory.
                var jpg = orderDir.GetChildFile(p.Id.ToString() + ".jpg");
                jpg.SafeDelete();
            }

            foreach (var jpg in orderDir.GetFiles("*-PREP.jpg")) {
                jpg.SafeDelete();
            }

            foreach (var comp in order.GetCompositions()) {
                // Each composition has two working directories, one named by its
                // CompositionOrderItemId and one with a "-T" suffix; each is emptied with
                // SafeDeleteContent before the directory itself is deleted.
                var compDir = orderDir.GetChildDirectory(comp.CompositionOrderItemId);
                compDir.SafeDeleteContent();
                compDir.SafeDelete();

                compDir = orderDir.GetChildDirectory(comp.CompositionOrderItemId + "-T");
                compDir.SafeDeleteContent();
                compDir.SafeDelete();
            }

            // continua con l'oridne
            if (!DiLandApp.Core.IsInCustomerMode) {
                // The manager receives the order's directory name, not the order object.
                DiLandApp.Core.ProcessingOrderManager.AddOrder(order.DirectoryName);
                // genero i job
                DiLandApp.Core.JobsManager.AddJobs(order.GetJobs());
            }
        }
    }


    class RenderPendingOrdersViewStep : ExecuteRelayJobViewStep
    {
        public RenderPendingOrdersViewStep()
        {
        }

        protected override void OnExecute()
        {
            // A new OrderProcessor2 is created on every execution, and Run is called directly
            // inside OnExecute.
            OrderProcessor2 op = new OrderProcessor2();
                op.Run();
        }
    }

    class ExportOrderViewStep : OrderViewStep
    {
        public ExportOrderViewStep()
        {
            // The step hides the next button and the header bar.
            ForceHideActivateNextViewButton = true;
            DisplayHeaderBar = false;
        }

        public override System.Windows.FrameworkElement GetOrderContent()
        {
            return new ExportOrderView();
        }

        protected override bool Display()
        {
            // Shown only in customer mode, which is the mode where ProcessOrderViewStep skips
            // queueing the order.
            return DiLandApp.Core.IsInCustomerMode;
        }
    }


    class SavingOrderViewStep : ExecuteRelayJobViewStep
    {
        public SavingOrderViewStep()
        {
            RunAsync = false;
        }

        /// <summary>
        /// Saves the order as it stands, without setting IsProcessed or IsDemo.
        /// </summary>
        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;
            var order = viewState.Order;
            order.Save();
        }
    }

    class SelectCalendarParamsViewStep : OrderViewStep
    {
        public SelectCalendarParamsViewStep()
        {
            Title = "S_Views_SelectCalendarParams_Title";
        }

        public override System.Windows.FrameworkElement GetOrderContent()
        {
            return new SelectCalendarParamsView();
        }

        protected override bool Display()
        {
            // Reads SelectedProduct without a null check, so a product must already be selected
            // when this runs.
            return ViewNavigator.ViewState.SelectedProduct.IsDynamicCalendar;
        }
    }

    class SelectPhotoBookCoverPhotoViewStep : OrderViewStep
    {
        public SelectPhotoBookCoverPhotoViewStep()
        {
            Title = "S_Views_SelectPhotoBookCoverPhoto_Title";
        }

        protected override bool Display()
        {
            // Reads CurrentCompositionOrderItem without a null check, so a composition item must
            // already exist when this runs.
            return ViewNavigator.ViewState.CurrentCompositionOrderItem.Product is PhotoBookProduct;
        }

        public override System.Windows.FrameworkElement GetOrderContent()
        {
            return new SelectCoverView();
        }
    }

    /// <summary>
    /// Base for list-choice steps: GetOrderContent asks the subclass for the options and passes
    /// them, with SelectOption as the callback, to SelectOptionView2. Because the next button is
    /// hidden, progress comes from SelectOption.
    /// </summary>
    abstract class SelectOptionViewStep : OrderViewStep
    {
        protected SelectOptionViewStep()
        {
        }

        protected abstract void AddOptions(ICollection<SelectOptionItem> options);


        public override System.Windows.FrameworkElement GetOrderContent()
        {
            var options = new List<SelectOptionItem>();
            // The list is rebuilt on every call, so it reflects the view state at the moment the
            // view is created.
            AddOptions(options);

            return new SelectOptionView2(options, SelectOption);
        }


        protected abstract void SelectOption(object argument);


        public override void Initialize()
        {
            base.Initialize();

            // SelectPaperTypeViewStep and SelectProductCategoryViewStep call base.Initialize
            // first, so this flag stays set for them as well.
            ForceHideActivateNextViewButton = true;
        }
    }

    class SelectNumberOfPagesViewStep : SelectOptionViewStep
    {
        public SelectNumberOfPagesViewStep()
        {
            Title = "S_Views_SelectQuickBookNumberOfPages_Title";
        }


        protected override void AddOptions(ICollection<SelectOptionItem> options)
        {
            var viewState = ViewNavigator.ViewState;
            // Display returns true only for a PhotoBookProduct, which is the type cast to here.
            var product = viewState.CurrentCompositionOrderItem.Product as PhotoBookProduct;
            var numberOfPhotos = viewState.GetCurrentPhotosToEdit().Count;
            var pagesList = product.GetQuickBookPages(numberOfPhotos);
            if (pagesList.Count > 0) {
                if (product.NumberOfPagesMode == QuickBookNumberOfPagesMode.Auto) {
                    // In Auto mode, only the page count whose photos-per-page ratio is closest to
                    // 2.5 is kept. Example: 20 photos with candidates 6, 8 and 10 give ratios
                    // 3.33, 2.5 and 2.0, so 8 is chosen. Ties go to the earlier candidate because
                    // OrderBy is stable.
                    int pp = pagesList.OrderBy(p => Math.Abs(((double)numberOfPhotos) / p - 2.5)).First();
                    pagesList.Clear();
                    pagesList.Add(pp);
                } else {
                    // Otherwise, the first and last candidates are kept, plus the candidate
                    // nearest to each target of 1 to 9 photos per page; the set is deduplicated
                    // and sorted, giving at most 11 options. Example: 20 photos with candidates 4,
                    // 6, 8, 10, 20 yields 4, 6, 10, 20, and 8 is dropped.
                    var pagesSet = new List<int>();
                    pagesSet.Add(pagesList.First());
                    for (var photosPerPage=1; photosPerPage <= 9; photosPerPage++) {
                        // First() evaluates the query inside each iteration, so the lambda uses
                        // the current photosPerPage value.
                        pagesSet.Add(pagesList.OrderBy(p => Math.Abs(((double)numberOfPhotos) / p - photosPerPage)).First());
                    }
                    pagesSet.Add(pagesList.Last());

                    pagesList.Clear();

                    pagesList.AddRange(pagesSet.Distinct().OrderBy(pp => pp));
                }

                foreach (int p in pagesList.Distinct()) {
                    // Each option shows the page count as text and carries the count as an int
                    // value.
                    int numeroDiPaginePrecedenti = p;
                    string testo = numeroDiPaginePrecedenti.ToString();

                    SelectOptionItem item = new SelectOptionItem(testo, p);
                    options.Add(item);
                }
            } else {
                // With no candidates, a single option with empty text and value -1 is offered;
                // choosing it sets NumberOfPages to -1.
                SelectOptionItem item = new SelectOptionItem(String.Empty, -1);
                options.Add(item);
            }
        }

        /// <summary>
        /// Returns true only when there are two or more candidate page counts. With exactly one
        /// candidate, that count is written to NumberOfPages and the step is not shown. For
        /// products that are not photo books, or when there are no candidates, nothing is written.
        /// </summary>
        protected override bool Display()
        {
            if (ViewNavigator.ViewState.CurrentCompositionOrderItem.Product is PhotoBookProduct) {
                var viewState = ViewNavigator.ViewState;
                var product = viewState.CurrentCompositionOrderItem.Product as PhotoBookProduct;
                var numberOfPhotos = viewState.GetCurrentPhotosToEdit().Count;
                var pagesList = product.GetQuickBookPages(numberOfPhotos);
                if (pagesList.Count > 1) {
                    return true;
                } else if (pagesList.Count > 0) {
                    ViewNavigator.ViewState.CurrentCompositionOrderItem.NumberOfPages = pagesList.First();
                }
            }
            return false;
        }

        protected override void SelectOption(object argument)
        {
            // The argument is unboxed as an int, which matches the values created in AddOptions.
            ViewNavigator.ViewState.CurrentCompositionOrderItem.NumberOfPages = (int)argument;

            ViewNavigator.ActivateNextView();
        }
    }

    class SelectPaperTypeViewStep : SelectOptionViewStep
    {
        protected override void AddOptions(ICollection<SelectOptionItem> options)
        {
            // The option values are boxed PaperType values, which SelectOption casts back.
            options.Add(new SelectOptionItem("S_Texts_Glossy", PaperType.Glossy));
            options.Add(new SelectOptionItem("S_Texts_Matte", PaperType.Matte));
        }

        /// <summary>
        /// A fixed Glossy or Matte product paper type is copied into SelectedPaperType and the step
        /// is not shown. Only Manual returns true, and in that case nothing is preset. Any other
        /// value neither sets a paper type nor shows the step.
        /// </summary>
        protected override bool Display()
        {
            var viewState = ViewNavigator.ViewState;
            var paperType = viewState.SelectedProduct.ProductPaperType;

            if (paperType == ProductPaperType.Glossy) {
                viewState.SelectedPaperType = PaperType.Glossy;
            } else if (paperType == ProductPaperType.Matte) {
                viewState.SelectedPaperType = PaperType.Matte;
            }

            return paperType == ProductPaperType.Manual;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Unlike most steps, the title is assigned in Initialize rather than in the
            // constructor.
            Title = "S_Views_SelectPaperType_Title";
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.SelectedPaperType = (PaperType)argument;

            ViewNavigator.ActivateNextView();
        }
    }

    class SelectPhotosViewStep : OrderViewStep
    {
        public SelectPhotosViewStep()
        {
            Title = "S_Views_SelectPhotos_Title";
        }

        public override System.Windows.FrameworkElement GetOrderContent()
        {
            return new SelectPhotosView();
        }
    }

    class SelectProductBackgroundViewStep : SelectOptionViewStep
    {
        public SelectProductBackgroundViewStep()
        {
            Title = "S_Views_SelectBackground_Title";
        }

        protected override void AddOptions(ICollection<SelectOptionItem> options)
        {
            var theme = ViewNavigator.ViewState.CurrentCompositionOrderItem.Theme;

            // One icon-only option is created per background of the current theme, showing the
            // full path of the background's icon file.
            foreach (var background in theme.Backgrounds) {
                var item = new SelectOptionItem(String.Empty, background);
                item.Icons.Add(background.IconFile.FullName);
                options.Add(item);
            }
        }

        protected override bool Display()
        {
            var item = ViewNavigator.ViewState.CurrentCompositionOrderItem;
            // Requires a theme in UseOneBackground mode. SelectProductThemeViewStep's Display
            // clears Theme, so products that do not use themes never reach this step.
            return item.Theme != null && item.Theme.BackgroundMode == ProductThemeBackgroundMode.UseOneBackground;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.CurrentCompositionOrderItem.Background = (ProductBackground)argument;

            ViewNavigator.ActivateNextView();
        }
    }

    class SelectProductCategoryViewStep : SelectOptionViewStep
    {
        protected override void AddOptions(ICollection<SelectOptionItem> options)
        {
            // Only the local variable is filtered; ViewState.ProductCategories itself is not
            // changed. Availability comes from UpdateProductAvailabilityViewStep when not in
            // customer mode.
            var categories = ViewNavigator.ViewState.ProductCategories;
            // Inserire nella lista solo le categorie che presentano al loro interno
            // almeno un prodotto disponibile.
            categories = categories.Where(x => x.Products.Any(y => y.Available)).ToList();

            foreach (var category in categories) {
                var item = new SelectOptionItem(category.Name, category);
                if (category.Icon != null) {
                    item.Icons.Add(category.Icon);
                }
                options.Add(item);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            Title = "S_Views_SelectProduct_Title";
            // This step hides the previous button as well as the next one.
            ForceHideActivatePreviousViewButton = true;
        }

        protected override void SelectOption(object argument)
        {

            var category = (ProductCategory)argument;


            ViewNavigator.ViewState.SelectedProductCategory = category;
            // Choosing a category clears any earlier product and starts a new SessionId.
            // SetProductToSelectedPhotosViewStep uses the SessionId to scope photos and to decide
            // whether a new composition item is needed.
            ViewNavigator.ViewState.SelectedProduct = null;
            ViewNavigator.ViewState.SessionId = Guid.NewGuid().ToString();

            // Categories that contain prints start the print-order task; all other categories
            // start the composition-order task.
            if (category.ContainsPrints) {
                ViewNavigator.StartTask(new NewPrintOrderViewTask(), false, true);
            } else {
                ViewNavigator.StartTask(new NewCompositionOrderViewTask(), false, true);
            }

        }
    }

    class SelectProductThemeViewStep : SelectOptionViewStep
    {
        public SelectProductThemeViewStep()
        {
            Title = "S_Views_SelectQuickBookTheme_Title";
        }

        protected override void AddOptions(ICollection<SelectOptionItem> options)
        {
            foreach (var theme in ViewNavigator.ViewState.ProductThemes) {
                var item = new SelectOptionItem(theme.Name, theme);

                // Each theme shows exactly three icons when it has backgrounds, taken from its
                // first three backgrounds and padded with the last one. One background A gives A,
                // A, A; two backgrounds A and B give A, B, B. A theme without backgrounds shows no
                // icons.
                if (theme.Backgrounds.Count > 0) {
                    item.Icons.AddRange(theme.Backgrounds.Take(3).Select(x => x.IconFile.FullName).ToList());
                    for (var i = theme.Backgrounds.Count; i < 3; ++i) {
                        item.Icons.Add(theme.Backgrounds.Last().IconFile.FullName);
                    }
                }

                options.Add(item);
            }
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.CurrentCompositionOrderItem.Theme = (ProductTheme)argument;
            // The background is reset because it belonged to the previous theme;
            // SelectProductBackgroundViewStep may choose a new one afterwards.
            ViewNavigator.ViewState.CurrentCompositionOrderItem.Background = null;

            ViewNavigator.ActivateNextView();
        }

        protected override bool Display()
        {
            // Theme and Background are cleared every time Display runs, even when it returns
            // false, so products that do not use themes proceed with neither set.
            ViewNavigator.ViewState.CurrentCompositionOrderItem.Theme = null;
            ViewNavigator.ViewState.CurrentCompositionOrderItem.Background = null;

            var composition = ViewNavigator.ViewState.SelectedProduct as CompositionProduct;
            return composition != null && composition.UseThemes;
        }
    }

    class SelectProductViewStep : SelectOptionViewStep
    {
        public SelectProductViewStep()
        {
            Title = "S_Views_SelectProduct_Title";
        }

        protected override void AddOptions(ICollection<SelectOptionItem> options)
        {
            // Only products marked Available are listed, so the list depends on
            // UpdateProductAvailabilityViewStep having run when not in customer mode.
            var products = ViewNavigator.ViewState.SelectedProductCategory.Products.Where(x => x.Available).ToList();
            foreach (var product in products) {
                var item = new SelectOptionItem(product.Name, product);
                if (product.Icon != null) {
                    item.Icons.Add(product.Icon);
                }
                options.Add(item);
            }
        }

        protected override void SelectOption(object argument)
        {
            var viewState = ViewNavigator.ViewState;
            viewState.SelectedProduct = (ValnoRa.DiLand.SL.SilverlightApp.Domain.Product)argument;


            ViewNavigator.ActivateNextView();
        }
    }

    class SetProductToSelectedPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;

            // For compositions, the current item is reused only if it belongs to the current
            // SessionId. Otherwise a new item with a fresh GUID becomes current and is appended to
            // the order's Compositions.
            if (viewState.SelectedProduct.IsComposition) {
                if (viewState.CurrentCompositionOrderItem == null || viewState.CurrentCompositionOrderItem.SessionId != viewState.SessionId) {
                    var compositionOrderItem = new CompositionOrderItem();
                    compositionOrderItem.SessionId = viewState.SessionId;
                    compositionOrderItem.CompositionOrderItemId = Guid.NewGuid().ToString();
                    viewState.CurrentCompositionOrderItem = compositionOrderItem;
                    viewState.Order.Compositions.Add(compositionOrderItem);
                }

                viewState.CurrentCompositionOrderItem.Product = viewState.SelectedProduct;
                viewState.CurrentCompositionOrderItem.PaperType = viewState.SelectedPaperType;

                // ToList takes a snapshot first, so the removals do not modify the sequence being
                // enumerated. This drops every photo previously bound to this composition before
                // the current selection is added again.
                foreach (var photo in viewState.Photos.Where(x => x.CompositionOrderItemId == viewState.CurrentCompositionOrderItem.CompositionOrderItemId).ToList()) {
                    viewState.Photos.Remove(photo);
                }

                // Only selected photos from this session without Error are bound to the
                // composition; errored photos are left out of Photos.
                foreach (var photo in viewState.SelectedPhotos.Where(x => !x.Error && x.SessionId == viewState.SessionId)) {
                    photo.IsSelected = true;
                    photo.Product = viewState.SelectedProduct;
                    photo.PaperType = viewState.SelectedPaperType;
                    photo.CompositionOrderItemId = viewState.CurrentCompositionOrderItem.CompositionOrderItemId;
                    viewState.Photos.Add(photo);
                }
            } else {
                // For products that are not compositions, all of this session's photos are removed
                // and then re-added from the selection. Each re-added photo is fully loaded,
                // assigned the product and paper type, and has its crop reset.
                foreach (var photo in viewState.Photos.Where(x => x.SessionId == viewState.SessionId).ToList()) {
                    viewState.Photos.Remove(photo);
                }

                foreach (var photo in viewState.SelectedPhotos.Where(x => !x.Error && viewState.SessionId == x.SessionId)) {
                    photo.IsSelected = true;
                    photo.FullLoad();
                    photo.Product = viewState.SelectedProduct;
                    photo.ResetCrop();
                    photo.PaperType = viewState.SelectedPaperType;
                    viewState.Photos.Add(photo);
                }
                // Unselected photos lose their product whatever their session, but they are not
                // removed from Photos here.
                foreach (var photo in viewState.UnselectedPhotos) {
                    photo.IsSelected = false;
                    photo.Product = null;
                }
            }
        }
    }

    class SortPhotosViewStep : OrderViewStep
    {
        public SortPhotosViewStep()
        {
            Title = "S_Views_SortPhotos_Title";
        }

        public override System.Windows.FrameworkElement GetOrderContent()
        {
            return new SortPhotosView();
        }

        protected override bool Display()
        {
            OrderViewState state = ViewNavigator.ViewState;
            // Requires a composition product, more than one selected photo (errored ones included
            // in the count) and more than one page.
            return state.SelectedProduct.IsComposition && state.SelectedPhotos.Count > 1 && state.CurrentCompositionOrderItem.NumberOfPages > 1;
        }
    }

    class TestViewStep : OrderViewStep
    {
        public override System.Windows.FrameworkElement GetOrderContent()
        {
            // Shows a fixed text block; Display is not overridden here.
            return new System.Windows.Controls.TextBlock() { Text = "contenuto" };
        }
    }
    
    class UpdateProductAvailabilityViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // In customer mode this step changes nothing, so Available keeps whatever values the
            // products already have.
            if (!DiLandApp.Core.IsInCustomerMode) {
                var products = ViewNavigator.ViewState.ProductCategories.SelectMany(x => x.Products);
                var printers = DiLandApp.Core.GetCachedPrinters();

                foreach (var product in products) {
                    // Every product starts as unavailable, so a product becomes available only
                    // when it is visible and at least one cached printer supports its
                    // OutputMediaSize. The loop does not stop at the first match, but extra
                    // matches do not change the result.
                    product.Available = false;
                    // Bisogna controllare anche che il prodotto sia visibile
                    // (o meglio che non sia nascosto), se questo è nascosto 
                    // la propria disponibilità deve essere impostata a false 
                    // anche se c'è una stampante abilitata per il prodotto.
                    if (product.Visible) {
                        foreach (var printer in printers) {
                            if (printer.SupportsMediaSize(product.OutputMediaSize)) {
                                product.Available = true;
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Reads the same GetCachedPrinters list that UpdateProductAvailabilityViewStep uses, and hides
    /// the button bar while its view is shown.
    /// </summary>
    class VerifyPrintersViewStep : OrderViewStep
    {
        public VerifyPrintersViewStep()
        {
            DisplayButtonBar = false;
        }

        public override System.Windows.FrameworkElement GetOrderContent()
        {
            return new NoConnectedPrintersView();
        }

        protected override bool Display()
        {
            if (!DiLandApp.Core.IsInCustomerMode)
            {
                // The step shows when no printer has a status other than Error, including
                // when the cache is empty. It is never shown in customer mode.
                return DiLandApp.Core.GetCachedPrinters().Count(x => x.Status != PrinterStatus.Error) == 0;
            }
            else
                return false;
        }
    }
}
