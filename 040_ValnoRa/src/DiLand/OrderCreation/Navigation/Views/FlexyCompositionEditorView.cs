/*
 * Hosts the WPF editor for an order line's flexy composition: it shows one spread of pages at a
 * time, builds a button bar that depends on product and system settings, and opens popups for
 * photos, backgrounds, layouts, frames and cliparts. OnLoaded reads the order line, builds the
 * composition and its spreads, and renders the current spread through DisplayPage, which creates a
 * FlexyPageControl per page and wires its events back to this view. Edits are written back into
 * the model by SaveToPages and SaveCompositionState. These also push serialized composition XML
 * onto an undo stack that Undo pops. Confirm checks page count and empty pages, then DoConfirm
 * serializes the composition, rebuilds the order line pages and activates the next view. Button
 * and popup actions travel as command names, which RegisterCommands maps to methods.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    #region Using directives

    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Controls;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using static ValnoRa.Base.Lang;
    using ValnoRa.DiLand.OrderCreation.Views;
    using static ValnoRa.Base.WindowsUtils;
    using ValnoRa.Base.Utils;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.ZenmeNix.Flexy;
    using ValnoRa.ZenmeNix.Flexy.Controls;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Welsalio;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.Library.Helpers;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.OrderCreation;
    using ValnoRa.DiLand.OrderCreation.Controls;
    using ValnoRa.DiLand.OrderCreation.Helpers;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.OrderCreation.LanrenexControls;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using ValnoRa.DiLand.WindowsApp;
    using ValnoRa.DiLand.WindowsApp.Windows;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Xml.Linq; 
    using FlexyImageStretchMode = ValnoRa.ZenmeNix.Flexy.FlexyImageStretchMode;
    using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;
    #endregion

    /// <summary>
    /// A view that edits a FlexyComposition. It implements IConfirmable, so navigation can ask it
    /// to confirm before leaving. Most state lives in private fields that are set in
    /// OnApplyTemplate (template parts) and OnLoaded (order line, composition, spreads), so almost
    /// every method assumes both have already run.
    /// </summary>
    public class FlexyCompositionEditorView : OrderViewBase, IConfirmable {
        #region Private Fields

        /// <summary>
        /// Shown as the header of the paging button group; AddButton binds to it through the
        /// "*CurrentPageText" header, and DisplayPage sets it to the displayed spread's title.
        /// </summary>
        public static readonly DependencyProperty CurrentPageTextProperty;
        public static readonly DependencyProperty QuantityProperty;
        /// <summary>
        /// Text of the quantity group header, bound through "*QuantityText" and set by
        /// ChangeQuantity after each accepted change.
        /// </summary>
        public static readonly DependencyProperty QuantityTextProperty;
        /// <summary>
        /// True when there are more than two spreads; AddButtons then adds first and last page
        /// buttons next to previous and next.
        /// </summary>
        public static readonly DependencyProperty SupportsFirstAndLastPagesProperty;
        /// <summary>
        /// True when there is more than one spread; without it no paging buttons are built.
        /// </summary>
        public static readonly DependencyProperty SupportsPagingProperty;

        /// <summary>
        /// Working area template part; receives items cut from pages and objects removed from the
        /// composition, and a change of its size forces a full redisplay of the current spread.
        /// </summary>
        private FlexyWorkingAreaControl areaControl;
        /// <summary>
        /// Stencil images drawn behind and in front of the pages when the product supplies preview
        /// data; DisplayPage clears both when it doesn't.
        /// </summary>
        private Image backgroundStencil;
        /// <summary>
        /// Template panel that AddButtons clears and refills with button groups and separators.
        /// </summary>
        private Panel buttonsPanel;
        private FlexyComposition composition;
        /// <summary>
        /// Undo history of serialized composition XML, newest on top. SaveCompositionState pushes
        /// only when the state differs from the top, SaveToPages always pushes, and Undo pops until
        /// it finds a state that differs from the current one.
        /// </summary>
        private Stack<String> compositionStates = new Stack<String>();
        /// <summary>
        /// Row heights that DisplayPage adjusts to share the space between the composition and the
        /// working area, depending on orientation and product.
        /// </summary>
        private RowDefinition compositionRowDef;
        private Grid container;
        /// <summary>
        /// Area whose actual size is the frame for positioning the page container over the stencil
        /// images.
        /// </summary>
        private Grid containerPreviewArea;
        /// <summary>
        /// Index into spreads of the spread on screen; -1 until the first DisplayPage. Size and
        /// page-change handlers reset it to -1 before redisplaying.
        /// </summary>
        private int currentPage = -1;
        /// <summary>
        /// Modes pushed to each FlexyPageControl in DisplayPage and changed only by the two toggle
        /// methods, which also rebuild the buttons.
        /// </summary>
        private FlexyEditPageCreativeLayoutMode currentCreativeLayoutMode;
        private FlexyEditPageMode currentEditPageMode;
        /// <summary>
        /// The single open popup, if any; a new popup replaces it, and ClosePopup detaches its
        /// child and closes it but keeps the reference.
        /// </summary>
        private Popup currentPopup;
        /// <summary>
        /// Cursor built at drag start from the dragged item's preview and shown by
        /// WhenMediaItemsControlGiveFeedback.
        /// </summary>
        private Cursor customCursor;
        private Image foregroundStencil;
        private bool isFirstSeparator = true; // per poter aggiungere sempre un separatore tra un elemento e l'altro, tranne il primo..
        /// <summary>
        /// Text style remembered from the last accepted text dialog and used as defaults for a new
        /// text; font family and foreground are overwritten from the composition defaults in
        /// OnLoaded.
        /// </summary>
        private System.Windows.Media.FontFamily lastFontFamily = new FontFamily("Arial Rounded MT, Tahoma, Arial");
        private Brush lastFontForeground = Brushes.Crimson;
        private FontStyle lastFontStyle = FontStyles.Normal;
        private FontWeight lastFontWeight = FontWeights.Normal;
        private TextAlignment lastTextAlignment;
        /// <summary>
        /// Loader owned by this view for the current popup or dialog; DisposeLoader stops, empties
        /// and disposes it. Loaders passed in from outside, such as the shared photo loader, are
        /// never stored here, so they survive ClosePopup.
        /// </summary>
        private MediaLoader loaderToDispose;
        /// <summary>
        /// Buttons kept as popup anchors. Drop handling, file imports and Confirm open their popups
        /// through these; each stays null when AddButton built it in Lanrenex mode.
        /// </summary>
        private Button openClipartsButton;
        private Button openPhotosButton;
        /// <summary>
        /// Page controls of the displayed spread, in display order; MoveToNextPage and
        /// MoveToPreviousPage navigate within this list before changing spread.
        /// ReleaseOpenedPageControls unhooks their events and empties it.
        /// </summary>
        private List<FlexyPageControl> openedPageControls = new List<FlexyPageControl>();
        private OrderLine orderLine;
        /// <summary>
        /// Mouse override cursor saved on load and restored on unload.
        /// </summary>
        private Cursor prevCursor;
        /// <summary>
        /// Selection saved by PushSelection before the text dialog and restored by PopSelection
        /// when it is cancelled.
        /// </summary>
        private FlexyPageControl prevSelectedPageControl;
        private FlexyPageItemControl prevSelectedPageItemControl;
        /// <summary>
        /// Page control that last raised SelectionChanged and its selected item. Most actions act
        /// on this page, and it stays set after its page control is released by a redisplay.
        /// </summary>
        private FlexyPageControl selectedPageControl;
        private FlexyPageItemControl selectedPageItemControl;
        /// <summary>
        /// Spreads computed by the product for the order line and composition; each lists page
        /// indexes, where -1 and -2 mark white and transparent fillers. DisplayPage and
        /// WhenCompositionPagesChanged recompute it.
        /// </summary>
        private List<SpreadInfo> spreads;
        private RowDefinition workingAreaRowDef; 
        #endregion

        #region Constructors

        /// <summary>
        /// Registers the dependency properties and overrides the default style key so the view's
        /// template is looked up under its own type, which is where OnApplyTemplate finds the PART_
        /// elements.
        /// </summary>
        static FlexyCompositionEditorView() {
            FlexyCompositionEditorView.CurrentPageTextProperty = DependencyProperty.Register("CurrentPageText", typeof(String), typeof(FlexyCompositionEditorView), new UIPropertyMetadata(String.Empty));
            FlexyCompositionEditorView.QuantityProperty = DependencyProperty.Register("Quantity", typeof(int), typeof(FlexyCompositionEditorView), new UIPropertyMetadata(0));
            FlexyCompositionEditorView.QuantityTextProperty =DependencyProperty.Register("QuantityText", typeof(String), typeof(FlexyCompositionEditorView), new PropertyMetadata(string.Empty));
            FlexyCompositionEditorView.SupportsFirstAndLastPagesProperty = DependencyProperty.Register("SupportsFirstAndLastPages", typeof(Boolean), typeof(FlexyCompositionEditorView), new UIPropertyMetadata(false));
            FlexyCompositionEditorView.SupportsPagingProperty = DependencyProperty.Register("SupportsPaging", typeof(Boolean), typeof(FlexyCompositionEditorView), new UIPropertyMetadata(false));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyCompositionEditorView), new FrameworkPropertyMetadata(typeof(FlexyCompositionEditorView))); 
        }

        public FlexyCompositionEditorView() : base(null) { } 
        #endregion

        #region Public Properties

        public String CurrentPageText {
            get { return (String)GetValue(FlexyCompositionEditorView.CurrentPageTextProperty); }
            set { SetValue(FlexyCompositionEditorView.CurrentPageTextProperty, value); }
        }

        public int Quantity {
            get { return (int)GetValue(FlexyCompositionEditorView.QuantityProperty); }
            set { SetValue(FlexyCompositionEditorView.QuantityProperty, value); }
        }

        public String QuantityText {
            get { return (String)GetValue(FlexyCompositionEditorView.QuantityTextProperty); }
            set { SetValue(FlexyCompositionEditorView.QuantityTextProperty, value); }
        }

        public Boolean SupportsFirstAndLastPages {
            get { return (Boolean)GetValue(FlexyCompositionEditorView.SupportsFirstAndLastPagesProperty); }
            set { SetValue(FlexyCompositionEditorView.SupportsFirstAndLastPagesProperty, value); }
        }

        public Boolean SupportsPaging {
            get { return (Boolean)GetValue(FlexyCompositionEditorView.SupportsPagingProperty); }
            set { SetValue(FlexyCompositionEditorView.SupportsPagingProperty, value); }
        }

        /// <summary>
        /// True once the navigator's view state has a photo loader; RecalcUsed does nothing before
        /// that.
        /// </summary>
        private bool HasPhotosLoaded {
            get { return ViewNavigator.ViewState.PhotoLoader != null; }
        } 
        #endregion

        #region Public Methods

        /// <summary>
        /// Closes any popup and clears the item selection of the selected page without unselecting
        /// the page itself.
        /// </summary>
        public override void CloseAdornersOrPopups() {
            ClosePopup();
            if (selectedPageControl != null) {
                selectedPageControl.Select(null);
            }
        }

        /// <summary>
        /// Returns false in every branch: leaving the view happens later and asynchronously, either
        /// through DoConfirm or after the user answers a message. The page-count limit is checked
        /// first and blocks confirmation outright; the empty-page check comes after it and can be
        /// overridden.
        /// </summary>
        public bool Confirm() {
            this.CloseAdornersOrPopups();

            // Empty variable pages are checked unless the system is IxvonoQuickLab or the product
            // reports it doesn't need the check; either condition alone disables it.
            Boolean hasToCheckForEmptyPages = true;
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab == true)
            {
                hasToCheckForEmptyPages = false;
            }

            if (orderLine.Product.HasToCheckForFlexyCompositionEmptyPages() == false)
            {
                hasToCheckForEmptyPages = false;
            }



            // Example: MaxNoOfPages 20 and 23 pages gives numDiff 3, both passed to the localized
            // error text; the view stays open so pages can be removed.
            if (composition.Pages.Count > composition.MaxNoOfPages)
            {
                int numDiff = composition.Pages.Count - composition.MaxNoOfPages;
                string msg = LocManager.GetString("S_Views_FlexyCompositionEditor_MaxNoOfPagesError", composition.MaxNoOfPages, numDiff);
                this.ShowMessage(msg, MessageBoxButton.OK, result =>
                {
                    
                });
                return false;
            }


            
            var emptyVarPages = composition.GetEmptyVariablePages();

            // Yes jumps to the first empty page and opens the photo popup to fill it, No confirms
            // anyway, and any other answer (Cancel) leaves the editor as it is.
            if (hasToCheckForEmptyPages && emptyVarPages.Count > 0)
            {
                string msg = "S_Views_FlexyCompositionEditor_EmptyPages_One";
                if (emptyVarPages.Count > 1)
                {
                    msg = LocManager.GetString("S_Views_FlexyCompositionEditor_EmptyPages_Multi", emptyVarPages.Count);
                }
                this.ShowMessage(msg, MessageBoxButton.YesNoCancel, result =>
                {

                    if ((MessageBoxResult)result == MessageBoxResult.Yes)
                    {
                        var fPage = emptyVarPages.First();
                        // DisplayPage(FlexyPage) finds the spread that holds this page and selects
                        // the right-hand control when the page is not the first in its spread.
                        this.DisplayPage(fPage);
                        this.OpenPhotos(openPhotosButton);
                    }
                    else if ((MessageBoxResult)result == MessageBoxResult.No)
                    {
                        this.DoConfirm();
                    }

                });


                return false;
            }
            else
            {
                this.DoConfirm();
                return false;
            }

        }

        /// <summary>
        /// Resolves the template parts. The working area, container, buttons panel, stencils and
        /// row definitions are used without null checks elsewhere, so the template has to provide
        /// them; only PART_UnselectArea is optional.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this.backgroundStencil = (Image)this.GetTemplateChild("PART_BackgroundStencil");
            this.foregroundStencil = (Image)this.GetTemplateChild("PART_ForegroundStencil");
            this.containerPreviewArea = (Grid)this.GetTemplateChild("PART_ContainerPreviewArea");

            this.container = (Grid)this.GetTemplateChild("PART_Container");

            // On SLPro or DSLab systems the page container gets a 40-unit margin on three sides;
            // DisplayPage overwrites this margin on every render.
            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab == true)
            {
                container.Margin = new Thickness(40d, 40d, 40d, 0d);
            }

            Grid unselectArea = (Grid)this.GetTemplateChild("PART_UnselectArea");
            if (unselectArea != null) {
                unselectArea.MouseUp += (sender, e) => {
                    this.UnselectPageControlItems();
                };
            }

            this.areaControl = (FlexyWorkingAreaControl)this.GetTemplateChild("PART_FlexyWorkingAreaControl");
            // Any mouse press in the working area, as well as a release on the optional unselect
            // area, clears item selections on all displayed pages.
            this.areaControl.PreviewMouseDown += (sender, e) => {
                this.UnselectPageControlItems();
            };
            this.areaControl.SizeChanged += this.WhenAreaControlSizeChanged;
            this.buttonsPanel = (Panel)this.GetTemplateChild("PART_ButtonsPanel");

            this.compositionRowDef = (RowDefinition)this.GetTemplateChild("PART_CompositionRowDef");
            this.workingAreaRowDef = (RowDefinition)this.GetTemplateChild("PART_WorkingAreaRowDef");
        }

        /// <summary>
        /// Runs only when a navigator with a view state is attached. The order of steps matters:
        /// the order line must be read before the mode getters, which inspect its product; the
        /// composition must be initialized before spreads are computed; and SupportsPaging must be
        /// set before AddButtons, which decides on paging buttons from it.
        /// </summary>
        protected override void OnLoaded() {
            if (ViewNavigator == null) {
                return;
            }

            if (ViewNavigator.ViewState == null) {
                return;
            }



            base.OnLoaded();
            FlexyTextControl.StaticPlaceholderText = LocManager.GetString("S_Texts_Flexy_PlaceholderShortText");

            this.AllowDrop = true;
            // The current override cursor is saved and cleared while the editor is shown;
            // OnUnloaded puts it back.
            this.prevCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            var viewState = ViewNavigator.ViewState;
            this.orderLine = ViewNavigator.ViewState.GetCurrentOrderLine();
            this.currentEditPageMode = this.GetInitialFlexyEditPageMode(); 
            
            this.currentCreativeLayoutMode = this.GetInitialFlexyCreativeLayoutMode();

            this.composition = orderLine.GetFlexyComposition();
            this.InitializeComposition();
            this.spreads = orderLine.Product.GetSpreads(orderLine, this.composition);
            this.SupportsFirstAndLastPages = spreads.Count > 2;
            this.SupportsPaging = spreads.Count > 1;
            // The navigator stores a page position; the product converts it into a spread index,
            // which DisplayPage clamps to the valid range.
            int ppage = orderLine.Product.ConvertCurrentFlexyPageToSpread(viewState.CurrentFlexyPage);
            this.DisplayPage(ppage, false);
            // A zero change normalizes the quantity to the product minimum and fills QuantityText
            // without stepping it.
            this.ChangeQuantity(0);
            this.AddButtons();
            // Text defaults come from the composition only after it is loaded, replacing the field
            // initializers.
            this.lastFontFamily = this.composition.DefaultFontFamily;
            this.lastFontForeground = this.composition.DefaultTextForeground;
            ViewState.IsAddingPhotos = false;
            this.Focus();

            // A warning is shown whenever the product's margin value is above double.Epsilon, that
            // is, any positive margin.
            if (orderLine.Product.SafeMargin > double.Epsilon)
            {
                this.ShowMessage("S_Views_FlexyCompositionEditor_SafeMarginWarning", MessageBoxButton.OK, null);
            }

            // In automatic creation mode the photo popup opens at once, anchored to the button
            // AddButtons has just stored in openPhotosButton.
            if (this.orderLine.CompositionCreationMode == CompositionCreationMode.Auto)
            {
                this.OpenPhotos(openPhotosButton);
            }


        }

        /// <summary>
        /// Accepts files and folders from Explorer; folders are expanded recursively to every file
        /// they contain. If at least one PNG is present and the view has a clipart button, only the
        /// PNGs are imported as cliparts and the other files are ignored; otherwise every file is
        /// imported as a photo.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e) {
            base.OnPreviewDrop(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);

                var fileList = new List<string>();
                foreach (var file in files)
                {
                    if (PathUtils.IsFilePath(file))
                        fileList.Add(file);
                    else
                        fileList.AddRange(Directory.EnumerateFiles(file, "*.*", SearchOption.AllDirectories));
                }

                var cliparts = fileList.Where(x => System.IO.Path.GetExtension(x).Equals(".png", StringComparison.OrdinalIgnoreCase)).ToList();
                if (this.openClipartsButton != null && cliparts.Count > 0)
                    this.DoAddClipartsFromFiles(cliparts.ToList());
                else
                    this.DoAddPhotosFromFiles(fileList.ToList());
            }
        }

        /// <summary>
        /// Stops the image preparer and unhooks the composition, releases the page controls and any
        /// popup loader, then restores the cursor saved in OnLoaded.
        /// </summary>
        protected override void OnUnloaded() {
            base.OnUnloaded();
            this.DisposeComposition();
            this.ReleaseOpenedPageControls();
            this.ClosePopup();
            Mouse.OverrideCursor = this.prevCursor;
        }

        /// <summary>
        /// Maps the command names carried by buttons and popup helper buttons to methods. A name
        /// used by a button but missing here is handled elsewhere, for example the confirm button's
        /// ActivateNextView.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r) {
            base.RegisterCommands(r);
            r.Register("MoveToFirstPage", this.MoveToFirstPage);
            r.Register("MoveToPreviousPage", this.MoveToPreviousPage);
            r.Register("MoveToNextPage", this.MoveToNextPage);
            r.Register("MoveToLastPage", this.MoveToLastPage);
            r.Register("Shuffle", this.Shuffle);
            r.Register("SaveAsPdf", this.SaveAsPdf);
            r.Register("SaveAsModel", this.SaveAsModel);
            r.Register("Undo", this.Undo);
            r.Register("AddText", this.AddText);
            r.Register("AddPhoto", this.AddPhoto);
            r.Register("AddFill", this.AddFill);
            r.Register("CancelAndClosePopup", this.CancelAndClosePopup);
            r.Register("ClosePopup", () => this.ClosePopup());
            r.Register("ApplyBackgroundToAllPages", this.ApplyBackgroundToAllPages);
            r.Register("ApplyLayoutToAllPages", this.ApplyLayoutToAllPages);
            r.Register("AddPhotos", this.AddPhotos);
            r.Register("AddCliparts", this.AddCliparts);
            r.Register("UseAsBackground", this.UseAsBackground);
            r.Register("AddPage", this.AddPage);
            r.Register("RemovePage", this.RemovePage);
            r.Register("ChangeBackgroundFromPhoto", this.ChangeBackgroundFromPhoto);
            r.Register("ToggleEditPageMode", this.ToggleEditPageMode);
            r.Register("ToggleCreativeLayoutMode", this.ToggleCreativeLayoutMode);
            r.Register("ToggleWelsalioGloss", this.ToggleWelsalioGloss);
            r.Register("DecrementQuantity", () => ChangeQuantity(-1));
            r.Register("IncrementQuantity", () => ChangeQuantity(1));
            r.Register("RemoveDecorator", this.RemoveDecorator);
        } 
        #endregion

        #region Private Structures

        /// <summary>
        /// Describes one button in a group. A non-empty Command routes the click as a command name,
        /// otherwise OnClick is called with the created button, which then serves as popup anchor.
        /// Icon is used by metro buttons and LanrenexIcon by Lanrenex buttons, and a Background
        /// fills the metro icon's circle.
        /// </summary>
        private class FlexyButtonInfo {
            public FlexyButtonInfo(String icon, String lanrenexIcon, String command, Action<UIElement> onClick, Brush background = null) {
                this.Icon = icon;
                this.LanrenexIcon = lanrenexIcon;
                this.Command = command;
                this.OnClick = onClick;
                this.Background = background;
            }

            public Brush Background { get; private set; }
            public String Command { get; private set; }
            public String Icon { get; private set; }
            public String LanrenexIcon { get; private set; }
            public Action<UIElement> OnClick { get; private set; }
        }

        /// <summary>
        /// Everything OpenMediaItemsControlPopup needs for one popup: the media group or loader and
        /// filter to show, helper actions shown as buttons under the list, and callbacks for
        /// selection and drag start.
        /// </summary>
        private class MediaItemsControlInfo {
            public MediaItemsControlInfo(MediaGroup mediaGroup) {
                this.MediaGroup = mediaGroup;
                this.Actions = new List<MediaItemsControlAction>();
            }

            public ICollection<MediaItemsControlAction> Actions { get; private set; }
            public MediaFilter Filter { get; set; }
            public MediaLoader Loader { get; set; }
            public MediaGroup MediaGroup { get; private set; }
            public Action<MediaItemsControl, MediaItem> OnMediaItemDragStarted { get; set; }
            public Action<MediaItem> OnSelectionChanged { get; set; }
            public ICollection<MediaItemsControlAction> TopActions { get; private set; }

            /// <summary>
            /// A helper button in the popup: Text is a localization key and Command is a name
            /// registered in RegisterCommands.
            /// </summary>
            public class MediaItemsControlAction {
                public MediaItemsControlAction(String text, String command) {
                    this.Text = text;
                    this.Command = command;
                }

                public String Command { get; private set; }
                public String Text { get; private set; }
            }
        } 
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds one captioned group of buttons to the button bar, optionally preceded by a
        /// separator. Null entries are dropped first. A header starting with "*" is not localized;
        /// the rest of it names a property of this view to bind the caption to, e.g.
        /// "*QuantityText" binds to QuantityText. With several buttons in a group, the last metro
        /// button is returned.
        /// </summary>
        private Button AddButton(Boolean beginGroup, String header, ICollection<FlexyButtonInfo> buttons) {
            Button ret = null;

            bool lanrenexEnabled = DiLandApp.Core.SystemSettings.IsLanrenex;

            buttons = buttons.Where(x => x != null).ToList();
            var locManager = ViewState.LocManager;
            if (beginGroup) AddButtonSeparator();
            var dp = new DockPanel();
            var wp = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var b = new TextBlock { FontSize = 16d, Text = locManager.GetString(header), Foreground = FindResource("ViewForegroundBrush") as Brush, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            String prop;
            Binding b1;

            // The localized text set above is discarded and replaced by a live binding, so paging
            // and quantity captions update without rebuilding the buttons.
            if (header.StartsWith("*"))
            {
                b.Text = null;
                prop = header.Remove(0, 1);

                b1 = new Binding(prop);
                b1.Source = this;
                b.SetBinding(TextBlock.TextProperty, b1);
            }

            if (lanrenexEnabled)
            {
                b.FontSize = 14;
                b.FontWeight = FontWeights.Bold;
            }
            else
            {
                dp.Margin = new Thickness(5, 0, 5, 0);
            }



            DockPanel.SetDock(b, Dock.Bottom);
            dp.Children.Add(b);
            dp.Children.Add(wp);

            foreach (var button1 in buttons)
            {
                if (lanrenexEnabled)
                {
                    // A Lanrenex button with no LanrenexIcon falls back to the "About" image.
                    var lanrenex = new LanrenexButton { ButtonHelpText = string.Empty, ButtonHeight = 70, ButtonImage = button1.LanrenexIcon.HasContent() ? button1.LanrenexIcon : "About" };
                    if (button1.Command.HasContent())
                        lanrenex.ButtonCommand = button1.Command;
                    else
                        lanrenex.Click += (s, e) => button1.OnClick(lanrenex);
                    wp.Children.Add(lanrenex);
                }
                else
                {
                    var p = new StackPanel();
                    p.Children.Add(GetMetroButtonContent(button1.Icon, button1.Background));

                    var button = new Button { Content = p, 
                        Style = (Style)FindResource("MetroViewButtonStyle2") };
                    if (button1.Command.HasContent())
                    {
                        // The command name travels as the parameter of ApplicationCommands.New;
                        // the view's command handling maps it to the method registered under that
                        // name.
                        button.Command = ApplicationCommands.New;
                        button.CommandParameter = button1.Command;
                    }
                    else
                    {
                        button.Click += (s, e) => button1.OnClick(button);
                    }


                    wp.Children.Add(button);
                    // Only the non-Lanrenex path returns a button. In Lanrenex mode the result is
                    // null, and it is used as a popup anchor.
                    ret = button;
                }
            }

            buttonsPanel.Children.Add(dp);
            return ret;
        }

        /// <summary>
        /// Rebuilds the whole button bar. It is called again after mode toggles and, on Welsalio, on
        /// every selection change, so the lock and gloss buttons reflect the current state.
        /// </summary>
        private void AddButtons() {
            // Welsalio systems get their own fixed layout and skip everything below, including the
            // separator reset.
            if (DiLandApp.Core.SystemSettings.IsWelsalio)
            {
                AddWelsalioButtons();
                return;
            }

            String openClipartsButtonHeader = "S_Views_FlexyCompositionEditor_Buttons_OpenCliparts";

            // Resetting the flag means the first group added after the clear gets no leading
            // separator.
            isFirstSeparator = true;
            buttonsPanel.Children.Clear();

            // Graphic calendar products get only a text button and a confirm button.
            if (orderLine.Product is DalvoVikGraphicCalendarProduct)
            {
                AddDalvoVikGraphicCalendarProductButtons();
                return;
            }
            
            // Each rebuild scans the masks and cliparts directories on disk. Cliparts are searched
            // in every subdirectory, masks only at top level.
            Boolean hasMasks = DiLandRepository.Current.MasksDirectory.GetFiles("*.png").Count > 0;
            Boolean hasCliparts = Directory.EnumerateFileSystemEntries(DiLandRepository.Current.ClipartsDirectory.FullName, "*.png", SearchOption.AllDirectories).Any();
            Boolean hasBackgrounds = (orderLine.Product.GetTemplatePages() != null);
            Boolean hasLayouts = hasBackgrounds;
            Boolean hasThemes = hasBackgrounds && orderLine.Product.SupportsQuickBookThemes;
            // Multi-page posters whose theme carries ID photo card graphics offer no layouts, and
            // so no frames either, since frames require layouts.
            if (orderLine.Product is MultiPagePosterProduct && orderLine.QuickBookTheme != null && orderLine.QuickBookTheme.HasIDPhotoCardGraphics)
            {
                hasLayouts = false;
            }

            if (orderLine.QuickBookTheme != null && orderLine.QuickBookTheme.SLTheme.HasContent()) 
            {
                hasThemes = false;
            }

            Boolean hasFrames = hasLayouts && hasMasks;
            Boolean hasShapes = hasCliparts;

            Boolean supportsShuffle = this.composition.SupportsShuffle;
            Boolean canSwitchEditPageMode = this.CanSwitchBetweenFlexyEditPageModes();
            // Quantity buttons appear in creative mode, or in any mode when the view is wider than
            // tall.
            Boolean showQuantityButtons = this.currentEditPageMode == FlexyEditPageMode.Creative || this.ActualWidth > this.ActualHeight;

            Boolean isPhotoBookProduct = this.orderLine.Product is IDPhotoCardPackagePrintProduct;

            if (orderLine.Product is RetailerProduct)
            {
                hasLayouts = false;
                supportsShuffle = false;
            }

            if (orderLine.Product is RetroPrintProduct)
            {
                hasLayouts = false;
                supportsShuffle = false;
            }

            // Compositions marked CreativeLimited (set in InitializeComposition) get a reduced
            // set: paging, quantity, text, cliparts, backgrounds if the category offers more than
            // one item, and shuffle. The method returns at the end of this block.
            if (composition.Behaviour.CreativeLimited)
            {
                if (this.SupportsPaging) {
                    if (this.SupportsFirstAndLastPages) {
                        this.AddButton(true, "*CurrentPageText", new[] { new FlexyButtonInfo("FirstBookPage.png", "", "MoveToFirstPage", null), new FlexyButtonInfo(
                            "PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo( 
                            "NextBookPage.png", "", "MoveToNextPage", null), new FlexyButtonInfo("LastBookPage.png", "", "MoveToLastPage", null) } );
                    }
                    else
                    {
                        this.AddButton(true, "*CurrentPageText", new[] { new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null) });

                    }
                }


                if (orderLine.Product.SupportsPricesPerOrderLine || orderLine.Product.SupportsPricesPerPage) {
                    this.AddButton(true, "*QuantityText", new[] { new FlexyButtonInfo("Minus.png", "", "DecrementQuantity", null), new FlexyButtonInfo("Plus.png", "", "IncrementQuantity", null) });
                }

                this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Text", new[] { new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null) });



                if (hasShapes) {
                                openClipartsButton = this.AddButton(false, openClipartsButtonHeader, new[] { new FlexyButtonInfo("appbar.image.macro.png", "Shape", null, this.OpenCliparts) });
                }

                if (hasThemes)
                {
                    PresentationCategory bgCategory = this.GetBackgroundPresentationCategory();

                    if (bgCategory != null && bgCategory.GetAllChildrenByType<PresentationItem>(false).Count > 1)
                    {
                        this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenBackgrounds", new[] { new FlexyButtonInfo("appbar.draw.brush.png", "Color", null, this.OpenBackgrounds) });
                    }
                }


                if (supportsShuffle) {
                    this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_Shuffle", new[] { new FlexyButtonInfo("appbar.shuffle.png", "Layout", null, button => this.Shuffle()) });
                }
                return;
            }

            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Undo", new[] { new FlexyButtonInfo("Undo.png", "LockImage", "Undo", null) });
            }

            // Paging and quantity groups are left out on Lanrenex systems in the non-limited
            // layout.
            if (!DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                if (this.SupportsPaging)
                {
                    if (this.SupportsFirstAndLastPages)
                    {
                        this.AddButton(true, "*CurrentPageText", new[] { new FlexyButtonInfo("FirstBookPage.png", "", "MoveToFirstPage", null), new FlexyButtonInfo(
                            "PrevBookPage.png", "", "MoveToPreviousPage", null
                        ), new FlexyButtonInfo(
                            "NextBookPage.png", "", "MoveToNextPage", null
                        ), new FlexyButtonInfo("LastBookPage.png", "", "MoveToLastPage", null) });
                    }
                    else
                    {
                        this.AddButton(true, "*CurrentPageText", new[] { new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null) });

                    }
                }

                if (showQuantityButtons)
                {
                    if (orderLine.Product.SupportsPricesPerOrderLine || orderLine.Product.SupportsPricesPerPage)
                    {
                        this.AddButton(true, "*QuantityText", new[] { new FlexyButtonInfo("Minus.png", "", "DecrementQuantity", null), new FlexyButtonInfo("Plus.png", "", "IncrementQuantity", null) });
                    }
                }
            }




            


            if (orderLine.Product.IsLengthVariable()) {
                this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Pages", new[] { new FlexyButtonInfo("appbar.page.add.png", "Piu", "AddPage", null), new FlexyButtonInfo("appbar.page.delete.png", "Meno", "RemovePage", null) });
            }

            // In locked mode photo book products and print tool family systems get only a text
            // insert button; others get text and photo buttons in one group.
            if (this.currentEditPageMode == FlexyEditPageMode.Locked)
            {
                if (isPhotoBookProduct || DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                {
                    this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Text", new[] { new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null) } );
                }
                else
                {
                    this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Insert", new[] { new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null),
                        new FlexyButtonInfo("appbar.image.png", "ViewBig", "AddPhoto", null) });

                }
            }
            
            
            this.openPhotosButton = this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_OpenPhotos", new[] { new FlexyButtonInfo("appbar.image.png", "Size", null, this.OpenPhotos) });

            if (this.currentEditPageMode == FlexyEditPageMode.Locked)
            {
                if (hasFrames) {
                    this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenFrames", new[] { new FlexyButtonInfo("appbar.image.ants.png", "Edge", null, this.OpenFrames) });
                }

                if (hasShapes)
                {
                    openClipartsButton = this.AddButton(false, openClipartsButtonHeader, new[] { new FlexyButtonInfo("appbar.image.macro.png", "Shape", null, this.OpenCliparts) });
                }
            }

            

            if (hasThemes) {

                if (orderLine.LanrenexFlexyThemeID > 0)
                {
                    this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenBackgrounds", new[] { new FlexyButtonInfo("appbar.draw.brush.png", "Color", null, this.OpenFlexyBackgrounds) });
                }
                else
                {
                    PresentationCategory bgCategory = this.GetBackgroundPresentationCategory();

                    if (bgCategory != null)
                    {
                        this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenBackgrounds", new[] { new FlexyButtonInfo("appbar.draw.brush.png", "Color", null, this.OpenBackgrounds) });
                    }
                }
            }





            // With layouts available, shuffle rearranges the whole page and is offered only when
            // quantity buttons are shown; without layouts, shuffle moves only the images.
            if (hasLayouts) {
                this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenLayouts", new[] { new FlexyButtonInfo("appbar.border.all.png", "Layout", null, this.OpenLayouts) });

                if (showQuantityButtons)
                {
                    if (supportsShuffle)
                    {
                        this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_Shuffle", new[] { new FlexyButtonInfo("appbar.shuffle.png", "Layout", null, button => this.Shuffle()) });
                    }
                }
                
            }
            else
                if (supportsShuffle)
                    {
                        this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_Shuffle", new[] { new FlexyButtonInfo("appbar.shuffle.png", "Layout", null, button => this.ShuffleOnlyTheImages()) });
                    }

            // Photo book products get no lock buttons. Since GetInitialFlexyEditPageMode returns
            // Locked, canSwitchEditPageMode is false with the shown code, so the creative layout
            // lock toggle is the one normally built.
            if (isPhotoBookProduct == false)
            {
                if (canSwitchEditPageMode) {
                    if (this.currentEditPageMode == FlexyEditPageMode.Locked)
                    {
                        this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Lock", new[] { new FlexyButtonInfo("appbar.lock.png", "LockImage", "ToggleEditPageMode", null, Brushes.DarkOrange) });
                    }
                    else
                    {
                        this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Unlock", new[] { new FlexyButtonInfo("appbar.unlock.png", "LockImage", "ToggleEditPageMode", null, Brushes.DarkGreen) });
                    }
                } else {
                    if (this.currentCreativeLayoutMode == FlexyEditPageCreativeLayoutMode.MoveContent)
                    {
                        this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_LockLayout", new[] { new FlexyButtonInfo("appbar.lock.png", "LockImage", "ToggleCreativeLayoutMode", null, Brushes.DarkOrange) });
                    }
                    else
                    {
                        this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_UnlockLayout", new[] { new FlexyButtonInfo("appbar.unlock.png", "LockImage", "ToggleCreativeLayoutMode", null, Brushes.DarkGreen) });
                    }
                }
            }

            

            // The gloss button is highlighted in dark orange when the selected page has gloss
            // applied; with no page selected it is not highlighted.
            if (orderLine.Product.DefaultOutputProfileChannel is WelsalioOutputProfileChannel)
            {
                Brush background = null;
                if (selectedPageControl != null)
                {
                    background = (selectedPageControl.FlexyPage.ApplyWelsalioGloss) ? Brushes.DarkOrange : null;
                }

                this.AddButton(true, "gloss", new[] { new FlexyButtonInfo("Settings.png", "LockImage", "ToggleWelsalioGloss", null, background) });
            }

            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_SaveAsPdf", new[] { new FlexyButtonInfo("SaveAsPdf.png", "LockImage", "SaveAsPdf", null) });

                if (orderLine.Product is QuickBookProduct)
                {
                    this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_SaveAsModel", new[] { new FlexyButtonInfo("Settings.png", "LockImage", "SaveAsModel", null) });
                }
            }
            
            this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Confirm", new[] { new FlexyButtonInfo("play.png", "PausaPlay2", "ActivateNextView", null) });
        }

        /// <summary>
        /// Adds a thin vertical border before each group except the first after a reset, by
        /// consuming isFirstSeparator on the first call.
        /// </summary>
        private void AddButtonSeparator() {
            if (this.isFirstSeparator) {
                this.isFirstSeparator = false;
                return;
            }
            var sep = new Border { BorderBrush = this.FindResource("ViewForegroundBrush") as Brush, BorderThickness = new Thickness(1d, 0d, 0d, 0d), Margin = new Thickness(5d, 0d, 5d, 0d) };
            buttonsPanel.Children.Add(sep);
        }

        /// <summary>
        /// Lets the user pick PNG files, copies them into the cliparts directory and reopens the
        /// clipart chooser; the extension filter also runs on the chosen names, not only in the
        /// dialog.
        /// </summary>
        private void AddCliparts() {
            this.ClosePopup();
            foreach (var control in openedPageControls)
                control.Unselect();

            var files = DialogUtils.SelectFilesToOpen("FlexyCompositionEditorAddCliparts", "Cliparts|*.png");
            var cliparts = files.Where(x => System.IO.Path.GetExtension(x).Equals(".png", StringComparison.OrdinalIgnoreCase)).ToList();
            this.DoAddClipartsFromFiles(cliparts);
        }

        private void AddFill() {
            selectedPageControl.AddRectangle(Brushes.Red);
        }

        private void AddDalvoVikGraphicCalendarProductButtons()
        {
            this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Text", new[] { new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null) });
            this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Confirm", new[] { new FlexyButtonInfo("play.png", "PausaPlay2", "ActivateNextView", null) });
        }

        /// <summary>
        /// Refuses only when the page count equals MaxNoOfPages exactly. Otherwise the selected
        /// page, if movable, is copied from its serialized node and inserted at its own index,
        /// before the original, and the copy's content is cleared so a blank page with the same
        /// setup results.
        /// </summary>
        private void AddPage() {
            if (composition.Pages.Count == composition.MaxNoOfPages)
            {
                this.ShowMessage("S_Web_Messages_MaxPagesReached", MessageBoxButton.OK, result =>
                {

                });
                return;
            }

            this.OnSelectedPage(x => {
                var fPage = x.FlexyPage;
                if (fPage.CanMove) {
                    var n = fPage.GetNode();
                    var newPage = fPage.Composition.InsertPage(fPage.Composition.Pages.IndexOf(fPage), n);
                    if (newPage != null)
                        newPage.ClearContent();
                }
            });
        }

        /// <summary>
        /// Lets the user pick a photo from the current order line and adds it as a file image to
        /// the selected page.
        /// </summary>
        private void AddPhoto() {
            this.ChoosePhotoAndDoAction("S_Views_FlexyCompositionEditor_AddPhotoTitle", photoItem => {
                var imageRef = this.GetImageRefFromPhotoItem(photoItem);
                selectedPageControl.AddImage(imageRef);
            });
        }

        /// <summary>
        /// Operators import from files directly. Other users leave the editor: the composition is
        /// saved and turned into order line pages, then the navigator starts the task that adds
        /// photos to the composition.
        /// </summary>
        private void AddPhotos()
        {
            ClosePopup();
            foreach (var control in openedPageControls)
                control.Unselect();

            if (DiLandApp.Core.SystemSettings.UsedByOperator)
            {
                this.AddPhotosFromFiles();
                return;
            }
            

            FindAncestor<IOrderView>().DisplayWait();
            // The short sleep on a pool thread lets the UI thread process the wait display before
            // the blocking save work is dispatched back onto it.
            ThreadPool.QueueUserWorkItem(state => {
                Thread.Sleep(200);
                Dispatcher.Invoke(new Action(() => {
                    this.SaveToPages();
                    orderLine.FlexyCompositionXml = composition.GetNode().ToString();
                    orderLine.CreatePagesFromFlexyComposition();
                    ViewNavigator.ViewState.IsAddingProducts = true;
                    ViewNavigator.ViewState.IsAddingPhotos = true;
                    ViewNavigator.ViewState.SelectNoImage = false;
                    ViewNavigator.ViewState.GalvorioOrderType = GalvorioOrderType.PhotoOnly;
                    ViewNavigator.StartTask(new ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks.AddPhotosToCompositionViewTask(), false, true);
                }));
            });
        }

        private void AddPhotosFromFiles() {
            var files = DialogUtils.SelectFilesToOpen("FlexyCompositionEditorAddPhotos", "Images|*.jpg;*.jpeg;*.png;*.bmp");
            this.DoAddPhotosFromFiles(files);
        }

        /// <summary>
        /// Builds the Welsalio button bar: paging when several spreads exist, text, photos, a
        /// gallery of cliparts, gloss for Welsalio output, and confirm. The text group gets a
        /// separator only when a paging group was added before it.
        /// </summary>
        private void AddWelsalioButtons() 
        {
            bool hideQtyData = false;

            buttonsPanel.Children.Clear();

            if (this.SupportsPaging) {
                if (this.SupportsFirstAndLastPages) {
                    this.AddButton(false, "*CurrentPageText", new[] { new FlexyButtonInfo("FirstBookPage.png", "", "MoveToFirstPage", null), new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null), new FlexyButtonInfo("LastBookPage.png", "", "MoveToLastPage", null) });
                }
                else
                {
                    this.AddButton(false, "*CurrentPageText", new[] { new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null) });

                }

                hideQtyData = true;
            }

            this.AddButton(hideQtyData, "S_Views_FlexyCompositionEditor_Buttons_Text", new[] { new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null) });

            openPhotosButton = this.AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenPhotos", new[] { new FlexyButtonInfo("appbar.image.png", "Size", null, this.OpenPhotos) });

            openClipartsButton = this.AddButton(false, "gallery", new[] { new FlexyButtonInfo("appbar.image.macro.png", "Shape", null, this.OpenCliparts) });



            if (orderLine.Product.DefaultOutputProfileChannel is WelsalioOutputProfileChannel)
            {
                Brush background = null;
                if (selectedPageControl != null)
                {
                    background = (selectedPageControl.FlexyPage.ApplyWelsalioGloss) ? Brushes.DarkOrange : null;
                }

                this.AddButton(true, "gloss", new[] { new FlexyButtonInfo("Settings.png", "LockImage", "ToggleWelsalioGloss", null, background) });
            }




            this.AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Confirm", new[] { new FlexyButtonInfo("play.png", "PausaPlay2", "ActivateNextView", null) });
        }

        /// <summary>
        /// Opening the text dialog with a null text control means a new text is added to the
        /// selected page.
        /// </summary>
        private void AddText() {
            this.ClosePopup();
            this.UpdateImageTextControl(selectedPageControl, null);
        }

        /// <summary>
        /// Copies the selected page's background onto every page in the composition, the selected
        /// one included, inside BeginInit and EndInit; pending changes are reset both before and
        /// after EndInit.
        /// </summary>
        private void ApplyBackgroundToAllPages() {
            this.OnSelectedPage(x => {
                var bg = x.FlexyPage.Background;
                if (bg != null) {
                    x.FlexyPage.Composition.BeginInit();
                    foreach (var p in composition.Pages)
                        p.ChangeBackground(bg);
                    x.FlexyPage.Composition.ResetChanges();
                    x.FlexyPage.Composition.EndInit();
                    x.FlexyPage.Composition.ResetChanges();
                }
            });
        }

        private void ApplyLayoutToAllPages() {
        }

        /// <summary>
        /// Prepares a media list for a popup. Any loader this view still owns is disposed first and
        /// the control's previous loader is stopped. When no loader is given, a new one is created
        /// and recorded in loaderToDispose so that ClosePopup frees it; a supplied loader is only
        /// started. With no filter, the loader's root is shown.
        /// </summary>
        private void BeginMediaItemsControl(MediaItemsControl mic, MediaLoader loader, MediaGroup group, MediaFilter filter, MediaItem firstItem = null) {
            this.DisposeLoader();

            if (mic.Loader != null) {
                mic.Loader.Stop();
            }

            mic.Clear();

            if (loader == null) {
                loader = new MediaLoader();
                this.loaderToDispose = loader;
            }

            mic.Loader = loader;
            mic.Loader.Start();

            if (group != null) {
                mic.Loader.BeginSession(group, true, false);
            }

            mic.ApplyFilter(filter ?? mic.Loader.Root);
            mic.AllowDrag = true;
            mic.AutoCalcColumns();
            mic.UpdateView(firstItem, false);
        }

        private void CancelAndClosePopup() {
            var fPage = composition.Pages[this.currentPage];
            this.ClosePopup();
        }

        /// <summary>
        /// Edit mode can be switched only when the editor does not start locked.
        /// </summary>
        private Boolean CanSwitchBetweenFlexyEditPageModes() {
            if (this.GetInitialFlexyEditPageMode() == FlexyEditPageMode.Locked)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses a photo from the order line as background of the selected page; the 0.5 argument is
        /// passed through to the page control.
        /// </summary>
        private void ChangeBackgroundFromPhoto()
        {
            this.ChoosePhotoAndDoAction("S_Views_FlexyCompositionEditor_ChangeBackgroundFromPhotoTitle", photoItem => {
                var imageRef = this.GetImageRefFromPhotoItem(photoItem);
                selectedPageControl.ChangeBackground(imageRef, 0.5);
            });
        }

        /// <summary>
        /// Products priced per order line step the quantity of the line and of every page. The
        /// start value is raised to the minimum before stepping, so with minimum 10, step 5 and
        /// quantity 3, +1 gives 15 and 0 gives 10; from 10, -1 gives 5, which is below the minimum
        /// and changes nothing. Per-page pricing changes only the current spread's page by one.
        /// </summary>
        private void ChangeQuantity(int diff) {
            var product = orderLine.Product;

            if (product.SupportsPricesPerOrderLine) {

                int minQty = product.MinimumQuantity;
                int stepIncr = product.QuantityIncrementationStep;

                // On print tool family systems with automatic minimum support, prints per sheet
                // sets both the minimum and the step, e.g. 4 per sheet allows 4, 8, 12.
                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && product.SupportsAutoMinQuantityAndIncrement)
                {
                    minQty = product.DefaultOutputProfileChannel.PrintsPerSheet;
                    stepIncr = minQty;
                }

                var q = Math.Max(minQty, orderLine.Quantity) + diff * stepIncr;
                if (q >= minQty) {
                    orderLine.Quantity = q;
                    foreach (var p in orderLine.Pages)
                        p.Quantity = q;

                    this.QuantityText = ViewState.LocManager.GetString("S_Views_FlexyCompositionEditor_Quantity", orderLine.Quantity);
                }
            }
            else if (product.SupportsPricesPerPage) {

                var productItem = orderLine.Pages[currentPage];
                // The page quantity is lifted to at least 1 before adding diff, so a page at 1
                // goes to 0 on decrement, and a further decrement again gives 0.
                var q = Math.Max(1, productItem.Quantity) + diff;
                productItem.Quantity = q;

                this.QuantityText = ViewState.LocManager.GetString("S_Views_FlexyCompositionEditor_Quantity", q);
            }
        }

        /// <summary>
        /// Shows the whole cliparts tree in a selection dialog and adds the chosen clipart by a
        /// path relative to the cliparts directory name. The dialog's loader is local, so both
        /// callbacks hand it to loaderToDispose and dispose it; cancelling restores the item
        /// selection cleared before the dialog.
        /// </summary>
        private void ChooseAndAddClipart(String title) {
            this.ClosePopup();
            var itm = selectedPageControl.SelectedItem;
            selectedPageControl.Select(null);
            var items = GetClipartItems(DiLandRepository.Current.ClipartsDirectory);
            var listMediaGroup = new ListMediaGroup(null, String.Empty, items, null);
            var loader = new MediaLoader();
            loader.BeginSession(listMediaGroup, true, false);
            var content = new SelectMediaItemProcessView(loader, null, null, null);

            this.OpenDialog(title, content, () => {
                var pm = content.SelectedItem as TemplateMediaItem<FileInfoEx>;
                if (pm != null) {
                    var path = pm.Value.GetRelativePathUntilDirectoryName(DiLandRepository.Current.ClipartsDirectory.Name);
                    selectedPageControl.AddClipart(path);
                }

                this.loaderToDispose = loader;
                this.DisposeLoader();
            }, () => {
                selectedPageControl.Select(itm);
                this.loaderToDispose = loader;
                this.DisposeLoader();
            });
        }

        /// <summary>
        /// Clears the selection while the dialog is open and restores it before running the action,
        /// so the action sees the same selected item. Only photos selected for the current order
        /// line are listed, previewed as they appear for that line.
        /// </summary>
        private void ChoosePhotoAndDoAction(String title, Action<PhotoItem> action) {
            this.ClosePopup();
            var itm = selectedPageControl.SelectedItem;
            selectedPageControl.Select(null);
            var photoLoaderFilter = new AllSelectedPhotosMediaFilter(ViewState.PhotoLoader, null, null, ViewState.CurrentOrderLineGuid);
            foreach (var photoItem in ViewState.PhotoLoader.Items.OfType<PhotoItem>()) {
                photoItem.PreviewMode = PhotoPreviewMode.BasedOnOrderLine;
            }
            var content = new SelectMediaItemProcessView(ViewState.PhotoLoader, null, photoLoaderFilter, null);
            this.OpenDialog(title, content, () => {
                var pm = content.SelectedItem as PhotoItem;
                if (pm != null) {
                    selectedPageControl.Select(itm);
                    action(pm);
                }
            }, () => {
                selectedPageControl.Select(itm);
            });
        }

        /// <summary>
        /// Disposes a loader this view owns before hiding the popup; the popup object stays
        /// referenced and is replaced on the next open.
        /// </summary>
        private void ClosePopup() {
            this.DisposeLoader();
            if (this.currentPopup != null) {
                this.currentPopup.Child = null;
                this.currentPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Popup helper buttons raise ApplicationCommands.New with a command name; this handler
        /// re-executes it with this view as target, so the name reaches the view's command handling
        /// even from inside the popup.
        /// </summary>
        private void commandBinding_Executed(Object sender, ExecutedRoutedEventArgs e) {
            ApplicationCommands.New.Execute(e.Parameter, this);
        }

        /// <summary>
        /// Objects removed from the composition are offered to the working area so they can be
        /// dropped back later; the event's flag asks not to add them twice.
        /// </summary>
        private void composition_ItemRemoved(Object sender, FlexyCutItemEventArgs e) {
            if (e.Object != null) {
                areaControl.AddOnDrop(e.OnlyIfNotExsts, e.Format, e.Object);
            }
        }

        /// <summary>
        /// Renders the dragged element into a 180x180 semi-transparent cursor.
        /// </summary>
        private Cursor CreateCursor(UIElement element) {
            var s = 180d;
            var vb = new Viewbox {
                Width = s,
                Height = s,
                Child = element,
                Stretch = Stretch.Uniform,
                Opacity = 0.8
            };
            return CursorHelper.CreateCursor(vb);
        }

        /// <summary>
        /// Popups open below their anchor button and stay open until closed explicitly, so a click
        /// on a page does not dismiss them.
        /// </summary>
        private Popup CreatePopup(UIElement placementTarget) {
            var popup = new Popup {
                PlacementTarget = placementTarget,
                Placement = PlacementMode.Bottom,
                PopupAnimation = PopupAnimation.None,
                StaysOpen = true,
                AllowsTransparency = true
            };
            return popup;
        }

        /// <summary>
        /// Wraps popup content in a styled border carrying the command binding that forwards helper
        /// button clicks.
        /// </summary>
        private Border CreatePopupContainer() {
            var container = new Border {
                Style = (Style)this.FindResource("ViewPopupContainerStyle"),
                Padding = (Thickness)this.FindResource("FullMargin")
            };
            var cb = new CommandBinding(ApplicationCommands.New);
            cb.Executed += this.commandBinding_Executed;
            container.CommandBindings.Add(cb);
            return container;
        }

        /// <summary>
        /// A page control's edit request. The state is snapshotted first for undo. A selected text
        /// opens the text dialog. Otherwise the selected image, or the page's background image,
        /// opens the image editor with a preview decoded at up to 1000x1000 and the image's current
        /// crop, offsets, scale, stretch mode and commands.
        /// </summary>
        private void currentPageControl_Edit(Object sender, EventArgs e) {
            this.SaveCompositionState();
            this.ClosePopup();

            FlexyPageControl currentPageControl = (FlexyPageControl)sender;
            FlexyTextControl txt = currentPageControl.SelectedItem as FlexyTextControl;
            if (txt != null) {
                currentPageControl.Unselect();
                this.UpdateImageTextControl(currentPageControl, txt);
            }
            else {
                var image = currentPageControl.SelectedItem as FlexyImageControl ?? currentPageControl.SelectedBackgroundPageItemControl as FlexyImageControl;
                if (image != null) {
                    currentPageControl.Select(null);
                    var img = this.composition.ImageProvider.GetBitmapImage(true, image.ImageRefId, image.ImageSource, new Size(1000d, 1000d), new List<ImageCommand>(), image.ImageRef.Angle);
                    var content = new EditImageProcessView(img, image.GetCropSize(), image.CalcXOffsetInPerc(), image.CalcYOffsetInPerc(), image.Scale, image.StretchMode, image.ImageRef.Commands.ToArray());
                    // On accept the new commands are applied and saved before the offsets and
                    // scale are set, and the page is saved again after the image reload is queued.
                    // Cancel reselects the image.
                    this.OpenDialog(String.Empty, content, () => {
                        image.ImageRef.Commands = content.GetCommands();
                        SaveToPages();
                        this.composition.ResetChanges();
                        image.XOffsetInPerc = content.NewXOffsetInPerc;
                        image.YOffsetInPerc = content.NewYOffsetInPerc;
                        image.Scale = content.NewScale;
                        image.EnqueueReloadImage();
                        currentPageControl.Select(image);
                        this.SaveToPages();
                    }, () => {
                        currentPageControl.Select(image);
                    });
                }
            }
        }

        /// <summary>
        /// Keeps one selected page across the spread: the sender becomes the selected page and
        /// every other displayed page is unselected. On Welsalio systems the whole button bar is
        /// rebuilt so the gloss highlight follows the selection.
        /// </summary>
        private void currentPageControl_SelectionChanged(Object sender, EventArgs e) {
            this.selectedPageControl = (FlexyPageControl)sender;
            this.selectedPageItemControl = this.selectedPageControl.SelectedItem;
            foreach (var control in openedPageControls) {
                if (control != sender) {
                    control.Unselect();
                }
            }

            if (DiLandApp.Core.SystemSettings.IsWelsalio)
            {
                this.AddButtons();
            }
        }

        /// <summary>
        /// Finds the spread containing fPage. isRightPage becomes true after the first real page of
        /// a spread is passed, so for a spread [3, 4] and page 4 the spread is shown with its last
        /// control selected. Filler indexes are skipped; a page in no spread displays nothing.
        /// </summary>
        private void DisplayPage(FlexyPage fPage) {
            int pageNumber = 0;
            foreach (SpreadInfo spreadInfo in this.spreads)
            {
                Boolean isRightPage = false;
                foreach (int index in spreadInfo.Pages)
                {
                    if (index >= 0)
                    {
                        FlexyPage p = composition.Pages[index];
                        if (p == fPage)
                        {
                            DisplayPage(pageNumber, isRightPage);
                            return;
                        }

                        isRightPage = true;
                    }
                }

                pageNumber++;
            }
        }

        /// <summary>
        /// Renders one spread. Spreads are recomputed and the index is clamped, e.g. 7 with 5
        /// spreads becomes 4 and -1 becomes 0; with no spreads the indexer throws. The pages of the
        /// spread and of both neighbours are queued for image preparation, and the previous page
        /// controls are released before new ones are built.
        /// </summary>
        private void DisplayPage(int page, Boolean selectLast = false) {
            var pageToRender = new List<int>();
            this.spreads = orderLine.Product.GetSpreads(orderLine, this.composition);
            if (page < 0)
            {
                page = 0;
            }
            else if (page >= this.spreads.Count)
            {
                page = this.spreads.Count - 1;
            }

            SpreadInfo spreadInfo = this.spreads[page];
            pageToRender.AddRange(spreadInfo.Pages);
            if (page < this.spreads.Count - 1)
            {
                pageToRender.AddRange(this.spreads[page + 1].Pages);
            }

            if (page > 0)
            {
                pageToRender.AddRange(this.spreads[page - 1].Pages);
            }

            ICollection<int> indexes = spreadInfo.Pages;
            this.CurrentPageText = spreadInfo.Title;

            ReleaseOpenedPageControls();
            container.Children.Clear();

            // The smallest container size over all spreads, used to cap the composition row.
            Size compositionContainerMaxSize = this.GetCompositionContainerMaxSize();

            // The working area row is collapsed on IxvonoQuickLab and Welsalio systems and for any
            // product not priced per order line.
            Boolean workingAreaTurnedVisible = true;
            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
            {
                workingAreaTurnedVisible = true;
            }
            else
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                workingAreaTurnedVisible = false;
            }
            else
                if (DiLandApp.Core.SystemSettings.IsWelsalio)
            {
                workingAreaTurnedVisible = false;
            }

            if (orderLine.Product.SupportsPricesPerOrderLine == false)
            {
                workingAreaTurnedVisible = false;
            }

            if (orderLine.Product.SupportsPricesPerOrderLine == false)
            {
                workingAreaTurnedVisible = false;
            }

            if (workingAreaTurnedVisible == false)
            {
                workingAreaRowDef.Height = new GridLength(0);
            }
            else
            if (this.ActualWidth > this.ActualHeight)
            {
                var diff = this.ActualHeight - 290;
                if (diff > compositionContainerMaxSize.Height)
                {
                    compositionRowDef.Height = new GridLength(compositionContainerMaxSize.Height);
                }
                else
                {
                    workingAreaRowDef.Height = new GridLength(0, GridUnitType.Auto);
                }
            }
            else
            {
                // Portrait: with a height of 1000 the container is capped at the maximum height
                // only if that is below 600, and the working area takes a third, about 333, with
                // pages aligned to the bottom.
                var temp = this.ActualHeight / 5 * 3;
                if (temp > compositionContainerMaxSize.Height)
                {
                    container.Height = compositionContainerMaxSize.Height;
                }

                workingAreaRowDef.Height = new GridLength(this.ActualHeight / 3);
                container.VerticalAlignment = VerticalAlignment.Bottom;
            }

            // A single-page spread is added directly; multi-page spreads are laid out in one row,
            // with -1 rendered as a white filler and -2 as a transparent one.
            if (indexes.Count == 1)
            {
                int index = indexes.First();
                FlexyPageControl pageControl = new FlexyPageControl(composition.Pages[index]);
                container.Children.Add(pageControl);
                openedPageControls.Add(pageControl);
            }
            else
            {
                UniformGrid g = new UniformGrid { Rows = 1 };
                g.HorizontalAlignment = HorizontalAlignment.Center;
                foreach (int index in indexes)
                {
                    if (index == -1)
                    {
                        g.Children.Add(new Grid { Background = Brushes.White });
                    }
                    else if (index == -2)
                    {
                        g.Children.Add(new Grid { Background = Brushes.Transparent });
                    }
                    else
                    {
                        FlexyPageControl p = new FlexyPageControl(composition.Pages[index]);
                        g.Children.Add(p);
                        openedPageControls.Add(p);
                    }
                }

                container.Children.Add(g);
            }

            Brush designColor = this.FindResource("ViewForegroundBrush") as Brush;
            if (designColor != null)
            {
                var first = container.Children.OfType<FrameworkElement>().FirstOrDefault();
                if (first != null)
                {
                    // A dashed outline, sized like the first child and not hit-testable, is drawn
                    // over the pages in the view's foreground colour.
                    var rIncollable = new Rectangle { StrokeDashArray = new DoubleCollection(new List<double>() { 2, 2 }), Fill = Brushes.Transparent, Stroke = designColor, IsHitTestVisible = false, Width = first.Width, Height = first.Height };
                    container.Children.Add(rIncollable);
                }
            }

            this.currentPage = page;

            
            // Handlers are attached here and removed again in ReleaseOpenedPageControls; any
            // handler added in one place needs its counterpart in the other. Every mouse press on
            // a page snapshots the composition for undo.
            foreach (FlexyPageControl p in openedPageControls)
            {
                p.Edit += this.currentPageControl_Edit;
                p.SelectionChanged += this.currentPageControl_SelectionChanged;
                p.ContentChanged += this.p_ContentChanged;
                p.ItemCut += this.p_ItemCut;
                p.ItemRemoved += this.p_ItemRemoved;
                p.EditPageMode = this.currentEditPageMode;
                p.CreativeLayoutMode = this.currentCreativeLayoutMode;
                p.PreviewMouseDown += (sender, e) => SaveCompositionState();
            }

            // The first or, when coming backwards, the last page control selects itself once
            // loaded, which also makes it the selected page through SelectionChanged.
            var pControl = selectLast ? openedPageControls.LastOrDefault() : openedPageControls.FirstOrDefault();
            if (pControl != null)
            {
                pControl.Loaded += (sender, e) => {
                    FlexyPageControl p = (FlexyPageControl)sender;
                    p.Select(null);
                };
            }

            List<FlexyPage> lst = new List<FlexyPage>();
            foreach (int index in pageToRender)
            {
                if (index >= 0)
                {
                    lst.Add(this.composition.Pages[index]);
                }
            }

            this.composition.FlexyImageAsyncPreparer.EnqueuePages(lst);
            var desiredBackgroundColor = Colors.Transparent;

            // With preview data, the stencil image fixes the frame: the first of foreground or
            // background image is fitted into the preview area, reduced to the page rectangle
            // given in stencil coordinates, then enlarged to the page's aspect ratio. The
            // container is then positioned absolutely there.
            var previewData = orderLine.Product.GetFlexyCompositionPreviewData(orderLine, page, this.composition.Pages.Count);
            if (previewData != null)
            {
                var imgToGet = new BitmapSource[] { previewData.ForegroundImage, previewData.BackgroundImage };
                BitmapSource img = imgToGet.FirstOrDefault(x => x != null);
                if (img != null)
                {
                    backgroundStencil.Source = previewData.BackgroundImage;
                    foregroundStencil.Source = previewData.ForegroundImage;

                    Rect r = SizeUtils.GetInnerRect(new Rect(0, 0, containerPreviewArea.ActualWidth, containerPreviewArea.ActualHeight), new Size(img.Width, img.Height));
                    r = SizeUtils.GetReducedRect(previewData.PageSizeBasedOnBackgroundImage, previewData.PagePositionBasedOnBackgroundImage, r);
                    r = SizeUtils.GetOuterRect(r, new Size(this.composition.Pages[page].Width, this.composition.Pages[page].Height));
                    
                    container.Margin = new Thickness(r.X, r.Y, 0, 0);
                    container.Width = r.Width;
                    container.Height = r.Height;
                    container.HorizontalAlignment = HorizontalAlignment.Left;
                    container.VerticalAlignment = VerticalAlignment.Top;
                }
            }
            else
            {
                backgroundStencil.Source = null;
                foregroundStencil.Source = null;

                container.Margin = new Thickness(0, 0, 0, 0);
                container.Width = double.NaN;
                container.Height = double.NaN;
                container.HorizontalAlignment = HorizontalAlignment.Center;
                container.VerticalAlignment = VerticalAlignment.Center;

                // Without a stencil, pages sit centred and their transparent areas show a mid grey
                // instead of letting a background through.
                desiredBackgroundColor =  Color.FromArgb(255, 170, 170, 170);
            }


            foreach (var p in openedPageControls)
            {
                p.SetTransparentBackground(desiredBackgroundColor);
                if (DiLandApp.Core.SystemSettings.IsWelsalio == true)
                {
                    p.UseSmartPoints = false;
                }
            }
            
        }

        /// <summary>
        /// Stops background image preparation and detaches the pages-changed handler before
        /// dropping the composition; Undo calls it before rebuilding from XML.
        /// </summary>
        private void DisposeComposition() {
            if (composition != null)
            {
                composition.FlexyImageAsyncPreparer.Stop();
                composition.PagesChanged -= this.WhenCompositionPagesChanged;
                composition = null;
            }
        }

        private void DisposeLoader() {
            if (this.loaderToDispose != null) {
                this.loaderToDispose.Stop();
                this.loaderToDispose.Items.Clear();
                this.loaderToDispose.Dispose();
                this.loaderToDispose = null;
            }
        }

        /// <summary>
        /// Copies each file into the cliparts directory by file name, overwriting a clipart of the
        /// same name, then opens the clipart chooser. Null or empty input does nothing.
        /// </summary>
        private void DoAddClipartsFromFiles(ICollection<String> files) {
            if (files != null && files.Count > 0) {
                var dir = DiLandRepository.Current.ClipartsDirectory;
                foreach (String file in files) {
                    string fileName =  System.IO.Path.GetFileName(file);
                    File.Copy(file, dir.GetChildFile(fileName).FullName, true);
                }

                this.OpenCliparts(openClipartsButton);
            }
        }

        /// <summary>
        /// Imports photos on a pool thread: files are copied into a temporary directory under
        /// unique names, loaded as a media group into the shared photo loader, and each photo is
        /// prepared and added to the order line as an image. A photo that throws during preparation
        /// is flagged with FileFormatError and skipped. After the commit, the UI thread hides the
        /// wait display and opens the photo popup.
        /// </summary>
        private void DoAddPhotosFromFiles(ICollection<String> files) {
            if (files != null && files.Count > 0) {
                this.FindAncestor<IOrderView>().DisplayWait();
                ThreadPool.QueueUserWorkItem(state1 => {
                    using (var tempContext = new TemporaryContext()) {
                        var dir = tempContext.GetDirectory();
                        foreach (var file in files) {
                            var fileName = dir.GetUniqueChildFile(System.IO.Path.GetFileName(file));
                            File.Copy(file, fileName.FullName, true);
                        }

                        var viewState = ViewNavigator.ViewState;
                        var acceptor = Helper.GetDrariNooryMediaGroupAcceptor(false);
                        var mediaGroup = new DrariNooryMediaGroup(viewState.Order, dir.FullName, acceptor, viewState.MediaGroup);
                        viewState.PhotoLoader.BeginSession(mediaGroup, true, true);
                        viewState.PhotoLoader.Start();
                        viewState.PhotoLoader.Resume();
                        mediaGroup.AddItems();
                        foreach (var photoItem in mediaGroup.Items.OfType<PhotoItem>()) {
                            try {
                                photoItem.Selected = true;
                                photoItem.Initialize();
                                photoItem.Copy();
                                photoItem.GenerateReducedFile();
                                photoItem.GenerateThumbnail();
                                photoItem.Product = this.orderLine.Product;
                                photoItem.CurrentOrderLineGuid = viewState.CurrentOrderLineGuid;
                                photoItem.PaperType = viewState.PaperType;
                                photoItem.ProductFrame = null;
                                photoItem.Quantity = 1;
                                var oli = photoItem.GetOrderLineImage();
                                orderLine.Images.Add(oli);
                            }
                            catch (Exception)
                            {
                                photoItem.FileFormatError = true;
                                continue;
                            }
                        }

                        viewState.UnitOfWork.CommitChanges();
                    }

                    Dispatcher.Invoke(new Action(() => {
                        this.FindAncestor<IOrderView>().HideWait();
                        if (this.openPhotosButton != null)
                        {
                            this.OpenPhotos(this.openPhotosButton);
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Unselects all pages, then on the UI thread saves, serializes the composition into the
        /// order line, rebuilds its pages from it and moves to the next view, after the same short
        /// pause used to let the wait display appear.
        /// </summary>
        private void DoConfirm() {
            foreach (var control in openedPageControls) {
                control.Unselect();
            }

            FindAncestor<IOrderView>().DisplayWait();
            ThreadPool.QueueUserWorkItem(state => {
                Thread.Sleep(200);
                Dispatcher.Invoke(new Action(() => {
                    this.SaveToPages();
                    orderLine.FlexyCompositionXml = composition.GetNode().ToString();
                    orderLine.CreatePagesFromFlexyComposition();
                    ViewNavigator.ActivateNextView();
                }));
            });
        }

        /// <summary>
        /// Collects backgrounds from the view state's theme, from the themes under the product,
        /// product-type and default theme categories, and from the default and system background
        /// categories. Invalid or null categories are skipped and duplicates removed.
        /// </summary>
        private List<ProductBackground> GetAllAvailableBackgrounds() {
            var qbss = new List<ProductBackground>();
            var viewState = ViewNavigator.ViewState;
            var settings = Settings.GetSettings(viewState.UnitOfWork);
            var pcs = new List<PresentationCategory>();
            var qbPCs = new List<PresentationCategory>();
            if (viewState.QuickBookTheme != null) pcs.Add(viewState.QuickBookTheme.BackgroundPresentationCategory);
            if (viewState.Product != null) {
                qbPCs.Add(viewState.Product.ThemePresentationCategory);
                var pt = viewState.Product.GetThemePresentationCategoryByProductType();
                if (pt != null) qbPCs.Add(pt);
            }

            qbPCs.Add(settings.DefaultQuickBookThemePresentationCategory);
            foreach (var pc in qbPCs) {
                if (pc != null && pc.IsValidPresentationCategory() == true) {
                    var qbts = pc.GetAllChildrenByType<QuickBookTheme>();
                    foreach (var qbt in qbts) {
                        pcs.Add(qbt.BackgroundPresentationCategory);
                    }
                }
            }

            pcs.Add(settings.DefaultBackgroundPresentationCategory);
            pcs.Add(settings.SystemBackgroundPresentationCategory);
            foreach (PresentationCategory pc in pcs) {
                if (pc != null && pc.IsValidPresentationCategory() == true) {
                    qbss.AddRange(pc.GetAllChildrenByType<ProductBackground>());
                }
            }
            return qbss.Distinct().ToList();
        }

        /// <summary>
        /// Returns the first valid category in priority order: theme, product, default, system;
        /// null when none is valid.
        /// </summary>
        private PresentationCategory GetBackgroundPresentationCategory() {
            var viewState = ViewNavigator.ViewState;
            var settings = Settings.GetSettings(viewState.UnitOfWork);
            var pcs = new List<PresentationCategory>();
            if (viewState.QuickBookTheme != null) pcs.Add(viewState.QuickBookTheme.BackgroundPresentationCategory);
            if (viewState.Product != null) pcs.Add(viewState.Product.BackgroundPresentationCategory);
            pcs.Add(settings.DefaultBackgroundPresentationCategory);
            pcs.Add(settings.SystemBackgroundPresentationCategory);

            foreach (var pc in pcs)
            {
                if (pc != null && pc.IsValidPresentationCategory() == true)
                {
                    return pc;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the clipart tree recursively. A directory with subdirectories yields one group
        /// per non-empty subdirectory and ignores its own files; a leaf directory yields its PNGs.
        /// Entries that throw are skipped.
        /// </summary>
        private List<MediaItem> GetClipartItems(DirectoryInfoEx directory) {
            var items = new List<MediaItem>();
            var subDirs = directory.GetDirectories("*");
            if (subDirs.Count > 0) {
                foreach (DirectoryInfoEx dir in subDirs) {
                    try {
                        var childItems = this.GetClipartItems(dir);
                        if (childItems.Count == 0) continue;
                        // Default.icon is preferred over Auto.icon as the group icon. A group with
                        // Default.icon gets an empty title; otherwise the directory name is shown.
                        var iconFile = new[] { dir.GetChildFile("Default.icon"), dir.GetChildFile("Auto.icon") }.FirstOrDefault(x => x.Exists);
                        var useDir = dir.GetChildFile("Default.icon").Exists == false;
                        var mg = new ListMediaGroup(null, useDir ? dir.Name : String.Empty, childItems, iconFile != null ? iconFile.FullName : null);
                        mg.ShowDescription = false;
                        items.Add(mg);
                    }
                    catch {
                        // ignora..
                    }
                }

                return items;
            }
            else {
                var files = Directory.GetFiles(directory.FullName, "*.png", SearchOption.TopDirectoryOnly);
                foreach (var file in files) {
                    try {
                        var fileInfo = new FileInfoEx(file);
                        // Thumbnails are generated once as a .thumb file next to the PNG, fitted
                        // inside 300x300, and reused on later scans.
                        var thumbnailFileInfo = fileInfo.GetFileWithChangedExtension(".thumb");
                        if (thumbnailFileInfo.Exists == false) {
                            using (var img = ImagingUtils.OpenResizedImage(file, new Size(300, 300), ImageDecodeResizeMode.Inner, 0)) {
                                img.Save(thumbnailFileInfo.FullName, ImageFileFormat.Png, 90);
                            }
                        }

                        var i = new Image { Source = ImagingUtils.GetBitmapImage(thumbnailFileInfo.FullName, true) };
                        var vb = new Viewbox();
                        vb.Child = i;
                        vb.Stretch = Stretch.Uniform;
                        vb.Width = 300;
                        vb.Height = 300;
                        var tmi = new TemplateMediaItem<FileInfoEx>(new FileInfoEx(file), vb);
                        items.Add(tmi);
                    }
                    catch {
                        // ignora..
                    }
                }

                ImageSource emptyFolderBmp;
                // Without a Default.icon, an Auto.icon is rendered as a 2x2 grid of up to three
                // thumbnails, padded with empty cells, with the empty-folder image in the fourth
                // cell. It is rewritten on each scan and not made when there are no thumbnails.
                if (directory.GetChildFile("Default.icon").Exists == false) {
                    emptyFolderBmp = GetImageHelper.GetImage("Media", "EmptyFolder.png");
                    var lst = directory.GetFiles("*.thumb").Take(3).ToList();
                    if (lst.Count > 0) {
                        var tempWrapPanel = new UniformGrid { Rows = 2, Columns = 2, Width = 300, Height = 300 };
                        foreach (var c in lst) {
                            tempWrapPanel.Children.Add(new Image { Source = ImagingUtils.GetBitmapImageOrNull(c.FullName, true) });
                        }

                        while (tempWrapPanel.Children.Count < 3) {
                            tempWrapPanel.Children.Add(new Grid());
                        }

                        tempWrapPanel.Children.Add(new Image { Source = emptyFolderBmp });
                        tempWrapPanel.SaveToFileAsPng(96, 96, directory.GetChildFile("Auto.icon").FullName);
                    }
                }

                return items;
            }
        }

        /// <summary>
        /// For each spread, page widths are summed and the height of its last page is used, e.g.
        /// two 100x150 pages give 200x150; that size is fitted into the owning OrderCreationView.
        /// The fitted size with the smallest height wins, and later spreads with equal or greater
        /// height are skipped. At least one spread is required, or reading ret.Value throws.
        /// </summary>
        private Size GetCompositionContainerMaxSize() {
            var owner = container.FindAncestor<OrderCreationView>();

            List<SpreadInfo> sheets = this.orderLine.Product.GetSpreads(this.orderLine, this.composition);
            Size? ret = null;
            foreach (var sheet in sheets)
            {
                var sz = new Size(0, 0);
                foreach (var index in sheet.Pages)
                {
                    Size pz = this.orderLine.Product.GetPageSize(this.orderLine, index);
                    sz.Height = pz.Height;
                    sz.Width += pz.Width;
                }

                Size szInner = SizeUtils.GetInnerSize(sz, new Size(owner.ActualWidth, owner.ActualHeight));
                if (ret.HasValue)
                {
                    if (szInner.Height >= ret.Value.Height)
                    {
                        continue;
                    }
                }

                ret = szInner;
            }

            return ret.Value;
        }

        /// <summary>
        /// Popup helper button that sends its command name through ApplicationCommands.New; on
        /// IxvonoQuickLab it is taller for touch use.
        /// </summary>
        private Button GetHelperButton(String content, String command) {
            var button = new Button { 
                Style = (Style)this.FindResource("DialogViewHelperButtonStyle"), 
                Content = ViewState.LocManager.GetString(content), Margin = (Thickness)this.FindResource("LeftMargin"), Command = ApplicationCommands.New, CommandParameter = command };
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                button.MinHeight = 60;
            }
            return button;
        }

        /// <summary>
        /// Photos are referenced in the composition by their flexy id as file images.
        /// </summary>
        private FlexyImageRef GetImageRefFromPhotoItem(PhotoItem photoItem) {
            var imageRefId = photoItem.FlexyImageRefId;
            return new FlexyImageRef(imageRefId, FlexyImageSource.File);
        }

        /// <summary>
        /// Starts in MoveContent mode for Kis and Welsalio systems, ID photo card and single-side
        /// photo card products, and themes with an SLTheme; every other case starts in MoveBox.
        /// </summary>
        private FlexyEditPageCreativeLayoutMode GetInitialFlexyCreativeLayoutMode()
        {
            if (DiLandApp.Core.SystemSettings.IsKis)
            {
                return FlexyEditPageCreativeLayoutMode.MoveContent;
            }



            if (this.orderLine.Product is IDPhotoCardPackagePrintProduct)
            {
                return FlexyEditPageCreativeLayoutMode.MoveContent;
            }

            if (this.orderLine.Product is SingleSidePhotoCardProduct)
            {
                return FlexyEditPageCreativeLayoutMode.MoveContent;
            }

            
            if (DiLandApp.Core.SystemSettings.IsWelsalio == true)
            {
                return FlexyEditPageCreativeLayoutMode.MoveContent;
            }


            if (this.orderLine.QuickBookTheme != null && this.orderLine.QuickBookTheme.SLTheme.HasContent())
            {
                return FlexyEditPageCreativeLayoutMode.MoveContent;
            }
            

            return FlexyEditPageCreativeLayoutMode.MoveBox;
        }

        private FlexyEditPageMode GetInitialFlexyEditPageMode() {
            return FlexyEditPageMode.Locked;
        }

        /// <summary>
        /// Builds a metro icon: a circle filled with the given background, the icon in a white
        /// style when filled and the plain style otherwise, then a 3-unit ring. Icons are 70 units
        /// on IxvonoQuickLab and 50 elsewhere.
        /// </summary>
        private Grid GetMetroButtonContent(String icon, Brush background)
        {
            double imageSize = 50;
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab == true)
            {
                imageSize = 70;
            }

            var g = new Grid();
            g.Margin = new Thickness(2);
            g.Children.Add(new Ellipse { Fill = background != null ? background : Brushes.Transparent });
            string style = "MetroWithoutCircle";
            if (background != null)
            {
                style = "WhiteMetroWithoutCircle";
            }
            g.Children.Add(new Image { Source = GetImageHelper.GetImage(style, icon), Height = imageSize, Width = imageSize });
            g.Children.Add(new Ellipse { Stroke = (Brush)FindResource("ViewForegroundBrush"), StrokeThickness = 3 });
            return g;
        }

        /// <summary>
        /// Creates and starts the asynchronous image preparer and hooks page and item events. The
        /// CreativeLimited flag can only be turned on here, by system rules, never cleared. The
        /// layout calculator follows the application feature switch.
        /// </summary>
        private void InitializeComposition() {
            composition.FlexyImageAsyncPreparer = new FlexyImageAsyncPreparer(composition.ImageProvider);
            composition.FlexyImageAsyncPreparer.Start();
            composition.PagesChanged += this.WhenCompositionPagesChanged;
            composition.ItemRemoved += this.composition_ItemRemoved;
            if (composition.Behaviour.CreativeLimited || this.IsCreativeLimited()) {
                composition.Behaviour.CreativeLimited = true;
            }

            composition.Behaviour.SupportsLayoutCalculator = DiLandApp.Core.Features.LayoutCalculator;
        }

        /// <summary>
        /// SLPro and DSLab systems are never limited, IxvonoQuickLab always is, and print tool
        /// family systems are limited only for QuickBook products in MyCalendar style.
        /// </summary>
        private Boolean IsCreativeLimited() {

            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
            {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                return true;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
            {
                QuickBookProduct product = orderLine.Product as QuickBookProduct;
                if (product != null && product.QuickBookStyle == QuickBookStyle.MyCalendar)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces all items on the current spread's first page with one 100x50 image per selected
        /// photo, using the composition's default border, then lets the page shuffle them into
        /// place.
        /// </summary>
        private void mic_SelectionChangedPhoto(Object sender, SelectionChangedEventArgs e) {
            var fPage = composition.Pages[this.currentPage];
            var mic = (MediaItemsControl)sender;
            fPage.Items.Clear();
            foreach (PhotoItem photoItem in mic.SelectedItems)
            {
                FlexyImage fImg = new FlexyImage(fPage, null)
                {
                    ImageRefId = photoItem.FlexyImageRefId,
                    ImageSource = FlexyImageSource.File,
                    Width = 100,
                    Height = 50,
                    BorderBrush = this.composition.DefaultImageBorderBrush,
                    BorderThickness = this.composition.DefaultImageBorderThickness
                };

                fPage.Items.Add(fImg);
            }

            fPage.Shuffle();
        }

        /// <summary>
        /// Every navigation method saves the displayed pages first, so edits are persisted before
        /// their controls are released.
        /// </summary>
        private void MoveToFirstPage() {
            this.SaveToPages();
            this.DisplayPage(0, false);
        }

        private void MoveToLastPage() {
            this.SaveToPages();
            this.DisplayPage(spreads.Count - 1, false);
        }

        /// <summary>
        /// Moves within the spread before changing spread. With two pages and the left one
        /// selected, the right is selected; from the right, the next spread opens. With no selected
        /// page, IndexOf gives -1 and the first control is selected.
        /// </summary>
        private void MoveToNextPage() {
            this.SaveToPages();
            var ind = openedPageControls.IndexOf(selectedPageControl);
            if (ind < openedPageControls.Count - 1) {
                openedPageControls[ind + 1].Select(null);
            }
            else {
                this.DisplayPage(this.currentPage + 1, false);
            }
        }

        /// <summary>
        /// Mirror of MoveToNextPage; arriving at the previous spread selects its last page control.
        /// With no selected page the previous spread opens directly.
        /// </summary>
        private void MoveToPreviousPage() {
            this.SaveToPages();
            var ind = openedPageControls.IndexOf(selectedPageControl);
            if (ind > 0) {
                openedPageControls[ind - 1].Select(null);
            }
            else {
                this.DisplayPage(this.currentPage - 1, true);
            }
        }

        private void OnSelectedImage(Action<FlexyImageControl> action) {
            this.OnSelectedPageItem<FlexyImageControl>(action);
        }

        /// <summary>
        /// Runs an action on the selected page after an undo snapshot; does nothing when no page is
        /// selected.
        /// </summary>
        private void OnSelectedPage(Action<FlexyPageControl> action) {
            if (selectedPageControl != null) {
                this.SaveCompositionState();
                action(selectedPageControl);
            }
        }

        private void OnSelectedPageItem(Action<FlexyPageItemControl> action) {
            this.OnSelectedPage(page => {
                var selectedItem = page.SelectedItem;
                if (selectedItem != null) {
                    action(selectedItem);
                }
            });
        }

        /// <summary>
        /// Runs the action only when the selected page has a selected item of type T.
        /// </summary>
        private void OnSelectedPageItem<T>(Action<T> action) where T : FlexyPageItemControl {
            this.OnSelectedPage(page => {
                var selectedItem = page.SelectedItem as T;
                if (selectedItem != null) {
                    action(selectedItem);
                }
            });
        }

        private void OnSelectedText(Action<FlexyTextControl> action) {
            this.OnSelectedPageItem<FlexyTextControl>(action);
        }

        /// <summary>
        /// Opens the background popup, but only when a valid background category exists; the list
        /// itself comes from all available backgrounds. Colour backgrounds are dragged as "fFill"
        /// with a rectangle brush, the others as "fBackground" image references by global id.
        /// </summary>
        private void OpenBackgrounds(UIElement button) {
            var bgPC = this.GetBackgroundPresentationCategory();
            if (bgPC == null)
                return;


            var bgs = this.GetAllAvailableBackgrounds().Select(x => new PresentationItemMediaItem(x)).Cast<MediaItem>().ToList();
            var mediaGroup = new ListMediaGroup(null, String.Empty, bgs, null);
            var info = new MediaItemsControlInfo(mediaGroup);
            
            // The change-from-photo action depends on the product, and apply-to-all only appears
            // with more than one page.
            if (orderLine.Product.CanChangeBackgroundFromPhoto)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ChangeBackgroundFromPhoto", "ChangeBackgroundFromPhoto"));
            }

            if (composition.Pages.Count > 1)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ApplyBackgroundToAllPages", "ApplyBackgroundToAllPages"));
            }
            info.OnSelectionChanged = mediaItem => this.SelectBackground(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) => {
                var bg = mediaItem as PresentationItemMediaItem;
                if (bg != null) {
                    this.customCursor = this.CreateCursor(bg.CreateDragControl());
                    var fImg = bg.Item.GlobalUniqueId.ToString();
                    var c = bg.CreateDragControl();
                    if (bg.Item is ProductColorBackground) {
                        var e = new DataObject("fFill", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyRectangleDataObjectInfo() { Background = ((ProductColorBackground)bg.Item).ConvertColorToBrush() } });
                        DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
                    }
                    else
                    {
                        var e = new DataObject("fBackground", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(fImg, FlexyImageSource.Background)) });
                        DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
                    }
                    
                }
            };

            OpenMediaItemsControlPopup(button, info);
        }

        /// <summary>
        /// Every branch opens the same clipart chooser; on IxvonoQuickLab a NullReferenceException
        /// from it is logged instead of propagating. The anchor button is not used.
        /// </summary>
        private void OpenCliparts(UIElement button)
        {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                try
                {
                    this.ChooseAndAddClipart(string.Empty);
                }
                catch (NullReferenceException ex)
                {
                    Logger.Error(ex);
                }
                return;
            }

               if (DiLandApp.Core.SystemSettings.IsKis)
            {
                this.ChooseAndAddClipart(string.Empty);
                return;
            }

            
            this.ChooseAndAddClipart(string.Empty);
        }

        /// <summary>
        /// Lists backgrounds for the order line's Lanrenex theme and graphic, filtered by the
        /// template page type and ratio at the position of the first displayed page. Selection and
        /// drag both reference the background by its id as a LanrenexGraphicPage image.
        /// </summary>
        private void OpenFlexyBackgrounds(UIElement button) {
            var nav = ViewNavigator;
            var product = nav.ViewState.Product;
            var items = new List<MediaItem>();

            var fPage = this.openedPageControls.First().FlexyPage;
            var imgSize = new Size(fPage.Width, fPage.Height);
            var fPageIndex = composition.Pages.IndexOf(fPage);
            var templatePage = product.GetTemplatePageByPosition(fPageIndex, composition.Pages.Count);
            var lanrenexReader = DiLandRepository.Current.DalvoVik;
            var bgs = lanrenexReader.GetBackgrounds(orderLine.LanrenexFlexyThemeID, orderLine.LanrenexFlexyGraphicID, templatePage.DalvoVikBackgroundType, templatePage.DalvoVikRatio);
            foreach (var bg in bgs)
            {
                var i = new Image { Source = lanrenexReader.GetImage(bg.Image) };
                var vb = new Viewbox();
                vb.Child = i;
                vb.Stretch = Stretch.Uniform;
                vb.Width = fPage.Width;
                vb.Height = fPage.Height;
                var tmi = new TemplateMediaItem<LanrenexFlexyBackground>(bg, vb);
                items.Add(tmi);
            }

            var mediaGroup = new ListMediaGroup(null, "", items, null);
            var info = new MediaItemsControlInfo(mediaGroup);
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ChangeBackgroundFromPhoto", "ChangeBackgroundFromPhoto"));
            if (composition.Pages.Count > 1)
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ApplyBackgroundToAllPages", "ApplyBackgroundToAllPages"));
            info.OnSelectionChanged = mediaItem => this.SelectFlexyBackground(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) => {
                var bg = mediaItem as TemplateMediaItem<LanrenexFlexyBackground>;
                if (bg != null)
                {
                    var b = bg.Value;
                    this.customCursor = this.CreateCursor(bg.CreateDragControl());
                    var c = bg.CreateDragControl();
                    var e = new DataObject("fBackground", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(b.BackgroundID.ToString(), FlexyImageSource.LanrenexGraphicPage)) });
                    DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
                }
            };

            OpenMediaItemsControlPopup(button, info);
        }

        /// <summary>
        /// Lists every PNG under the masks directory, skipping files ending in ".m.png", as frames.
        /// Selecting one applies it to the selected image; dragging carries the file name as
        /// decorator id.
        /// </summary>
        private void OpenFrames(UIElement button) {
            var nav = ViewNavigator;
            var product = nav.ViewState.Product;
            var items = new List<MediaItem>();

            var fPage = this.openedPageControls.First().FlexyPage;
            var imgSize = new Size(fPage.Width, fPage.Height);
            var fPageIndex = this.composition.Pages.IndexOf(fPage);
            var lanrenexReader = DiLandRepository.Current.DalvoVik;
            var src = DiLandRepository.Current.MasksDirectory;
            var paths = Directory.GetFiles(src.FullName, "*.png", SearchOption.AllDirectories);
            foreach (var path in paths)
            {
                if (path.EndsWith(".m.png", StringComparison.OrdinalIgnoreCase)) continue;
                var i = new Image { Source = ImagingUtils.GetBitmapImage(path, true) };
                var vb = new Viewbox { Child = i, Stretch = Stretch.Uniform, Width = fPage.Width, Height = fPage.Height };
                items.Add(new TemplateMediaItem<FileInfoEx>(new FileInfoEx(path), vb));
            }

            var mediaGroup = new ListMediaGroup(null, "", items, null);
            var info = new MediaItemsControlInfo(mediaGroup);
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_RemoveFrame", "RemoveDecorator"));
            info.OnSelectionChanged = mediaItem => this.SelectFlexyDecorator(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) => {
                var mi = mediaItem as TemplateMediaItem<FileInfoEx>;
                if (mi != null)
                {
                    var decorator = mi.Value;
                    this.customCursor = this.CreateCursor(mi.CreateDragControl());
                    var c = mi.CreateDragControl();
                    var e = new DataObject("fDecorator", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyDecoratorDataObjectInfo() { DecoratorRefId = mi.Value.Name } });
                    DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
                }
            };

            this.OpenMediaItemsControlPopup(button, info);
        }

        /// <summary>
        /// Renders a preview for each layout of the first displayed page's template group, ordered
        /// by number of images, using the layouts provider that matches the page's layout area
        /// size. User image slots are drawn as coloured rectangles and fixed images are decoded at
        /// up to 500x500.
        /// </summary>
        private void OpenLayouts(UIElement button) {
            MediaItem mediaItemWithNoErrors = null;
            var tempNav = ViewNavigator;
            var nav = tempNav;
            var product = nav.ViewState.Product;
            var items = new List<MediaItem>();
            var fPage = openedPageControls.First().FlexyPage;
            var imgSize = new Size(fPage.Width, fPage.Height);
            var fPageIndex = composition.Pages.IndexOf(fPage);
            var templatePage = product.GetTemplatePageByPosition(fPageIndex, composition.Pages.Count);
            var layoutsProvider = templatePage.LayoutsProvider;
            layoutsProvider = orderLine.GetFlexyLayoutsProviderBySize(fPage.LayoutArea.Width, fPage.LayoutArea.Height);
            var layouts = layoutsProvider.GetPageLayoutsByGroup(templatePage.GetLayoutGroupId()).OrderBy(x => x.NumberOfImages);
            // The popup scrolls to the first layout whose image count equals the number of user
            // images with an id on the selected page, 1 when no page is selected.
            int numberOfUsedImages = 1;
            if (selectedPageControl != null)
            {
                numberOfUsedImages = selectedPageControl.FlexyPage.Items.OfType<FlexyImage>().Where(x => x.IsUserImage && x.ImageRefId.HasContent() == true).Count();
            }

            foreach (var layout in layouts)
            {
                var c = new Canvas { Width = fPage.Width, Height = fPage.Height, ClipToBounds = true };

                if (DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    c.Background = new BrushConverter().ConvertFromInvariantString("#EDC951") as Brush;
                }
                else
                {
                    c.Background = Brushes.White;
                }
                var items2 = layout.GetContent(fPage.LayoutArea).ToList();
                var background = layout.GetBackground();
                if (background != null)
                {
                    items2.Insert(0, background);
                }

                // Images are added in ascending ZIndex so higher ones are drawn on top; rotation
                // is applied around the centre of each element.
                foreach (var fImage in items2.OfType<FlexyImage>().OrderBy(x => x.ZIndex))
                {
                    FrameworkElement furtherElement = null;
                    if (fImage.IsUserImage)
                    {
                        var r = new Rectangle { Width = fImage.Width, Height = fImage.Height, Fill = Brushes.Pink };

                        if (DiLandApp.Core.SystemSettings.IsLanrenex)
                        {
                            r.Fill = new BrushConverter().ConvertFromInvariantString("#EB6841") as Brush;
                        }


                        furtherElement = r;
                    }
                    else {
                        var img = composition.ImageProvider.GetBitmapImage(true, fImage.ImageRefId, fImage.ImageSource, new Size(500d, 500d), new List<ImageCommand>(), 0);
                        if (img != null) {
                            var uiImage = new Image { Source = img, Width = fImage.Width, Height = fImage.Height };
                            if (fImage.StretchMode == FlexyImageStretchMode.Fill) {
                                uiImage.Stretch = System.Windows.Media.Stretch.Fill;
                            }
                            else
                            if (fImage.StretchMode == FlexyImageStretchMode.Uniform) {
                                uiImage.Stretch = System.Windows.Media.Stretch.Uniform;
                            }
                            else
                            if (fImage.StretchMode == FlexyImageStretchMode.UniformToFill) {
                                uiImage.Stretch = System.Windows.Media.Stretch.UniformToFill;
                            }

                            furtherElement = uiImage;
                        }
                    }

                    if (furtherElement != null) {
                        if (fImage.Angle != 0d) {
                            furtherElement.RenderTransformOrigin = new Point(0.5, 0.5);
                            furtherElement.RenderTransform = new RotateTransform(fImage.Angle);
                        }

                        Canvas.SetTop(furtherElement, fImage.Y);
                        Canvas.SetLeft(furtherElement, fImage.X);
                        c.Children.Add(furtherElement);
                    }
                }

                var vb = new Viewbox();
                vb.Child = c;
                vb.Stretch = Stretch.Uniform;
                vb.Width = c.Width;
                vb.Height = c.Height;
                var tmi = new TemplateMediaItem<FlexyPageLayout>(layout, vb);
                items.Add(tmi);
                if (mediaItemWithNoErrors == null && items2.OfType<FlexyImage>().Count() == numberOfUsedImages) {
                    mediaItemWithNoErrors = tmi;
                }
            }

            var mediaGroup = new ListMediaGroup(null, "", items, null);
            var info = new MediaItemsControlInfo(mediaGroup);

            if (composition.SupportsShuffle)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction(
                    "S_Views_FlexyCompositionEditor_Buttons_Shuffle", "Shuffle"));
            }
            info.OnSelectionChanged = mediaItem => this.SelectLayout(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) => {
                var mi = mediaItem as TemplateMediaItem<FlexyPageLayout>;
                if (mi != null) {
                    var decorator = mi.Value;
                    this.customCursor = this.CreateCursor(mi.CreateDragControl());
                    var c = mi.CreateDragControl();
                    var e = new DataObject("fLayout", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyLayoutDataObjectInfo() { Layout = mi.Value } });
                    DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
                }
            };

            this.OpenMediaItemsControlPopup(button, info, mediaItemWithNoErrors);
        }

        /// <summary>
        /// Replaces any open popup with a new one below the anchor. Helper buttons are built from
        /// the actions plus a close button. On a main window narrower than 805 the content is
        /// scaled into 320x200. The popup is opened before the list starts loading.
        /// </summary>
        private void OpenMediaItemsControlPopup(UIElement placementTarget, MediaItemsControlInfo info, MediaItem firstItem = null) {
            this.ClosePopup();

            this.currentPopup = CreatePopup(placementTarget);

            var mic = new MediaItemsControl() {Width = 600, Height = 300, Rows = 2 };
            mic.SelectionChanged += (sender, e) =>
            {
                MediaItemsControl micTemp  = (MediaItemsControl)sender;
                MediaItem item = micTemp.SelectedItem;
                if (item != null && info.OnSelectionChanged != null) info.OnSelectionChanged(item);
            };
            mic.GiveFeedback += this.WhenMediaItemsControlGiveFeedback;
            mic.MediaItemDragStarted += (sender, e) =>
            {
                var m = (MediaItemsControl)sender;
                // Called for every drag start without a null check, so each popup needs an
                // OnMediaItemDragStarted callback.
                info.OnMediaItemDragStarted(m, e.MediaItem);
            };
            var wrapPanel = new WrapPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = (Thickness)FindResource("TopMargin") };
            foreach (var action in info.Actions) {
                wrapPanel.Children.Add(this.GetHelperButton(action.Text, action.Command));
            }
            wrapPanel.Children.Add(this.GetHelperButton("S_Views_FlexyCompositionEditor_Buttons_ClosePopup", "ClosePopup"));
            var stackPanel = new StackPanel();
            stackPanel.Children.Add(mic);
            stackPanel.Children.Add(wrapPanel);
            var container = this.CreatePopupContainer();
            container.Child = stackPanel;

            if (Application.Current.MainWindow.Width < 805d)
            {
                var vb = new Viewbox { Width = 320, Height = 200, Child = container };
                currentPopup.Child = vb;
            }
            else
            {
                currentPopup.Child = container;
            }
            
            currentPopup.IsOpen = true;
            this.BeginMediaItemsControl(mic, info.Loader, info.MediaGroup, info.Filter, firstItem);
        }

        /// <summary>
        /// Uses the shared photo loader filtered to photos selected for the current order line;
        /// since it is passed in, closing the popup does not dispose it. Clicking a photo replaces
        /// the selected image, dragging it carries an "fImage" file reference.
        /// </summary>
        private void OpenPhotos(UIElement button) {
            var info = new MediaItemsControlInfo(null) { Loader = this.ViewState.PhotoLoader, Filter = new AllSelectedPhotosMediaFilter(ViewState.PhotoLoader, null, null, ViewState.CurrentOrderLineGuid) };
            info.Loader.Start();
            info.Loader.Resume();
            foreach (var photoItem in ViewState.PhotoLoader.Items.OfType<PhotoItem>()) {
                photoItem.PreviewMode = PhotoPreviewMode.BasedOnOrderLine;
            }
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_AddPhotos", "AddPhotos"));
            info.OnSelectionChanged = mediaItem => this.SelectPhoto(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) => {
                var photoItem = mediaItem as PhotoItem;
                if (photoItem != null)
                {
                    var c = photoItem.CreateDragControl();
                    this.customCursor = this.CreateCursor(c);
                    var fId = photoItem.FlexyImageRefId;
                    var e = new DataObject("fImage", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(fId, FlexyImageSource.File)) });
                    DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
                }
            };

            this.OpenMediaItemsControlPopup(button, info);
        }

        /// <summary>
        /// Restores the page and item saved by PushSelection; does nothing when no page was
        /// selected then.
        /// </summary>
        private void PopSelection() {
            if (this.prevSelectedPageControl != null) {
                this.prevSelectedPageControl.Select(this.prevSelectedPageItemControl);
            }
        }

        private void PushSelection() {
            if (selectedPageControl != null) {
                this.prevSelectedPageControl = selectedPageControl;
                this.prevSelectedPageItemControl = selectedPageControl.SelectedItem;
                selectedPageControl.Unselect();
            }
            else {
                this.prevSelectedPageControl = null;
                this.prevSelectedPageItemControl = null;
            }
        }

        /// <summary>
        /// Any page content change recomputes how often each photo is used.
        /// </summary>
        private void p_ContentChanged(Object sender, EventArgs e) {
            this.RecalcUsed();
        }

        private void p_ItemCut(Object sender, FlexyPageItemEventArgs e) {
            areaControl.Add(e.Item);
        }

        private void p_ItemRemoved(Object sender, FlexyCutItemEventArgs e) {
        }

        /// <summary>
        /// Counts, across all pages, file images referring to each loaded photo, comparing ids
        /// case-insensitively: a photo placed on pages 1 and 3 gets HowManyUsed 2, an unused one 0.
        /// </summary>
        private void RecalcUsed() {
            if (!this.HasPhotosLoaded) {
                return;
            }

            var lst = new List<String>();
            foreach (var page in this.composition.Pages) {
                foreach (var e in page.Items.OfType<FlexyImage>()) {
                    if (!String.IsNullOrEmpty(e.ImageRefId) && e.ImageSource == FlexyImageSource.File) {
                        lst.Add(e.ImageRefId);
                    }
                }
            }

            foreach (var photoItem in ViewNavigator.ViewState.PhotoLoader.Items.OfType<PhotoItem>()) {
                photoItem.HowManyUsed = 0;
                var id = System.Convert.ToString(photoItem.FlexyImageRefId);
                photoItem.HowManyUsed = lst.Count(x => String.Equals(id, x, StringComparison.OrdinalIgnoreCase));
            }
        }

        private void Redo() {
        }

        /// <summary>
        /// Undoes the subscriptions made in DisplayPage and frees each control's resources before
        /// the list is emptied.
        /// </summary>
        private void ReleaseOpenedPageControls() {
            foreach (var control in this.openedPageControls) {
                control.Edit -= this.currentPageControl_Edit;
                control.SelectionChanged -= this.currentPageControl_SelectionChanged;
                control.ContentChanged -= this.p_ContentChanged;
                control.ItemCut -= this.p_ItemCut;
                control.ItemRemoved -= this.p_ItemRemoved;
                control.ReleaseResources();
            }
            this.openedPageControls.Clear();
        }

        private void RemoveDecorator() {
            this.OnSelectedImage(x => x.ApplyDecorator(null));
        }

        /// <summary>
        /// After confirmation, the selected movable page is removed. Change tracking is reset
        /// before the removal and verified after it.
        /// </summary>
        private void RemovePage() {
            OnSelectedPage(x => {
                var fPage = x.FlexyPage;
                if (fPage.CanMove) {
                    this.ShowConfirmation("S_Views_FlexyCompositionEditor_DeletePage", () => {
                        var n = fPage.GetNode();
                        fPage.Composition.ResetChanges();
                        fPage.Remove();
                        fPage.Composition.VerifyChanges();
                    });
                }
            });
        }

        /// <summary>
        /// Saves the composition as a reusable QuickBook model in its own UnitOfWork. A name
        /// already used under the product's model category gets a yyyyMMddHHmmss suffix, and the
        /// category is created when missing. The model is prepared from a copy built from the
        /// serialized node, so the edited composition stays as it is.
        /// </summary>
        private void SaveAsModel() {

            var input = new InputControl(String.Empty, false);
            this.OpenDialog("S_Texts_Name", input, () => {
                var unitOfWork = new UnitOfWork();
                var prod = unitOfWork.GetObjectByKey<Product>(this.orderLine.Product.Oid);
                var pc = prod.QuickBookThemePresentationCategory;
                var theme = new QuickBookTheme(unitOfWork);
                theme.Name = input.TypedText;
                if (prod.QuickBookModelPresentationCategory == null) prod.QuickBookModelPresentationCategory = new PresentationCategory(unitOfWork);
                if (prod.QuickBookModelPresentationCategory.Children.Any(x => x.Name == theme.Name)) theme.Name = String.Format("{0}_{1}", input.TypedText, DateTime.Now.ToString("yyyyMMddHHmmss"));
                prod.QuickBookModelPresentationCategory.AddChild(theme);
                FlexyComposition comp = new FlexyComposition(this.composition.GetNode());
                comp.PrepareForModelUsage();
                theme.Model = comp.GetNode().ToString();

                unitOfWork.CommitChanges();
                this.ShowMessage("S_Views_FlexyCompositionEditor_ModelSaved", MessageBoxButton.OK, null);
            }, null);
        }

        /// <summary>
        /// Suggests a timestamped file name, prefixed with the photo book title when there is one.
        /// After saving the pages, the export job runs with the configured watermark, falling back
        /// to the default watermark file, or none when neither exists.
        /// </summary>
        private void SaveAsPdf() {
            var tempFileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            var trimmedTitle = this.ViewNavigator.ViewState.PhotoBookTitle;
            if (trimmedTitle.HasContent()) {
                tempFileName = String.Format("{0}_{1}", trimmedTitle, tempFileName);
            }

            var fileName = DialogUtils.SelectFileToSave("FlexyCompositionEditorSaveAsPdf", tempFileName, null, ".pdf");
            if (fileName != null) {
                this.SaveToPages();
                var watermarkFilePath = DiLandApp.Core.FileSystemEntries.SaveAsPdfWatermarkFile;
                if (watermarkFilePath.Exists  == false) {
                    watermarkFilePath = DiLandApp.Core.FileSystemEntries.SaveAsPdfDefaultWatermarkFile;
                }

                var job = new SaveOrderLineToPdfJob(this.orderLine, fileName, DiLandApp.Core.Settings.SaveAsPdfDpi, watermarkFilePath.Exists ? watermarkFilePath : null);
                ExecuteJobWindow.ExecuteJob(this, job, false);
            }
        }

        /// <summary>
        /// Writes each page control into its model page, then pushes the serialized composition
        /// only when it differs from the top of the undo stack, so repeated clicks without edits
        /// add nothing.
        /// </summary>
        private void SaveCompositionState() {
            foreach (var control in openedPageControls) {
                control.SaveToPage();
            }
            var prevState = compositionStates.Count > 0 ? compositionStates.Peek() : null;
            var newState = this.composition.GetNode().ToString();
            if (prevState != newState) {
                compositionStates.Push(newState);
            }
        }

        /// <summary>
        /// Persists the edit: pages are written into the model, the order goes back to draft unless
        /// an operator is working, the XML is stored on the order line and pushed as an undo state,
        /// and the unit of work is committed.
        /// </summary>
        private void SaveToPages() {
            foreach (var control in this.openedPageControls) {
                control.SaveToPage();
            }

            if (DiLandApp.Core.SystemSettings.UsedByOperator == false)
            {
                orderLine.Order.Status = OrderStatus.Draft;
            }
            
            orderLine.FlexyCompositionXml = composition.GetNode().ToString();
            compositionStates.Push(orderLine.FlexyCompositionXml);
            orderLine.UnitOfWork.CommitChanges();
        }

        /// <summary>
        /// Colour backgrounds replace the page background with a filled rectangle after a full
        /// save; other presentation items are applied by their global id at full strength through
        /// the page control.
        /// </summary>
        private void SelectBackground(MediaItem mediaItem) {
            var control = selectedPageControl;
            var fPage = control.FlexyPage;
            if (fPage.CanChangeBackground) {
                this.SaveCompositionState();
                var bg = mediaItem as PresentationItemMediaItem;
                if (bg != null) {
                    var pic = bg.Item as ProductColorBackground;

                    if (pic != null)
                    {
                        this.SaveToPages();
                        fPage.ChangeBackground(new FlexyRectangle(fPage, null) { Background = pic.ConvertColorToBrush() });
                        fPage.Composition.VerifyChanges();
                        return;
                    }

                    var fImg = bg.Item.GlobalUniqueId.ToString();
                    control.ChangeBackground(fImg, FlexyImageSource.Background, 1d);
                }
            }
        }

        private void SelectFlexyBackground(MediaItem mediaItem) {
            var control = selectedPageControl;
            var fPage = control.FlexyPage;
            if (fPage.CanChangeBackground) {
                var bg = mediaItem as TemplateMediaItem<LanrenexFlexyBackground>;
                if (bg != null) {
                    this.SaveCompositionState();
                    control.ChangeBackground(bg.Value.BackgroundID.ToString(), FlexyImageSource.LanrenexGraphicPage, 1d);
                }
            }
        }

        private void SelectFlexyDecorator(MediaItem mediaItem) {
            var mi = mediaItem as TemplateMediaItem<FileInfoEx>;
            if (mi != null)
            {
                this.OnSelectedImage(x => x.ApplyDecorator(mi.Value.FullName));
            }
        }

        /// <summary>
        /// Applies a dropped or clicked layout to the selected page when the page allows layout
        /// changes, after an undo snapshot.
        /// </summary>
        private void SelectLayout(MediaItem mediaItem) {
            var control = selectedPageControl;
            var fPage = control.FlexyPage;
            if (fPage.CanChangeLayout) {
                var layout = mediaItem as TemplateMediaItem<FlexyPageLayout>;
                if (layout != null) {
                    this.SaveCompositionState();
                    control.ApplyLayout(layout.Value);
                }
            }
        }

        /// <summary>
        /// Swaps the selected image's photo, recentres it, saves the page and reselects the image
        /// so it stays active for further picks, then refreshes the usage counters.
        /// </summary>
        private void SelectPhoto(MediaItem mediaItem) {
            this.OnSelectedImage(x => {
                var photoItem = mediaItem as PhotoItem;
                if (photoItem != null) {
                    x.ImageRef = this.GetImageRefFromPhotoItem(photoItem);
                    x.ReloadAndCenterImage();
                    selectedPageControl.SaveToPage();
                    this.composition.VerifyChanges();
                    selectedPageControl.Select(x);
                    this.RecalcUsed();
                }
            });
        }

        /// <summary>
        /// Shuffles the selected page's layout behind a wait display; the 70 ms pause lets the wait
        /// display appear before the UI thread is busy.
        /// </summary>
        private void Shuffle() {
            FindAncestor<IOrderView>().DisplayWait();
            ThreadPool.QueueUserWorkItem(state => {
                Thread.Sleep(70);
                Dispatcher.Invoke(new Action(() => {
                    this.OnSelectedPage(x => {
                        if (x.FlexyPage.CanChangeLayout) {
                            x.Shuffle();
                        }
                    });
                    FindAncestor<IOrderView>().HideWait();
                }));
            });
        }

        private void ShuffleOnlyTheImages()
        {
            this.OnSelectedPage(page => {
                page.ShuffleOnlyTheImages();
            });
        }

        /// <summary>
        /// Flips between MoveContent and MoveBox for all displayed pages and rebuilds the buttons
        /// so the lock icon and colour match the new mode.
        /// </summary>
        private void ToggleCreativeLayoutMode()
        {
            ClosePopup();
            if (this.currentCreativeLayoutMode == FlexyEditPageCreativeLayoutMode.MoveContent)
            {
                this.currentCreativeLayoutMode = FlexyEditPageCreativeLayoutMode.MoveBox;
            }
            else
            {
                this.currentCreativeLayoutMode = FlexyEditPageCreativeLayoutMode.MoveContent;
            }

            foreach (var control in this.openedPageControls)
            {
                control.CreativeLayoutMode = this.currentCreativeLayoutMode;
            }

            this.AddButtons();
        }

        /// <summary>
        /// Flips between Locked and Creative, applies it to every displayed page and rebuilds the
        /// buttons, since several groups depend on the mode.
        /// </summary>
        private void ToggleEditPageMode() {
            ClosePopup();
            if (this.currentEditPageMode == FlexyEditPageMode.Locked) {
                this.currentEditPageMode = FlexyEditPageMode.Creative;
            }
            else {
                this.currentEditPageMode = FlexyEditPageMode.Locked;
            }
            foreach (var control in this.openedPageControls) {
                control.EditPageMode = this.currentEditPageMode;
            }
            this.AddButtons();
        }

        private void ToggleWelsalioGloss()
        {
            this.OnSelectedPage(page => {
                page.FlexyPage.ApplyWelsalioGloss = !page.FlexyPage.ApplyWelsalioGloss;
            });

            this.AddButtons();
        }

        /// <summary>
        /// Writes the pages into the model, then pops states until one differs from the current
        /// XML; states equal to it are discarded. That state is loaded into the order line, the
        /// composition is rebuilt and the same spread redisplayed. With no differing state, nothing
        /// changes and the stack ends empty.
        /// </summary>
        private void Undo() {
            foreach (var control in openedPageControls) {
                control.SaveToPage();
            }

            var currState = composition.GetNode().ToString();
            while (compositionStates.Count > 0) {
                var prevState = compositionStates.Pop();
                if (prevState != currState) {
                    orderLine.FlexyCompositionXml = prevState;
                    DisposeComposition();
                    composition = orderLine.GetFlexyComposition();
                    InitializeComposition();
                    this.DisplayPage(this.currentPage, false);
                    break;
                }
            }
        }

        /// <summary>
        /// Unselects every other page and clears only the item selection on the selected one, so it
        /// stays the target for page actions.
        /// </summary>
        private void UnselectPageControlItems() {
            foreach (var fItem in openedPageControls) {
                if (fItem != selectedPageControl) {
                    fItem.Unselect();
                }
            }

            if (selectedPageControl != null)
            {
                selectedPageControl.Select(null);
            }
        }

        /// <summary>
        /// A null txt means adding: the dialog starts from the last used style. The current
        /// selection is pushed before the dialog and popped on cancel. On accept, the chosen style
        /// is remembered even when the text is empty or only line breaks and spaces, in which case
        /// nothing else changes.
        /// </summary>
        private void UpdateImageTextControl(FlexyPageControl textControl, FlexyTextControl txt) {
            var isAdding = txt == null;
            var fonts = DiLandApp.Core.GetFontFamilies(orderLine.Product);
            var content = new EditTextProcessView(fonts);
            if (txt != null) {
                content.SelectedText = txt.Text;
                content.SelectedForeground = txt.Foreground;
                content.SelectedFontFamily = txt.FontFamily;
                content.SelectedFontWeight = txt.FontWeight;
                content.SelectedFontStyle = txt.FontStyle;
                content.SelectedTextAlignment = txt.TextAlignment;
            }
            else {
                content.SelectedForeground = lastFontForeground;
                content.SelectedFontFamily = lastFontFamily;
                content.SelectedFontWeight = lastFontWeight;
                content.SelectedFontStyle = lastFontStyle;
                content.SelectedTextAlignment = lastTextAlignment;
            }

            this.PushSelection();
            this.OpenDialog("S_Views_EditPhotos_Text", content, () => {
                this.SaveCompositionState();
                lastFontFamily = content.SelectedFontFamily;
                lastFontForeground = content.SelectedForeground;
                lastFontWeight = content.SelectedFontWeight;
                lastFontStyle = content.SelectedFontStyle;
                lastTextAlignment = content.SelectedTextAlignment;
                if (content.SelectedText.IsNullOrEmpty()) return;
                if (content.SelectedText.Replace(Environment.NewLine, "").Trim().IsNullOrEmpty()) return;
                if (isAdding) {
                    // A new text is sized from the page, then shrunk to fit a quarter of it: on an
                    // 800x600 page the box fits within 200x150.
                    var fPage = this.composition.Pages[this.currentPage];
                    txt = new FlexyTextControl(content.SelectedText) {
                        Width = textControl.ActualWidth,
                        Height = textControl.ActualHeight,
                        ShadowDepth = fPage.Composition.DefaultShadowDepth
                    };
                    txt.AutoWidth();
                    txt.Height = SizeUtils.GetInnerSize(new Size(txt.Width, txt.Height), new Size(textControl.ActualWidth / 4d, textControl.ActualHeight / 4d)).Height;
                }

                // An existing text keeps its position; its current rectangle is passed to
                // AutoWidth, while a new text gets an empty one.
                var currentTextRect = Rect.Empty;
                if (!isAdding) {
                    currentTextRect = new Rect(Canvas.GetLeft(txt), Canvas.GetTop(txt), txt.Width, txt.Height);
                }
                txt.Text = content.SelectedText;
                txt.FontFamily = lastFontFamily;
                txt.Foreground = lastFontForeground;
                txt.FontWeight = lastFontWeight;
                txt.FontStyle = lastFontStyle;
                txt.TextAlignment = lastTextAlignment;
                txt.AutoWidth(currentTextRect);
                if (isAdding) {
                    textControl.AddControl(txt);
                }
                textControl.SaveToPage();
                textControl.Select(txt);
            }, () => {
                this.PopSelection();
            });
        }

        private void UseAsBackground() {
            this.OnSelectedImage(x => x.UseAsBackground());
        }

        /// <summary>
        /// Any size change of the working area redisplays the current spread, because row heights
        /// and container size are computed from the view's size in DisplayPage.
        /// </summary>
        private void WhenAreaControlSizeChanged(Object sender, SizeChangedEventArgs e) {
            if (orderLine == null) return;
            var pageIndex = this.currentPage;
            this.currentPage = -1;
            this.DisplayPage(pageIndex, false);
        }

        /// <summary>
        /// Starts a clipart drag carrying a path relative to the cliparts directory name, as
        /// "fClipart".
        /// </summary>
        private void WhenClipartDragStarted(MediaItemsControl mic, MediaItem mediaItem) {
            var mi = mediaItem as TemplateMediaItem<FileInfoEx>;
            if (mi != null)
            {
                var clipart = mi.Value;
                this.customCursor = this.CreateCursor(mi.CreateDragControl());
                var c = mi.CreateDragControl();
                var path = mi.Value.GetRelativePathUntilDirectoryName(DiLandRepository.Current.ClipartsDirectory.Name);
                var e = new DataObject("fClipart", new FlexyDataObject { Thumbnail = c.ConvertToBitmapSource(96, 96), Parent = mic, Control = mic, DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(path, FlexyImageSource.Clipart)) });
                DragDrop.DoDragDrop(mic, e, System.Windows.DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Snapshots the composition, recomputes the spreads and redisplays the previous spread
        /// index, which DisplayPage clamps into the new range.
        /// </summary>
        private void WhenCompositionPagesChanged(Object sender, EventArgs e) {
            this.SaveCompositionState();
            this.spreads = orderLine.Product.GetSpreads(orderLine, this.composition);
            int prevPage = this.currentPage;
            currentPage = -1;
            if (this.currentPage >= this.spreads.Count) {
                MoveToLastPage();
            }
            else {
                this.DisplayPage(prevPage, false);
            }
        }

        /// <summary>
        /// While a custom cursor exists it replaces the default drag cursors; the event is marked
        /// handled in every case.
        /// </summary>
        private void WhenMediaItemsControlGiveFeedback(Object sender, GiveFeedbackEventArgs e) {
            if (customCursor != null) {
                e.UseDefaultCursors = false;
                Mouse.SetCursor(customCursor);
            }

            e.Handled = true;
        } 
        #endregion
    }
}
