/*
 * Adapts Product domain objects to the generic domain-object controller: it supplies sorting,
 * filter groups, the product list and the per-product toolbar of editing dialogs. It also decides
 * which product types may be created and adds controller-level actions for bulk generation and
 * visibility resets. GetSystemCreableTypes feeds both GetCreableTypes and GenerateProducts, so one
 * set of licence and edition checks limits manual and bulk creation alike. GenerateProducts chains
 * three dialogs over one UnitOfWork and commits only after the last one is confirmed.
 * OnObjectChanged regenerates product categories and queues an export after each edit when the
 * settings ask for it.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers {
    using System;
    using System.Windows;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Configuration;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.Base.WindowsApp;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.Library.Utils;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix;
    using ValnoRa.DiLand.WindowsApp;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.ServicePhoto;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Product-specific controller; the base class drives the list view and calls these overrides
    /// for sorting, filtering, actions and creation.
    /// </summary>
    public class ProductController : DomainObjectController<Product> {
        /// <summary>
        /// Returning true lets the base controller offer duplication of existing products.
        /// </summary>
        public override bool CanDuplicateObjects {
            get { return true; }
        }

        /// <summary>
        /// A new comparer is built on each call with the language current at that moment, so a
        /// language switch applies to the next sort.
        /// </summary>
        public override IComparer GetComparer() {
            return (new AlphanumProductComparer(LocManager.CurrentLanguage));
        }

        public override string GetDataTemplate() {
            return "ProductDataTemplate";
        }

        /// <summary>
        /// Builds one filter entry per distinct filter-group name. Products in groups A, A and B
        /// give two entries, A and B. Each entry pairs a localized label with a function that
        /// narrows a list to the products whose untranslated group name matches.
        /// </summary>
        public override List<NameValue<string, Func<IList, IList>>> GetFilterItems() {
                List<NameValue<string, Func<IList, IList>>> items = new List<NameValue<string, Func<IList, IList>>>();
                // The session only serves to read the group names; the filter functions never use
                // it, because they work on whatever list they are later given.
                using (Session session = new Session()) {
                    // Goes through this class's own GetItems, so products hidden by the
                    // paper-media rule add no filter groups.
                    List<Product> allProducts = GetItems(session).OfType<Product>().ToList();
                    IEnumerable<string> allNames = allProducts.Select(x => x.GetFilterGroupName()).Distinct();
                    foreach (String thisFilterName in allNames) {
                        // The label is localized, but the captured thisFilterName stays the raw
                        // key, so matching in the function does not depend on the current
                        // language. Each foreach iteration captures its own variable.
                        items.Add(new NameValue<string, Func<IList, IList>>(LocManager.GetString(thisFilterName), (source) => {
                            // The source is copied into an ArrayList and cast element by element,
                            // so an item that is not a Product throws InvalidCastException when
                            // the filter runs.
                            List<Product> p = new System.Collections.ArrayList(source).Cast<Product>().ToList();
                            return p.Where(x => x.GetFilterGroupName() == thisFilterName).ToArray();
                        }));
                    }
                }
                // Sorts by the localized label, so the order of the filters follows the current
                // language.
                return items.OrderBy(x => x.Name).ToList();
            }
        /// <summary>
        /// Starts from the base list (non-system items, per GetItemsOperator) and may drop
        /// paper-media variants; the list is rebuilt as List&lt;object&gt; so that the Where filter
        /// can be applied.
        /// </summary>
        public override IList GetItems(Session session) {
            List<object> items = base.GetItems(session).Cast<object>().ToList();

            // When the feature is off, only products whose PaperMediaType is Normal stay. Items
            // that are not Product pass through unchanged, since the cast yields null and the
            // lambda returns true.
            if (!DiLandApp.Core.Features.SupportsPaperMediaTypes) {
                items = items.Where(x => {
                    Product p = x as Product;
                    if (p != null && p.PaperMediaType != PaperMediaType.Normal) return false;
                    return true;
                }).ToList();
            }

            return items;
        }

        /// <summary>
        /// Builds the toolbar shown for one selected product. Each action captures owner and the
        /// product and opens its dialog only when clicked. Most editors work in the product's
        /// UnitOfWork, so their changes travel with the product's pending edits. Overloads that
        /// take a Func&lt;bool&gt; hand a condition to the action instead of deciding inclusion
        /// here.
        /// </summary>
        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj) {
            List<EditObjectPropertiesAction> toolbarActions = new List<EditObjectPropertiesAction>();

            // Retailer products get an empty toolbar and skip everything below, including the cast
            // to Product.
            if (obj is RetailerProduct) {
                // Nothing to configure for RetailerProducts
                return toolbarActions;
            }

            // This localization manager comes from the view state of the owning navigator and is
            // used only by the price-list dialog; elsewhere the static LocManager is used.
            ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager locManager = NavigationUtils.GetViewNavigator<OrderViewState>(owner).ViewState.LocManager;

            // Settings are read through the product's own session, so default categories created
            // lazily below belong to the same session as the product.
            Product editedProduct = (Product)obj;
            Settings settings = Settings.GetSettings(editedProduct.Session);

            toolbarActions.Add(new EditObjectPropertiesAction("S_Config_OrderableObjectDetails", (x) => {
                // The property string chooses which product properties the generic editor shows
                // and how it groups them.
                EditObjectPropertiesProcessView content = new EditObjectPropertiesProcessView(owner, editedProduct, "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag", null);
                ViewUtils.OpenDialog(owner, "S_Config_OrderableObjectDetails", content, delegate { });
            }));

            toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Prices", (x) => {
                // The default price list is looked up at click time, so a change to the settings
                // after the toolbar is built is still picked up.
                PriceList defaultPriceList = Settings.GetSettings(obj.Session).DefaultPriceList;
                ProductPriceListProcessView content = new ProductPriceListProcessView(editedProduct, defaultPriceList, locManager);
                ViewUtils.OpenDialog(owner, "S_Config_Products_Prices", content, delegate { });
            }));

            toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Aliases", (x) => {
                // Aliases are edited as a child list in the product's UnitOfWork rather than in a
                // separate session.
                EditDomainObjectsView content = new EditDomainObjectsView(new ProductAliasController(editedProduct), editedProduct.UnitOfWork);
                ViewUtils.OpenDialog(owner, "S_Config_Products_Aliases", content, delegate { });
            }));

            // All four conditions are checked when the toolbar is built, including whether the
            // template file exists; a file added later shows up only after the toolbar is rebuilt.
            if (DiLandApp.Core.Features.LoadPassportPhotoFromTemplate && editedProduct.SupportsPassportPhotosBiometricData && editedProduct is PassportPhotoProduct && DiLandApp.Core.FileSystemEntries.PassportPhotosFile.Exists) {
                // Unlike the other actions, this one passes an already localized, lower-cased text
                // as both label and dialog title instead of a resource key.
                string title = LocManager.GetString("S_Config_Products_PassportPhotos_LoadFromTemplate");
                toolbarActions.Add(new EditObjectPropertiesAction(title.ToLower(), (x) => {
                    // Flattens countries and their documents into one chooser list labelled
                    // "country - document", one entry per document; a country with three documents
                    // gives three entries.
                    List<NameValue<string, PassportPhotoDocument>> nvas = new List<NameValue<string, PassportPhotoDocument>>();
                    // The file is parsed again on every click, so edits to it apply without a
                    // restart.
                    List<PassportPhotoCountry> countries = DomainHelper.GetInternationalPassportPhotos(DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
                    foreach (PassportPhotoCountry country in countries) {
                        foreach (PassportPhotoDocument document in country.Documents) {
                            nvas.Add(new NameValue<string, PassportPhotoDocument>(country.EnglishName + " - " + document.DisplayName, document));
                        }
                    }
                    ChooserProcessView content = new ChooserProcessView(nvas, "Name");
                    // On confirm, the chosen label becomes the product name and the document
                    // properties overwrite layout and face metrics. Properties the document lacks
                    // fall back to the literal defaults given in each call.
                    ViewUtils.OpenDialog(owner, title, content, delegate {
                        NameValue<string, PassportPhotoDocument> nva = content.SelectedItem as NameValue<string, PassportPhotoDocument>;
                        var document = nva.Value;
                        Props props = document.Props;
                        PassportPhotoProduct product = editedProduct as PassportPhotoProduct;
                        product.Name = nva.Name;
                        // Quantity sets the sheet layout: Quantity 4 gives 1 row of 4 columns,
                        // while a missing or zero Quantity gives a 2 by 2 grid.
                        int n = props.GetProperty("Quantity", 0);
                        if (n > 0) {
                            product.Rows = 1;
                            product.Columns = n;
                        } else {
                            product.Rows = 2;
                            product.Columns = 2;
                        }
                        // Size defaults to 35 by 45 mm when absent; the face and eye measurements
                        // default to 0.
                        product.WidthInMm = props.GetProperty("Width", 35.0);
                        product.HeightInMm = props.GetProperty("Height", 45.0);
                        product.FaceHeightInMm = props.GetProperty("FaceHeight", 0.0);
                        product.MaxFaceHeightInMm = props.GetProperty("MaxFaceHeight", 0.0);
                        product.FaceWidthInMm = props.GetProperty("FaceWidth", 0.0);
                        product.MaxFaceWidthInMm = props.GetProperty("MaxFaceWidth", 0.0);
                        product.EyesToBottomDistanceInMm = props.GetProperty("EyesToBottomDistance", 0.0);
                        product.FacePositionFromTopInMm = props.GetProperty("FacePositionFromTop", 0.0);
                        product.MaxEyesToBottomDistanceInMm = props.GetProperty("MaxEyesToBottomDistance", 0.0);
                        // The properties were assigned in bulk, so a change notification for all
                        // of them is raised to refresh any bound editors at once.
                        product.RaisePropertyChangeForAllProperties();
                    });
                }));
            }

            if (editedProduct.SupportsPassportPhotosBiometricData) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_PassportPhotosBiometricData", (x) => {
                    // Edits only the face and eye limits, plus the expected background, of a
                    // product that supports biometric checks.
                    EditObjectPropertiesProcessView content = new EditObjectPropertiesProcessView(owner, editedProduct, "FaceType,FaceHeightInMm,MaxFaceHeightInMm,FaceWidthInMm,MaxFaceWidthInMm,EyesToBottomDistanceInMm,MaxEyesToBottomDistanceInMm,ExpectedPassportBackground", null);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_PassportPhotosBiometricData", content, delegate { });
                }));
            }

            if (editedProduct.SupportsMultiPageGadgetThemes) {
                // The product is cast once so that both the theme alignment and the factory for
                // new themes can read its page count.
                MultiPageGadgetProduct mpg = editedProduct as MultiPageGadgetProduct;

                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_MultiPageGadgetThemes", (x) => {
                    // The theme category is created on first use and stays attached to the product
                    // in its session.
                    if (editedProduct.MultiPageGadgetThemePresentationCategory == null) editedProduct.MultiPageGadgetThemePresentationCategory = new PresentationCategory(editedProduct.Session);

                    // Allineamento delle proprietà dei temi
                    foreach (MultiPageGadgetTheme t in editedProduct.MultiPageGadgetThemePresentationCategory.GetAllChildrenByType<MultiPageGadgetTheme>(false)) {
                        // Aligns every existing theme (the false argument is passed to the lookup)
                        // to the product's current page count before editing, so themes made
                        // before a page-count change match again; new themes get the same count
                        // from the factory below.
                        t.NumberOfPages = mpg.NumberOfPages;
                    }

                    EditPresentationCategoryView content = new EditPresentationCategoryView(new MultiPageGadgetThemePresentationController(editedProduct.MultiPageGadgetThemePresentationCategory, s => new MultiPageGadgetTheme(s, mpg.NumberOfPages)), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_MultiPageGadgetThemes", content, delegate { });
                }));
            }

            // Shown only while the product supports the flexible layout mode; opens a tabbed
            // dialog of theme categories at product, product-type and default level.
            toolbarActions.Add(new EditObjectPropertiesAction(() => editedProduct.SupportsDalvoVikFlexyLayoutMode, "S_Config_Products_QuickBookThemes", (x) => {
                TabControl container = new TabControl();

                // All three categories are created if missing before any tab is built, so the tabs
                // always receive a non-null category.
                if (editedProduct.QuickBookThemePresentationCategory == null) editedProduct.QuickBookThemePresentationCategory = new PresentationCategory(editedProduct.Session);
                if (settings.DefaultQuickBookThemePresentationCategory == null) settings.DefaultQuickBookThemePresentationCategory = new PresentationCategory(editedProduct.Session);
                if (settings.SingleSidePhotoCardThemePresentationCategory == null) settings.SingleSidePhotoCardThemePresentationCategory = new PresentationCategory(editedProduct.Session);

                container.Items.Add(new TabItem() { Header = LocManager.GetString("S_Config_Products_QuickBookThemes_ThisProductOnly"), Content = new EditPresentationCategoryView(new QuickBookThemePresentationController(editedProduct.QuickBookThemePresentationCategory, s => new QuickBookTheme(s)), editedProduct.UnitOfWork) });

                // The middle tab appears only when the product type has its own theme category.
                PresentationCategory themes = editedProduct.GetThemePresentationCategoryByProductType();
                if (themes != null) {
                    container.Items.Add(new TabItem() { Header = LocManager.GetString("S_Config_Products_QuickBookThemes_ThisProductTypeOnly"), Content = new EditPresentationCategoryView(new QuickBookThemePresentationController(themes, s => new QuickBookTheme(s)), editedProduct.UnitOfWork) });
                }

                container.Items.Add(new TabItem() { Header = LocManager.GetString("S_Config_Products_QuickBookThemes_Default"), Content = new EditPresentationCategoryView(new QuickBookThemePresentationController(settings.DefaultQuickBookThemePresentationCategory, s => new QuickBookTheme(s)), editedProduct.UnitOfWork) });

                // Copies the product's count into a static field on each open, so its value is the
                // one from the last product opened in any instance.
                NumberOfIDPhotoCardGraphics = editedProduct.GetNumberOfIDPhotoCardGraphics();

                ViewUtils.OpenDialog(owner, "S_Config_Products_QuickBookThemes", container, delegate { });
            }));

            if (editedProduct.SupportsIDPhotoCardGraphics) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Graphics", (x) => {
                    // Lazily creates the category in the product's UnitOfWork; the sibling actions
                    // pass the Session instead.
                    if (editedProduct.IDPhotoCardGraphicPresentationCategory == null) editedProduct.IDPhotoCardGraphicPresentationCategory = new PresentationCategory(editedProduct.UnitOfWork);
                    EditPresentationCategoryView content = new EditPresentationCategoryView(new IDPhotoCardGraphicPresentationController(editedProduct.IDPhotoCardGraphicPresentationCategory), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Graphics", content, delegate { });
                }));
            }

            if (editedProduct.SupportsFrames) {
                // Frames are kept in a category created on first use and edited with a
                // frame-specific presentation controller.
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Frames", (x) => {
                    if (editedProduct.FramePresentationCategory == null) editedProduct.FramePresentationCategory = new PresentationCategory(editedProduct.Session);
                    EditPresentationCategoryView content = new EditPresentationCategoryView(new ProductFramePresentationController(editedProduct.FramePresentationCategory), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Frames", content, delegate { });
                }));
            }


            if (editedProduct.SupportsGenericCompositionProductPages) {
                // This action and the 3D-views action use literal labels and titles, not resource
                // keys, so they are not translated.
                toolbarActions.Add(new EditObjectPropertiesAction("pagine", (x) => {
                    EditDomainObjectsView content = new EditDomainObjectsView(new GenericCompositionProductPageController(editedProduct), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "Pagine", content, delegate { });
                }));
            }

            toolbarActions.Add(new EditObjectPropertiesAction(() => editedProduct.Supports3DViews, "viste 3d", (x) => {
                EditDomainObjectsView content = new EditDomainObjectsView(new Product3DViewProductPageController(editedProduct), editedProduct.UnitOfWork);
                ViewUtils.OpenDialog(owner, "Viste 3D", content, delegate { });
            }));

            if (editedProduct.SupportsCoverBackgrounds) {
                // Two tabs, one for this product's cover backgrounds and one for the shared
                // default; both categories are created on first open.
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Backgrounds", (x) => {
                    TabControl container = new TabControl();
                    if (editedProduct.CoverBackgroundPresentationCategory == null) editedProduct.CoverBackgroundPresentationCategory = new PresentationCategory(editedProduct.UnitOfWork);
                    if (settings.DefaultCoverBackgroundPresentationCategory == null) settings.DefaultCoverBackgroundPresentationCategory = new PresentationCategory(editedProduct.UnitOfWork);
                    container.Items.Add(new TabItem() { Header = LocManager.GetString("S_Config_Products_Backgrounds_ThisThemeOnly"), Content = new EditPresentationCategoryView(new ProductBackgroundPresentationController(editedProduct.CoverBackgroundPresentationCategory), editedProduct.UnitOfWork) });
                    container.Items.Add(new TabItem() { Header = LocManager.GetString("S_Config_Products_Backgrounds_Default"), Content = new EditPresentationCategoryView(new ProductBackgroundPresentationController(settings.DefaultCoverBackgroundPresentationCategory), editedProduct.UnitOfWork) });
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Backgrounds", container, delegate { });
                }));
            }

            if (editedProduct.SupportsGraphics) {
                // Uses the same label key as the ID photo card graphics action, so a product that
                // supports both shows two actions with the same label.
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Graphics", (x) => {
                    TabControl container = new TabControl();
                    if (editedProduct.BackgroundPresentationCategory == null) editedProduct.BackgroundPresentationCategory = new PresentationCategory(editedProduct.UnitOfWork);
                    container.Items.Add(new TabItem() { Header = LocManager.GetString("S_Config_Products_Backgrounds"), Content = new EditPresentationCategoryView(new ProductBackgroundPresentationController(editedProduct.BackgroundPresentationCategory), editedProduct.UnitOfWork) });
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Graphics", container, delegate { });
                }));
            }

            // Gadget pages are opened in edit mode through GadgetProductPageType.Edit.
            if (editedProduct.SupportsGadgetProductPage) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_GadgetPages", (x) => {
                    EditDomainObjectsView content = new EditDomainObjectsView(new GadgetProductPageController(editedProduct, GadgetProductPageType.Edit), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_GadgetPages", content, delegate { });
                }));
            }

            if (editedProduct.SupportsSizes) {
                // Sizes, colours and covers share one option controller, and each passes a factory
                // for its option type.
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Sizes", (x) => {
                    if (editedProduct.SizePresentationCategory == null) editedProduct.SizePresentationCategory = new PresentationCategory(editedProduct.Session);
                    EditPresentationCategoryView content = new EditPresentationCategoryView(new ProductOptionPresentationController(editedProduct.SizePresentationCategory, s => new ProductSize(s)), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Sizes", content, delegate { });
                }));
            }

            if (editedProduct.SupportsColors) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Colors", (x) => {
                    if (editedProduct.ColorPresentationCategory == null) editedProduct.ColorPresentationCategory = new PresentationCategory(editedProduct.Session);
                    EditPresentationCategoryView content = new EditPresentationCategoryView(new ProductOptionPresentationController(editedProduct.ColorPresentationCategory, s => new ProductColor(s)), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Colors", content, delegate { });
                }));
            }

            // Chosen by concrete type rather than by a support flag; it reuses the gadget-pages
            // label but opens a different page controller.
            if (editedProduct is MultiPageGiftProduct) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_GadgetPages", (x) => {
                    EditDomainObjectsView content = new EditDomainObjectsView(new MultiPageGiftProductPageController(editedProduct), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_GadgetPages", content, delegate { });
                }));
            }

            // Il bottone "Proprietà" viene mostrato solo in caso di prodotto di tipo composizione e SelvaLor abilitato.
            bool showPropertiesButton = DomainHelper.IsSelvaLorEnabled() && DiLandApp.Core.Settings.HasProgramTag("dwplus") && editedProduct.IsComposition;
            // Besides the edition and composition checks, the settings must carry the dwplus
            // program tag. This dialog uses the overload with a second title key and no close
            // callback.
            if (showPropertiesButton) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Properties", (x) => {
                    EditDomainObjectsView content = new EditDomainObjectsView(new ProductPropertyController(editedProduct), obj.Session as UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Properties", "S_Texts_DiLandWebPlus", content);
                }));
            }

            if (editedProduct.SupportsCovers) {
                toolbarActions.Add(new EditObjectPropertiesAction("S_Config_Products_Covers", (x) => {
                    if (editedProduct.CoverPresentationCategory == null) editedProduct.CoverPresentationCategory = new PresentationCategory(editedProduct.Session);
                    EditPresentationCategoryView content = new EditPresentationCategoryView(new ProductOptionPresentationController(editedProduct.CoverPresentationCategory, s => new ProductCover(s)), editedProduct.UnitOfWork);
                    ViewUtils.OpenDialog(owner, "S_Config_Products_Covers", content, delegate { });
                }));
            }

            // Impostazione per i prodotti prodotti con canali Alvovex
            toolbarActions.Add(new EditObjectPropertiesAction(() => editedProduct.DefaultOutputProfileChannel is AlvovexOutputProfileChannel, "S_Config_Products_AlvovexCutDefaultParameters", (x) => {
                // Opens only while the product's default channel is of that output type; the
                // property list limits the editor to the cut parameters.
                EditObjectPropertiesProcessView content = new EditObjectPropertiesProcessView(owner, editedProduct, "AlvovexCutHole,AlvovexCutInverse,AlvovexCutExtention,AlvovexCutOptimization,AlvovexCutThreshold,AlvovexCutSpace,AlvovexCutMinSize", null);
                ViewUtils.OpenDialog(owner, "S_Config_Products_AlvovexCutDefaultParameters", content, delegate { });
            }));

            return toolbarActions;
        }

        /// <summary>
        /// Shared by every controller instance and written by the QuickBook themes action.
        /// </summary>
        public static int NumberOfIDPhotoCardGraphics;

        #region DomainObjectController implementation
        /// <summary>
        /// Controller-level actions are added after the base ones. The AlviVik edition gets only
        /// the base actions, and the others need CanCreateNewObjects for any of the extra ones.
        /// </summary>
        protected override void AddActions(Action<DomainObjectControllerAction> add) {
            base.AddActions(add);

            if (DiLandApp.Core.SystemSettings.IsAlviVik) return;

            if (CanCreateNewObjects) {
                add(new DomainObjectControllerAction("S_Config_Products_GenerateProducts", GenerateProducts));
                // This is always false here, so the reset-by-availability action depends only on
                // the edition check and on a IXVONO output profile existing.
                bool supportsIxvonoVisisibility = false;

                // The IsIxvonoQuickLab edition gets both the full visibility reset and the easy
                // configuration dialog.
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                    add(new DomainObjectControllerAction("S_Config_Products_ResetProductVisibilities", ResetProductVisibilities));
                }
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                    add(new DomainObjectControllerAction("S_Config_Products_EasyConfiguration", EasyConfiguration));
                }
                bool canShowIxvonoResetVisibility = DiLandApp.Core.SystemSettings.IsStudio || DiLandApp.Core.SystemSettings.IsSLServer || DiLandApp.Core.SystemSettings.IsDSLab;
                // Adds the reset-by-availability action only when at least one output profile of
                // that type exists, since the reset acts on the channels of local printers.
                if ((canShowIxvonoResetVisibility && DomainHelper.AnyOutputProfile<ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono.IxvonoOutputProfile>()) || supportsIxvonoVisisibility) {
                    add(new DomainObjectControllerAction("S_Config_Products_ResetProductVisiblityByChannelAvailability", ResetProductVisibilityByChannelAvailability));
                }
            }
        }

        /// <summary>
        /// Wraps each allowed type from GetSystemCreableTypes, so the new-object menu follows the
        /// same licence and edition rules as bulk generation.
        /// </summary>
        protected override ICollection<DomainObjectCreableType> GetCreableTypes() {
            List<DomainObjectCreableType> result = new List<DomainObjectCreableType>();
            List<Type> systemCreableTypes = GetSystemCreableTypes();
            foreach (Type type in systemCreableTypes) {
                result.Add(DomainObjectCreableType.FromType(type));
            }
            return result;
        }

        protected override CriteriaOperator GetItemsOperator() {
            // Hides system products from the list; only products with IsSystem false are loaded.
            return new BinaryOperator("IsSystem", false);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Builds the product types that may be created from licence, edition and features. The
        /// checks run in order: Studio forces creative design and QuickBook on, IXVONO IAM then turns
        /// them off, and ID+ and QuickLab-but-not-SLPro return early with small passport-photo
        /// lists.
        /// </summary>
        public List<Type> GetSystemCreableTypes() {
            bool supportsCreativeDesign = DiLandApp.Core.LicensedFeatures.CreativeDesign;
            // A creative-design licence also enables QuickBook, even when the QuickBook licence
            // itself is off.
            bool supportsQuickBookProduct = DiLandApp.Core.LicensedFeatures.QuickBook || DiLandApp.Core.LicensedFeatures.CreativeDesign;

            // The comparison is exact and case-sensitive on the application id.
            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("Studio")) {
                supportsCreativeDesign = true;
                supportsQuickBookProduct = true;
            }

            bool supportsPictureplix = false;

            if (DiLandApp.Core.SystemSettings.IsIxvonoIAM) {
                supportsCreativeDesign = false;
                supportsPictureplix = false;
                supportsQuickBookProduct = false;
            }

            // Gestione id+
            if (DiLandApp.Core.SystemSettings.IsAlviVik) {
                List<Type> types1 = new List<Type>() {
                    typeof(PassportPhotoProduct),
                    typeof(BioPassportPhotoProduct),
                };
                return types1;
            }
            
            // Gestione prodotti creabili in funzione di IXVONO QuickLab ma non SLPro 
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro) {
                List<Type> types1 = new List<Type>() {
                    typeof(PassportPhotoProduct),
                    typeof(InternationalPassportPhotoProduct),
                };

                // Bio variants are added only with the bio licence or with supportsPictureplix.
                if (DiLandApp.Core.IsBioLicensed || supportsPictureplix) {
                    types1.Add(typeof(BioInternationalPassportPhotoProduct));
                    types1.Add(typeof(BioPassportPhotoProduct));
                }

                // Gestione Dsl
                if (DiLandApp.Core.SystemSettings.IsDSTL) {
                    types1.Add(typeof(PassportPhotoPackagePrintProduct));
                }
                // Gestione contactsheetphoto
                if (DiLandApp.Core.RootFileExists("ContactSheet.txt")) {
                    types1.Add(typeof(ContactSheetPhotoProduct));
                }

                return types1;
            }

            // La gestione del caso in cui sia IXVONOQuickLab o DNPSLPro e/o teca e/o PictureplixPlus rientra in questo caso
            List<Type> types2 = new List<Type>() {
                typeof(PrintProduct),
                typeof(MultiPhotoProduct),
                typeof(ContactSheetPhotoProduct),
                typeof(CollageProduct),
            };

            // These types depend on an implementation-date check with a fixed date string.
            if (DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate("2018-12")){
                types2.Add(typeof(PrintWithWhiteFrameProduct));
            }

            if (DiLandApp.Core.Features.InternationalPassportPhotos) {
                types2.Add(typeof(InternationalPassportPhotoProduct));
            }

            if(DiLandApp.Core.SystemSettings.SupportsPassportPhotos) {
                types2.Add(typeof(PassportPhotoProduct));
            }

            // The bio variants in this branch also need the bio licence or one of the SLServer or
            // DSLab editions.
            if(DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
                if (DiLandApp.Core.IsBioLicensed || DiLandApp.Core.SystemSettings.IsSLServer || DiLandApp.Core.SystemSettings.IsDSLab) {
                    types2.Add(typeof(BioInternationalPassportPhotoProduct));
                    types2.Add(typeof(BioPassportPhotoProduct));
                }
            }

            if (DiLandApp.Core.Features.PassportPhotoPackagePrintProduct) {
                types2.Add(typeof(PassportPhotoPackagePrintProduct));
            }

            if (DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate("2022-04") && DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
                types2.Add(typeof(RetroPrintProduct));
            }

            // Editions that can create gadgets always get canvas, gadget and multi-page gadget,
            // and the gift type when its feature is on. DAlbum gets the first three only with
            // creative design and never gets the gift type.
            if (DiLandApp.Core.SystemSettings.CanCreateGadgets) {
                types2.Add(typeof(CanvasProduct));
                types2.Add(typeof(GadgetProduct));
                if(DiLandApp.Core.Features.MultiPageGiftProduct){
                    types2.Add(typeof(MultiPageGiftProduct));
                }
                types2.Add(typeof(MultiPageGadgetProduct));
            } else if (DiLandApp.Core.SystemSettings.IsDAlbum) {
                if (supportsCreativeDesign) {
                    types2.Add(typeof(CanvasProduct));
                    types2.Add(typeof(GadgetProduct));
                    types2.Add(typeof(MultiPageGadgetProduct));
                }
            }

            // Creative design adds the card, calendar and poster types, and some of them also need
            // their own feature flag.
            if (supportsCreativeDesign) {
                types2.Add(typeof(SingleSidePhotoCardProduct));
                types2.Add(typeof(DoubleSidePhotoCardProduct));
                types2.Add(typeof(FoldedCardPsdProduct));
                types2.Add(typeof(DalvoVikCalendarProduct));

                if (DiLandApp.Core.Features.IDPhotoCardGraphicThemes && DiLandApp.Core.Features.DalvoVikPsdCalendarProduct) {
                    types2.Add(typeof(DalvoVikPsdCalendarProduct));
                }

                types2.Add(typeof(DalvoVikDoublePageCalendarProduct));
                types2.Add(typeof(CollagePosterProduct));

                if (DiLandApp.Core.Features.MultiPagePosterProduct) {
                    types2.Add(typeof(MultiPagePosterProduct));
                }

                if (DiLandApp.Core.Features.IDPhotoCardPackagePrintProduct) {
                    types2.Add(typeof(IDPhotoCardPackagePrintProduct));
                }
            }


            // The remaining additions depend on the output profiles present or on printer
            // capabilities, not on the licence.
            if (DomainHelper.CanCreateLuminSysProducts()) {
                types2.Add(typeof(SnapBookProduct));
            }

            if (DomainHelper.ExistsOutputProfile<LannelixOutputProfile>()) {
                types2.Add(typeof(PhotoBookCollection52Product));
                types2.Add(typeof(PhotoBookCollection100Product));
                types2.Add(typeof(PhotoBookCollectionProduct));
            }

            if (DomainHelper.SupportsDuplexPrinting()) {
                types2.Add(typeof(FrontRearPrintProduct));
            }

            if (DomainHelper.ExistsOutputProfile<ServicePhotoOutputProfile>()) {
                types2.Add(typeof(ServicePhotoPhotoBookProduct));
            }

            if (supportsPictureplix) {
                types2.Add(typeof(PictureplixProduct));
            }

            if (supportsQuickBookProduct) {
                types2.Add(typeof(QuickBookProduct));
            }

            if (DiLandApp.Core.Features.FoldedBookProduct && !DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
                types2.Add(typeof(FoldedBookProduct));
            }

            if (DiLandApp.Core.Settings.IsPelrilor) {
                types2.Add(typeof(PelrilorProduct));
            }

            // Distinct removes any repeated type and keeps the order in which types were first
            // added, which is the order callers see.
            return types2.Distinct().ToList();            
        }

        /// <summary>
        /// Runs after any product edit. Category regeneration runs inline and finishes before the
        /// export is queued, so the export includes the new categories.
        /// </summary>
        public override void OnObjectChanged(DomainObject obj) {
            if (DiLandApp.Core.SystemSettings.ProductCategoriesAutoRegeneration) {
                // NOTE: Il seguente codice non è corretto se fosse la PL di stampa client a ricevere, perché lato client la categoria potrebbe non corrispondere alla query caricata.
                Settings settings = Settings.GetSettings();
                // The job works on the default product category, identified by its Oid, and is
                // given the edition flag it needs.
                RegenerateProductCategoriesJob job = new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid) {
                    IsBramerenLab = DiLandApp.Core.SystemSettings.IsBramerenLab,
                };
                job.Execute();
            }

            if (DiLandApp.Core.SystemSettings.AutoEnqueueExportDataForLocalClients) {
                DiLandApp.Core.EnqueueExportDataForLocalClients();
            }
        }
        #endregion

        private void EasyConfiguration(DependencyObject owner) {
            // Opens a self-contained configuration dialog; nothing here reads back its result.
            EasyProductConfigurationProcessView content = new EasyProductConfigurationProcessView();
            ViewUtils.OpenDialog(owner, "S_Config_Products_EasyConfiguration", content, delegate { });
        }

        /// <summary>
        /// Chains three dialogs: output profile, then its channels, then the products to create.
        /// Each step runs only when the previous dialog is confirmed, and a step with an empty
        /// selection stops with a message.
        /// </summary>
        private void GenerateProducts(DependencyObject owner) {

            // Deduce in base al server oppure direttamente dal table server tipi che non sono creabili
            List<Type> systemCreableTypes = GetSystemCreableTypes();

            // One UnitOfWork spans all three dialogs. The profiles and channels are loaded into it
            // and the new products are created in it, so assigning the channel needs no
            // cross-session lookup. Nothing is saved unless the last dialog is confirmed.
            UnitOfWork uow = new UnitOfWork();
            // Only profiles that allow manual product creation are offered, sorted by name.
            List<OutputProfile> outputProfiles = DomainHelper.GetOutputProfiles(uow).Where(x => x.CanManuallyCreateProducts == true).OrderBy(x => x.Name).ToList();

            ChooserProcessView selectOutputProfileContent = new ChooserProcessView(outputProfiles, "Name");
            ViewUtils.OpenDialog(owner, "S_Config_Products_SelectOutputProfile", selectOutputProfileContent, delegate {
                OutputProfile selectedOutputProfile = selectOutputProfileContent.SelectedItem as OutputProfile;
                // Offers only the channels able to generate products. They are then re-sorted by
                // paper media type and, within a type, by alphanumeric name.
                List<OutputProfileChannel> channels = selectedOutputProfile.Channels.Where(x => x.CanGenerateProductFromThisChannel()).OrderBy(x => x.Name).ToList();
                channels.Sort((a, b) => {
                    if (a.PaperMediaType == b.PaperMediaType)
                        return AlphanumNameComparer.CompareStrings(a.Name, b.Name);
                    // For the same media type, "Ch2" comes before "Ch10"; otherwise the lower enum
                    // value comes first, because the integer values are subtracted.
                    return (int)a.PaperMediaType - (int)b.PaperMediaType;
                });
                ChooserProcessView selectChannelsContent = new ChooserProcessView(channels, "Name", null, true);
                ViewUtils.OpenDialog(owner, "S_Config_Products_SelectOutputProfileChannels", selectChannelsContent, delegate {
                    // The selected channels are read back as a multi-selection and ordered by name
                    // before products are gathered.
                    List<OutputProfileChannel> selectedChannels = selectChannelsContent.SelectedItems.Cast<OutputProfileChannel>().OrderBy(x => x.Name).ToList();
                    if (selectedChannels.Count == 0) {
                        ViewUtils.ShowMessage(owner, "S_Texts_NoItemsSelected", MessageBoxButton.OK);
                        return;
                    }
                    List<CreableProduct> creableProducts = new List<CreableProduct>();
                    foreach (OutputProfileChannel selectedChannel in selectedChannels) {
                        // Each channel offers its creable products limited to the allowed types. A
                        // name is built from the localized product type and the channel's suffix,
                        // for example "Print" + " " + "Glossy" gives "Print Glossy".
                        foreach (CreableProduct creableProduct in selectedChannel.GetCreableProducts(systemCreableTypes)) {
                            creableProduct.Name = LocManager.GetString(creableProduct.ProductType) + " " + selectedChannel.CreableProductName;
                            // Trimming drops the trailing space left when the channel's suffix is
                            // empty.
                            creableProduct.Name = creableProduct.Name.Trim();
                            creableProduct.OutputProfileChannel = selectedChannel;
                            creableProducts.Add(creableProduct);
                        }
                    }

                    // Candidates are ordered by priority first, then by alphanumeric name.
                    List<CreableProduct> creableProductsSorted = creableProducts.OrderBy(x => x.Priority).ThenBy(x => x.Name, new AlphanumNameComparer()).ToList();
                    // The multi-selection commands of the chooser are hidden for this list.
                    ChooserProcessView productsToCreate = new ChooserProcessView(creableProductsSorted, "Name", null, true) {
                        MultiSelectionCommands = {
                            Visibility = Visibility.Collapsed
                        }
                    };
                    ViewUtils.OpenDialog(owner, "S_Config_Products_SelectProductsToCreate", productsToCreate, delegate {
                        if (productsToCreate.SelectedItems.Count == 0) {
                            ViewUtils.ShowMessage(owner, "S_Texts_NoItemsSelected", MessageBoxButton.OK);
                            return;
                        }

                        // Creates the chosen products in name order inside the shared UnitOfWork
                        // and sets each one's name and default channel from its candidate.
                        foreach (CreableProduct creableProduct in productsToCreate.SelectedItems.Cast<CreableProduct>().OrderBy(x => x.Name)) {
                            Product product = creableProduct.Create(uow);
                            product.Name = creableProduct.Name;
                            product.DefaultOutputProfileChannel = creableProduct.OutputProfileChannel;
                        }

                        // A single commit saves every new product at once. The list is refreshed
                        // afterwards, and the export is queued if the settings ask for it.
                        uow.CommitChanges();
                        OnRefreshRequested();
                        if (DiLandApp.Core.SystemSettings.AutoEnqueueExportDataForLocalClients) {
                            DiLandApp.Core.EnqueueExportDataForLocalClients();
                        }
                    });
                });
            });
        }

        private void ResetProductVisibilities(DependencyObject owner) {
            // After confirmation, every product becomes visible and each channel's stored
            // paper-type list is cleared, all in one commit.
            ViewUtils.ShowConfirmation(owner, "S_Config_ResetConfirmation", delegate {
                using (UnitOfWork uow = new UnitOfWork()) {
                    foreach (Product item in DomainHelper.GetAllProducts(uow)) {
                        item.Visible = true;
                    }
                    foreach (OutputProfileChannel item in DomainHelper.GetOutputProfiles(uow).SelectMany(x => x.Channels)) {
                        item.SupportedPaperTypesAsString = string.Empty;
                    }

                    uow.CommitChanges();
                }

                ViewUtils.ShowMessage(owner, "S_Messages_OperationCompleted", MessageBoxButton.OK);
            });
        }

        private void ResetProductVisibilityByChannelAvailability(DependencyObject owner) {
            // After confirmation, channel availability is verified first so that the visibility
            // check below uses fresh state.
            ViewUtils.ShowConfirmation(owner, "S_Config_Products_ResetProductVisiblityByChannelAvailability_Confirmation", delegate {
                OutputProfileMonitor.VerifyOutputProfileChannels();
                using (UnitOfWork uow = new UnitOfWork()) {
                    // Only products whose default channel is a local printer are touched; all
                    // others keep their current visibility.
                    List<Product> products = DomainHelper.GetAllProducts(uow).Where(x => x.DefaultOutputProfileChannel != null && x.DefaultOutputProfileChannel.IsLocalPrinter).ToList();
                    foreach (Product item in products) {
                        // Visibility follows the monitor's answer for the product's default
                        // channel, looked up by its Oid.
                        item.Visible = OutputProfileMonitor.IsOutputProfileChannelVisible(item.DefaultOutputProfileChannel.Oid);
                    }
                    foreach (OutputProfileChannel item in DomainHelper.GetOutputProfiles(uow).SelectMany(x => x.Channels)) {
                        // Rebuilds each channel's paper-type list as sorted string forms joined by
                        // "|", for example items B and A give "A|B".
                        item.SupportedPaperTypesAsString = string.Join("|", item.GetPaperTypes().Select(x => "" + x).OrderBy(x => x));
                    }

                    uow.CommitChanges();
                }

                ViewUtils.ShowMessage(owner, "S_Messages_OperationCompleted", MessageBoxButton.OK);
            });
        }
    }
}
