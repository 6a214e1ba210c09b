/*
 * Hosts the interactive editor for one product's flexible page composition. It shows one spread of
 * page controls at a time and lets the user add text and cliparts, change backgrounds and layouts,
 * add or remove pages, and edit images. On confirmation it writes the composition out as an XML
 * string in ModelResult. OnLoaded relies on the template parts that OnApplyTemplate caches: it
 * wires the composition, computes spreads, displays the first spread and builds the button bar.
 * Toolbar and popup buttons send a command name through ApplicationCommands.New, and
 * RegisterCommands maps those names to methods. Before most edits, SaveCompositionState writes the
 * page controls back into their pages and stacks an XML snapshot of the composition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.ZenmeNix.Flexy.Controls;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using FlexyImageStretchMode = ValnoRa.ZenmeNix.Flexy.FlexyImageStretchMode;
using DiLandApp = ValnoRa.DiLand.WindowsApp.DiLandApp;
using Path = System.IO.Path;
using Settings = ValnoRa.DiLand.Library.Domain.Settings;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// As an IConfirmable view, its Confirm result decides whether editing may end; on success
    /// ModelResult holds the serialized composition.
    /// </summary>
    public class ModifyFlexyCompositionView : OrderViewBase, IConfirmable
    {
        /// <summary>
        /// Describes one toolbar button for AddButton, which sends a non-empty Command name through
        /// ApplicationCommands.New and otherwise calls OnClick with the created button.
        /// </summary>
        private class FlexyButtonInfo
        {
            /// <summary>
            /// A null background gives a transparent disc and the plain icon set; a non-null one
            /// gives a filled disc and the white icon set (see GetMetroButtonContent).
            /// </summary>
            public FlexyButtonInfo(string icon, string lanrenexIcon, string command, Action<UIElement> onClick, Brush background = null)
            {
                Icon = icon;
                LanrenexIcon = lanrenexIcon;
                Command = command;
                OnClick = onClick;
                Background = background;
            }

            public Brush Background { get; private set; }

            public string Command { get; private set; }

            public string Icon { get; private set; }

            public string LanrenexIcon { get; private set; }

            public Action<UIElement> OnClick { get; private set; }
        }

        /// <summary>
        /// Bundles everything OpenMediaItemsControlPopup needs to fill a popup list: the items,
        /// optional loader and filter, extra action buttons, and the selection and drag callbacks.
        /// </summary>
        private class MediaItemsControlInfo
        {
            public MediaItemsControlInfo(MediaGroup mediaGroup)
            {
                MediaGroup = mediaGroup;
                Actions = new List<MediaItemsControlAction>();
            }

            /// <summary>
            /// Each action becomes a helper button under the list, placed before the Close button,
            /// and sends its Command name through ApplicationCommands.New.
            /// </summary>
            public ICollection<MediaItemsControlAction> Actions { get; private set; }

            /// <summary>
            /// When left null, BeginMediaItemsControl applies the loader's Root instead.
            /// </summary>
            public MediaFilter Filter { get; set; }

            /// <summary>
            /// When left null, BeginMediaItemsControl creates a MediaLoader(0) that this view owns
            /// and disposes when the popup closes or is replaced.
            /// </summary>
            public MediaLoader Loader { get; set; }

            public MediaGroup MediaGroup { get; private set; }

            /// <summary>
            /// The popup calls this with no null check when a drag starts, so every info passed to
            /// OpenMediaItemsControlPopup has to set it.
            /// </summary>
            public Action<MediaItemsControl, MediaItem> OnMediaItemDragStarted { get; set; }

            /// <summary>
            /// Called only when the list reports a non-null selected item.
            /// </summary>
            public Action<MediaItem> OnSelectionChanged { get; set; }

            public ICollection<MediaItemsControlAction> TopActions { get; private set; }

            public class MediaItemsControlAction
            {
                public MediaItemsControlAction(string text, string command)
                {
                    Text = text;
                    Command = command;
                }

                public string Command { get; private set; }

                public string Text { get; private set; }
            }
        }

        /// <summary>
        /// CurrentPageText is bound by the "*CurrentPageText" caption in AddButton; SupportsPaging
        /// and SupportsFirstAndLastPages are recomputed from the spread count and decide which
        /// paging buttons AddButtons creates.
        /// </summary>
        public static readonly DependencyProperty CurrentPageTextProperty;
        public static readonly DependencyProperty QuantityProperty;
        public static readonly DependencyProperty QuantityTextProperty;
        public static readonly DependencyProperty SupportsFirstAndLastPagesProperty;
        public static readonly DependencyProperty SupportsPagingProperty;

        /// <summary>
        /// XML snapshots of the composition pushed by SaveCompositionState; a snapshot equal to the
        /// current top is not pushed again, so repeated saves without changes add nothing.
        /// </summary>
        private Stack<string> compositionStates = new Stack<string>();

        private FlexyWorkingAreaControl areaControl;
        private Image backgroundStencil;
        private Panel buttonsPanel;
        /// <summary>
        /// Index into spreads, not into composition.Pages; it is -1 before the first display and
        /// during the short rebuild in the size and pages-changed handlers.
        /// </summary>
        private int currentPage = -1;
        private FlexyComposition composition;
        private RowDefinition compositionRowDef;
        private Grid container;
        private Grid containerPreviewArea;
        /// <summary>
        /// Both modes are copied onto every page control that DisplayPage creates.
        /// </summary>
        private FlexyEditPageCreativeLayoutMode currentCreativeLayoutMode;
        private FlexyEditPageMode currentEditPageMode;
        private Popup currentPopup;
        /// <summary>
        /// Built when a drag starts and shown by WhenMediaItemsControlGiveFeedback during the drag.
        /// </summary>
        private Cursor customCursor;
        private Image foregroundStencil;
        /// <summary>
        /// Makes AddButtonSeparator skip the first separator after each rebuild of the button bar.
        /// </summary>
        private bool isFirstSeparator = true;
        /// <summary>
        /// Text settings remembered from the last confirmed text dialog; they prefill the dialog
        /// when a new text is added. OnLoaded replaces the family and colour with the composition
        /// defaults.
        /// </summary>
        private FontFamily lastFontFamily = new FontFamily("Arial Rounded MT, Tahoma, Arial");
        private Brush lastFontForeground = Brushes.Crimson;
        private FontStyle lastFontStyle = FontStyles.Normal;
        private FontWeight lastFontWeight = FontWeights.Normal;
        private TextAlignment lastTextAlignment;

        /// <summary>
        /// The one MediaLoader this view owns at a time; DisposeLoader stops, empties and disposes
        /// it and then clears this field.
        /// </summary>
        private MediaLoader loaderToDispose;
        /// <summary>
        /// Page controls of the displayed spread, in display order; DisplayPage subscribes their
        /// events and ReleaseOpenedPageControls unsubscribes and empties the list.
        /// </summary>
        private readonly List<FlexyPageControl> openedPageControls = new List<FlexyPageControl>();

        /// <summary>
        /// Set by AddButtons; OnPreviewDrop accepts dropped PNG files only while it is non-null,
        /// and it is the anchor passed to OpenCliparts after files are copied.
        /// </summary>
        private Button openClipartsButton;
        /// <summary>
        /// Override cursor found at load time, restored in OnUnloaded.
        /// </summary>
        private Cursor prevCursor;

        /// <summary>
        /// Selection saved by PushSelection before the text dialog opens and restored by
        /// PopSelection if the dialog is cancelled.
        /// </summary>
        private FlexyPageControl prevSelectedPageControl;

        private FlexyPageItemControl prevSelectedPageItemControl;

        private Product product;
        /// <summary>
        /// The page control that last raised SelectionChanged; most page actions do nothing or work
        /// on this control.
        /// </summary>
        private FlexyPageControl selectedPageControl;

        private FlexyPageItemControl selectedPageItemControl;
        /// <summary>
        /// Spread layout from product.GetSpreads; each SpreadInfo lists page indexes, where -1 and
        /// -2 mark filler cells rather than pages.
        /// </summary>
        private List<SpreadInfo> spreads;
        private RowDefinition workingAreaRowDef;

        /// <summary>
        /// Registers the bindable properties. Overriding DefaultStyleKey makes WPF look up the
        /// default template by this type, and that template supplies the PART_ elements read in
        /// OnApplyTemplate.
        /// </summary>
        static ModifyFlexyCompositionView()
        {
            CurrentPageTextProperty = DependencyProperty.Register("CurrentPageText", typeof(string), typeof(ModifyFlexyCompositionView), new UIPropertyMetadata(""));
            QuantityProperty = DependencyProperty.Register("Quantity", typeof(int), typeof(ModifyFlexyCompositionView), new UIPropertyMetadata(0));
            QuantityTextProperty = DependencyProperty.Register("QuantityText", typeof(string), typeof(ModifyFlexyCompositionView), new PropertyMetadata(""));
            SupportsFirstAndLastPagesProperty = DependencyProperty.Register("SupportsFirstAndLastPages", typeof(bool), typeof(ModifyFlexyCompositionView), new UIPropertyMetadata(false));
            SupportsPagingProperty = DependencyProperty.Register("SupportsPaging", typeof(bool), typeof(ModifyFlexyCompositionView), new UIPropertyMetadata(false));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ModifyFlexyCompositionView), new FrameworkPropertyMetadata(typeof(ModifyFlexyCompositionView)));
        }

        /// <summary>
        /// Only stores the product and composition; the composition is wired up later in OnLoaded
        /// through InitializeComposition.
        /// </summary>
        public ModifyFlexyCompositionView(Product product, FlexyComposition composition)
            : base(null)
        {
            this.product = product;
            this.composition = composition;
        }

        public string CurrentPageText
        {
            get { return (string)GetValue(CurrentPageTextProperty); }
            set { SetValue(CurrentPageTextProperty, value); }
        }

        /// <summary>
        /// Set only by DoConfirm, to the composition's XML text; it stays null until a confirmation
        /// succeeds.
        /// </summary>
        public string ModelResult { get; private set; }

        public int Quantity
        {
            get { return (int)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        public string QuantityText
        {
            get { return (string)GetValue(QuantityTextProperty); }
            set { SetValue(QuantityTextProperty, value); }
        }

        public bool SupportsFirstAndLastPages
        {
            get { return (bool)GetValue(SupportsFirstAndLastPagesProperty); }
            set { SetValue(SupportsFirstAndLastPagesProperty, value); }
        }

        public bool SupportsPaging
        {
            get { return (bool)GetValue(SupportsPagingProperty); }
            set { SetValue(SupportsPagingProperty, value); }
        }

        private bool HasPhotosLoaded
        {
            get { return ViewNavigator.ViewState.PhotoLoader != null; }
        }

        /// <summary>
        /// Closing the popup also disposes any loader this view owns. The selected page control
        /// then gets Select(null), so no item stays selected.
        /// </summary>
        public override void CloseAdornersOrPopups()
        {
            ClosePopup();
            if (selectedPageControl != null)
            {
                selectedPageControl.Select(null);
            }
        }

        /// <summary>
        /// Refuses to finish while the composition has too many pages. For example, with
        /// MaxNoOfPages 20 and 24 pages the message gets 20 and 4 (pages to remove) and false is
        /// returned, so the view stays open; otherwise DoConfirm runs and true is returned.
        /// </summary>
        public bool Confirm()
        {
            CloseAdornersOrPopups();

            if (composition.Pages.Count > composition.MaxNoOfPages)
            {
                int toRemove = composition.Pages.Count - composition.MaxNoOfPages;
                string msg = LocManager.GetString("S_Views_FlexyCompositionEditor_MaxNoOfPagesError", composition.MaxNoOfPages, toRemove);
                ViewUtils.ShowMessage(this, msg, MessageBoxButton.OK, result => { });
                return false;
            }
            else
            {
                DoConfirm();
                return true;
            }
        }

        /// <summary>
        /// Caches the template parts. The casts throw if a part has the wrong type, and
        /// areaControl, container and buttonsPanel are dereferenced directly, so the template must
        /// supply them; PART_UnselectArea is optional.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            backgroundStencil = (Image)GetTemplateChild("PART_BackgroundStencil");
            foregroundStencil = (Image)GetTemplateChild("PART_ForegroundStencil");
            containerPreviewArea = (Grid)GetTemplateChild("PART_ContainerPreviewArea");
            container = (Grid)GetTemplateChild("PART_Container");
            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
            {
                container.Margin = new Thickness(40, 40, 40, 0);
            }

            var ua = (Grid)GetTemplateChild("PART_UnselectArea");
            if (ua != null)
            {
                ua.MouseUp += (sender, e) => UnselectPageControlItems();
            }

            areaControl = (FlexyWorkingAreaControl)GetTemplateChild("PART_FlexyWorkingAreaControl");
            // Any press in the working area clears the item selection before the area control
            // handles the press.
            areaControl.PreviewMouseDown += (sender, e) => UnselectPageControlItems();
            // A resize redisplays the current spread, so DisplayPage recomputes the row heights
            // from the new size.
            areaControl.SizeChanged += WhenAreaControlSizeChanged;

            buttonsPanel = (Panel)GetTemplateChild("PART_ButtonsPanel");

            compositionRowDef = (RowDefinition)GetTemplateChild("PART_CompositionRowDef");
            workingAreaRowDef = (RowDefinition)GetTemplateChild("PART_WorkingAreaRowDef");
        }

        /// <summary>
        /// Returns before base.OnLoaded when there is no navigator or view state, so nothing is
        /// wired in that case. The order matters: the modes are read before pages are shown,
        /// InitializeComposition runs before any page control exists, and SupportsPaging and
        /// SupportsFirstAndLastPages are set before AddButtons reads them.
        /// </summary>
        protected override void OnLoaded()
        {
            if (ViewNavigator == null) return;
            if (ViewNavigator.ViewState == null) return;

            base.OnLoaded();

            FlexyTextControl.StaticPlaceholderText = LocManager.GetString("S_Texts_Flexy_PlaceholderShortText");
            AllowDrop = true;
            // The override cursor is cleared so the normal cursor shows while editing; OnUnloaded
            // puts the saved one back.
            prevCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            OrderViewState viewState = ViewNavigator.ViewState;
            currentEditPageMode = GetInitialFlexyEditPageMode();
            currentCreativeLayoutMode = GetInitialFlexyCreativeLayoutMode();
            InitializeComposition();
            spreads = product.GetSpreads(null, composition);
            // For example, 3 spreads enable first/last buttons and paging, 2 spreads enable paging
            // only, and 1 spread enables neither.
            SupportsFirstAndLastPages = spreads.Count > 2;
            SupportsPaging = spreads.Count > 1;
            // The stored page position is converted to a spread index; DisplayPage clamps it into
            // range.
            int page = product.ConvertCurrentFlexyPageToSpread(viewState.CurrentFlexyPage);
            DisplayPage(page);
            AddButtons();

            lastFontFamily = composition.DefaultFontFamily;
            lastFontForeground = composition.DefaultTextForeground;
            ViewState.IsAddingPhotos = false;
            Focus();

            // Comparing against double.Epsilon means a margin of exactly zero shows no warning.
            if (product.SafeMargin > double.Epsilon)
            {
                ViewUtils.ShowMessage(this, "S_Views_FlexyCompositionEditor_SafeMarginWarning", MessageBoxButton.OK);
            }
        }
        
        /// <summary>
        /// Collects the dropped paths: a path that is a file is taken as it is, and any other path
        /// is searched as a directory, recursively. Only .png files, matched case-insensitively,
        /// are kept. For example, a folder holding a.PNG and b.jpg yields only a.PNG, which is then
        /// copied into the cliparts directory.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

                var files = new List<string>();
                foreach (var name in fileNames)
                {
                    if (PathUtils.IsFilePath(name))
                    {
                        files.Add(name);
                    }
                    else
                    {
                        files.AddRange(Directory.EnumerateFiles(name, "*.*", SearchOption.AllDirectories));
                    }
                }
                var images = files.Where(x => Path.GetExtension(x).Equals(".png", StringComparison.OrdinalIgnoreCase)).ToList();

                if (openClipartsButton != null && images.Count > 0)
                {
                    DoAddClipartsFromFiles(images);
                }
            }
        }

        /// <summary>
        /// Stops the composition's image preparer and clears the composition reference, releases
        /// the page controls, closes the popup (disposing any owned loader) and restores the saved
        /// cursor.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            DisposeComposition();
            ReleaseOpenedPageControls();
            ClosePopup();
            Mouse.OverrideCursor = prevCursor;
        }

        /// <summary>
        /// These names must match the Command strings given to FlexyButtonInfo and
        /// MediaItemsControlAction, because buttons send only the name as the
        /// ApplicationCommands.New parameter.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("MoveToFirstPage", MoveToFirstPage);
            r.Register("MoveToPreviousPage", MoveToPreviousPage);
            r.Register("MoveToNextPage", MoveToNextPage);
            r.Register("MoveToLastPage", MoveToLastPage);
            r.Register("Undo", Undo);
            r.Register("AddText", AddText);
            r.Register("AddPhoto", AddPhoto);
            r.Register("CancelAndClosePopup", CancelAndClosePopup);
            r.Register("ClosePopup", ClosePopup);
            r.Register("ApplyBackgroundToAllPages", ApplyBackgroundToAllPages);
            r.Register("AddCliparts", AddCliparts);
            r.Register("AddPage", AddPage);
            r.Register("RemovePage", RemovePage);
        }

        /// <summary>
        /// Builds one group: a caption docked at the bottom and a centred wrap panel of round
        /// buttons. Null entries are dropped first. It returns the last button created, or null
        /// when no buttons remain, and the group is always appended to buttonsPanel.
        /// </summary>
        private Button AddButton(bool beginGroup, string header, ICollection<FlexyButtonInfo> buttons)
        {
            Button retButton = null;

            buttons = buttons.Where(x => x != null).ToList();

            // The caption is first looked up as a localization key. A header beginning with "*" is
            // instead a binding path on this view; "*CurrentPageText" becomes a binding to
            // CurrentPageText, so the caption follows page changes.
            var locManager = ViewState.LocManager;
            if (beginGroup)
                AddButtonSeparator();

            var b = new DockPanel();
            var groupPanel = new WrapPanel
                                 {
                                     HorizontalAlignment = HorizontalAlignment.Center
                                 };
            var text = new TextBlock
                           {
                               FontSize = 16,
                               Text = locManager.GetString(header),
                               Foreground = FindResource("ViewForegroundBrush") as Brush,
                               TextWrapping = TextWrapping.Wrap,
                               TextAlignment = TextAlignment.Center,
                               HorizontalAlignment = HorizontalAlignment.Center
                           };
            if (header.StartsWith("*"))
            {
                text.Text = null;
                var bindingText = header.Remove(0, 1);
                var binding = new Binding(bindingText) { Source = this };
                text.SetBinding(TextBlock.TextProperty, binding);
            }
            b.Margin = new Thickness(5, 0, 5, 0);
            DockPanel.SetDock(text, Dock.Bottom);
            b.Children.Add(text);
            b.Children.Add(groupPanel); foreach (var button1 in buttons)
            {
                var actualButtonContent = new StackPanel();
                actualButtonContent.Children.Add(GetMetroButtonContent(button1.Icon, button1.Background));
                var button = new Button
                                 {
                                     Content = actualButtonContent,
                                     Style = (Style)FindResource("MetroViewButtonStyle2")
                                 };
                // A non-empty command name is sent through ApplicationCommands.New with the name
                // as parameter; otherwise the click calls OnClick with this button, which popups
                // use as their placement target.
                if (StringUtils.HasContent(button1.Command))
                {
                    button.Command = ApplicationCommands.New;
                    button.CommandParameter = button1.Command;
                }
                else
                {
                    button.Click += (sender, args) => button1.OnClick(button);
                }
                groupPanel.Children.Add(button);
                retButton = button;
            }

            buttonsPanel.Children.Add(b);

            return retButton;
        }

        /// <summary>
        /// Rebuilds the whole button bar. It runs on load and again whenever the composition's
        /// pages change, so the paging group appears or changes as the spread count crosses 1 and
        /// 2.
        /// </summary>
        private void AddButtons()
        {
            string openClipartsText = "S_Views_FlexyCompositionEditor_Buttons_OpenCliparts";
            isFirstSeparator = true;
            buttonsPanel.Children.Clear();
            bool hasMasks = DiLandRepository.Current.MasksDirectory.GetFiles("*.png").Count > 0;
            bool hasCliparts = Directory.EnumerateFileSystemEntries(DiLandRepository.Current.ClipartsDirectory.FullName, "*.png", SearchOption.AllDirectories).Any();
            bool hasDecorators = product.GetTemplatePages() != null;
            bool canChangeBackground = hasDecorators;
            // The backgrounds button needs template pages, theme support on the product, and a
            // valid background category from GetBackgroundPresentationCategory.
            bool canChangeBackgroundByTheme = hasDecorators && product.SupportsQuickBookThemes;
            bool canChangeLayout = composition.SupportsShuffle;

            // Group order: Undo on one system setting, paging, add/remove pages for
            // variable-length products, Text, Cliparts, Backgrounds and Layouts. The last three
            // pass false so they get no separator between them.
            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Undo", new[] { new FlexyButtonInfo("Undo.png", "LockImage", "Undo", null) });
            }
            if (SupportsPaging)
            {
                if (SupportsFirstAndLastPages)
                {
                    AddButton(true, "*CurrentPageText", new[] { new FlexyButtonInfo("FirstBookPage.png", "", "MoveToFirstPage", null), new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null), new FlexyButtonInfo("LastBookPage.png", "", "MoveToLastPage", null) });
                }
                else
                {
                    AddButton(true, "*CurrentPageText", new[] { new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null), new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null) });
                }
            }
            if (product.IsLengthVariable())
            {
                AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Pages", new[] { new FlexyButtonInfo("appbar.page.add.png", "Piu", "AddPage", null), new FlexyButtonInfo("appbar.page.delete.png", "Meno", "RemovePage", null) });
            }
            AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Text", new[] { new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null) });
            // Kept for OnPreviewDrop, which uses it both as a flag that cliparts can be added and
            // as the anchor for OpenCliparts.
            openClipartsButton = AddButton(false, openClipartsText, new[] { new FlexyButtonInfo("appbar.image.macro.png", "Shape", null, OpenCliparts) });

            if (canChangeBackgroundByTheme)
            {
                PresentationCategory backgroundPresentationCategory = GetBackgroundPresentationCategory();
                if (backgroundPresentationCategory != null)
                {
                    AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenBackgrounds", new[] { new FlexyButtonInfo("appbar.draw.brush.png", "Color", null, OpenBackgrounds) });
                }
            }
            AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenLayouts", new[] { new FlexyButtonInfo("appbar.border.all.png", "Layout", null, OpenLayouts) });
        }

        /// <summary>
        /// The first call after a rebuild only clears the flag. For example, when paging is shown,
        /// its group gets no leading line and the Text group gets one.
        /// </summary>
        private void AddButtonSeparator()
        {
            if (isFirstSeparator)
            {
                isFirstSeparator = false;
                return;
            }

            var line = new Border
                           {
                               BorderBrush = FindResource("ViewForegroundBrush") as Brush,
                               BorderThickness = new Thickness(1, 0, 0, 0),
                               Margin = new Thickness(5, 0, 5, 0)
                           };
            buttonsPanel.Children.Add(line);
        }

        /// <summary>
        /// Clears every page selection, asks for PNG files, filters the extension again, then
        /// copies the files and opens the clipart chooser through DoAddClipartsFromFiles.
        /// </summary>
        private void AddCliparts()
        {
            ClosePopup();
            foreach (var p in openedPageControls)
            {
                p.Unselect();
            }
            var files = DialogUtils.SelectFilesToOpen("FlexyCompositionEditorAddCliparts", "Cliparts|*.png");
            var images = files.Where(x => Path.GetExtension(x).Equals(".png", StringComparison.OrdinalIgnoreCase)).ToList();
            DoAddClipartsFromFiles(images);
        }

        /// <summary>
        /// Blocks at exactly MaxNoOfPages with a message. Otherwise, for a movable selected page, a
        /// page built from that page's XML node is inserted at its index and its content is
        /// cleared, giving an empty page with the same setup. OnSelectedPage takes a snapshot
        /// first.
        /// </summary>
        private void AddPage()
        {
            if (composition.Pages.Count == composition.MaxNoOfPages)
            {
                ViewUtils.ShowMessage(this, "S_Web_Messages_MaxPagesReached", MessageBoxButton.OK, result => { });
                return;
            }

            OnSelectedPage(x =>
                               {
                                   FlexyPage page = x.FlexyPage;
                                   FlexyPage newPage;
                                   if (page.CanMove)
                                   {
                                       XElement node = page.GetNode();
                                       newPage = page.Composition.InsertPage(page.Composition.Pages.IndexOf(page), node);
                                       if (newPage != null) newPage.ClearContent();
                                   }
                               });
        }

        private void AddPhoto()
        {
        }

        /// <summary>
        /// A null text control puts UpdateImageTextControl into adding mode on the selected page
        /// control.
        /// </summary>
        private void AddText()
        {
            ClosePopup();
            UpdateImageTextControl(selectedPageControl, null);
        }

        /// <summary>
        /// Copies the selected page's background item to every page. It does nothing when the
        /// selected page has no background. The loop runs between BeginInit and EndInit, with
        /// ResetChanges called before EndInit and again after it.
        /// </summary>
        private void ApplyBackgroundToAllPages()
        {
            OnSelectedPage(x =>
            {
                FlexyPageItem fBackground = x.FlexyPage.Background;
                if (fBackground != null)
                {
                    x.FlexyPage.Composition.BeginInit();
                    foreach (FlexyPage page in composition.Pages)
                    {
                        page.ChangeBackground(fBackground);
                    }

                    x.FlexyPage.Composition.ResetChanges();
                    x.FlexyPage.Composition.EndInit();

                    // forza il reset del change count!
                    x.FlexyPage.Composition.ResetChanges();
                }
            });
        }

        /// <summary>
        /// Prepares a list control for a new item set. Any loader this view owns is disposed first
        /// and the control's own loader is stopped. A null loader is replaced by a new owned one, a
        /// session is opened only when a group is given, and a null filter falls back to the
        /// loader's Root. Finally the columns are computed and the view scrolls to firstItem.
        /// </summary>
        private void BeginMediaItemsControl(MediaItemsControl mic, MediaLoader loader, MediaGroup group, MediaFilter filter, MediaItem firstItem = null)
        {
            DisposeLoader();

            if (mic.Loader != null) mic.Loader.Stop();
            mic.Clear();

            if (loader == null)
            {
                loader = new MediaLoader(0);
                loaderToDispose = loader;
            }

            mic.Loader = loader;
            mic.Loader.Start();
            if (group != null)
            {
                mic.Loader.BeginSession(group, true, false);
            }
            mic.ApplyFilter(filter ?? mic.Loader.Root);
            mic.AllowDrag = true;

            mic.AutoCalcColumns();
            mic.UpdateView(firstItem, false);
        }


        private void CancelAndClosePopup()
        {
            FlexyPage page = composition.Pages[currentPage];

            ClosePopup();
        }

        /// <summary>
        /// Opens a modal picker over the clipart folder tree, with the page selection cleared while
        /// it is open. OK adds the chosen clipart to the selected page control as a path relative
        /// to the cliparts folder; Cancel restores the previous selection. Both paths hand the
        /// loader to loaderToDispose and dispose it. The earlier ClosePopup has already disposed
        /// any previously owned loader, so the assignment replaces nothing still live.
        /// </summary>
        private void ChooseAndAddClipart(string title)
        {
            ClosePopup();
            var prevSelect = selectedPageControl.SelectedItem;
            selectedPageControl.Select(null);

            var items = GetClipartItems(DiLandRepository.Current.ClipartsDirectory);

            // The top-level group has an empty title; subfolders appear inside it as nested groups
            // built by GetClipartItems.
            var group = new ListMediaGroup(null, string.Empty, items, null);

            var loader = new MediaLoader(0);
            loader.BeginSession(group, true, false);

            var content = new SelectMediaItemProcessView(loader, null, null, null);

            ViewUtils.OpenDialog(this, title, content, () =>
                {
                    var tit = content.SelectedItem as TemplateMediaItem<FileInfoEx>;
                    if (tit != null)
                    {
                        var ele = tit.Value.GetRelativePathUntilDirectoryName(DiLandRepository.Current.ClipartsDirectory.Name, true);
                        selectedPageControl.AddClipart(ele);
                    }
                    loaderToDispose = loader;
                    DisposeLoader();
                }, () =>
                {
                    selectedPageControl.Select(prevSelect);
                    loaderToDispose = loader;
                    DisposeLoader();
                });
        }

        private void ChoosePhotoAndDoAction(string title, Action<PhotoItem> action)
        {
            ClosePopup();
            var prevSelect = selectedPageControl.SelectedItem;
            selectedPageControl.Select(null);

            var filter = new AllSelectedPhotosMediaFilter(ViewState.PhotoLoader, null, null, ViewState.CurrentOrderLineGuid);

            foreach (var x in ViewState.PhotoLoader.Items.OfType<PhotoItem>())
            {
                x.PreviewMode = PhotoPreviewMode.Copy;
            }
            var content = new SelectMediaItemProcessView(ViewState.PhotoLoader, null, filter, null);

            ViewUtils.OpenDialog(this, title, content, () =>
                {
                    var photo = content.SelectedItem as PhotoItem;
                    if (photo != null)
                    {
                        selectedPageControl.Select(prevSelect);
                        action(photo);
                    }
                },
                () =>
                {
                    selectedPageControl.Select(prevSelect);
                });
        }


        /// <summary>
        /// Disposes any owned loader even when no popup is open. The child is detached before
        /// closing, and the Popup object stays until the next OpenMediaItemsControlPopup replaces
        /// it.
        /// </summary>
        private void ClosePopup()
        {
            DisposeLoader();

            if (currentPopup != null)
            {
                currentPopup.Child = null;
                currentPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// The popup is not part of this view's element tree, so helper buttons inside it cannot
        /// route their command here. The container's binding catches ApplicationCommands.New and
        /// runs it again with this view as target, where the parameter name is resolved.
        /// </summary>
        private void commandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommands.New.Execute(e.Parameter, this);
        }

        /// <summary>
        /// An item removed from the composition is offered to the working area with its format and
        /// the OnlyIfNotExsts flag; events without an object are ignored.
        /// </summary>
        private void composition_ItemRemoved(object sender, FlexyCutItemEventArgs e)
        {
            if (e.Object != null)
            {
                areaControl.AddOnDrop(e.OnlyIfNotExsts, e.Format, e.Object);
            }
        }

        /// <summary>
        /// The element is scaled uniformly into a 180 by 180 box at 80 percent opacity before
        /// becoming a cursor, so the element passed here gets a new parent and must not already sit
        /// in another tree.
        /// </summary>
        private Cursor CreateCursor(UIElement element)
        {
            double size = 180;
            var viewbox = new Viewbox
                  {
                      Width = size,
                      Height = size,
                      Child = element,
                      Stretch = Stretch.Uniform,
                      Opacity = 0.8
                  };
            return CursorHelper.CreateCursor(viewbox);
        }

        /// <summary>
        /// StaysOpen keeps the popup open through outside clicks until ClosePopup runs; it opens
        /// below the given button.
        /// </summary>
        private Popup CreatePopup(UIElement placementTarget)
        {
            return new Popup
            {
                PlacementTarget = placementTarget,
                Placement = PlacementMode.Bottom,
                PopupAnimation = PopupAnimation.None,
                StaysOpen = true,
                AllowsTransparency = true
            };
        }

        private Border CreatePopupContainer()
        {
            var container = new Border
            {
                Style = (Style)FindResource("ViewPopupContainerStyle"),
                Padding = (Thickness)FindResource("FullMargin")
            };
            var commandBinding = new CommandBinding(ApplicationCommands.New);
            commandBinding.Executed += commandBinding_Executed;
            container.CommandBindings.Add(commandBinding);
            return container;
        }

        /// <summary>
        /// Runs when a page control asks to edit its selection, after a snapshot and closing the
        /// popup. A text opens the text dialog. An image, or else an image background, opens the
        /// image editor with a 1000 by 1000 preview and the current crop, offsets, scale, stretch
        /// and commands. If the selection is neither, nothing more happens.
        /// </summary>
        private void currentPageControl_Edit(object sender, EventArgs e)
        {
            SaveCompositionState();
            ClosePopup();
            var currentPageControl = (FlexyPageControl)sender;
            var text = currentPageControl.SelectedItem as FlexyTextControl;
            if (text != null)
            {
                currentPageControl.Unselect();
                UpdateImageTextControl(currentPageControl, text);
                return;
            }
            FlexyImageControl image = currentPageControl.SelectedItem as FlexyImageControl;
            if (image == null)
            {
                image = currentPageControl.SelectedBackgroundPageItemControl as FlexyImageControl;
            }
            if (image != null)
            {
                currentPageControl.Select(null);
                BitmapSource imageSource = composition.ImageProvider.GetBitmapImage(true, image.ImageRefId, image.ImageSource, new Size(1000, 1000), new List<ImageCommand>(), image.ImageRef.Angle);
                var content = new EditImageProcessView(imageSource, image.GetCropSize(), image.CalcXOffsetInPerc(), image.CalcYOffsetInPerc(), image.Scale, image.StretchMode, image.ImageRef.Commands.ToArray());
                ViewUtils.OpenDialog(this, string.Empty, content,
                                     () =>
                                         {
                                             // The commands are stored and saved to the pages, and
                                             // the change count is reset. Offsets and scale are
                                             // then applied, the image is reloaded and reselected,
                                             // and the pages are saved again so the new position
                                             // also reaches the model.
                                             image.ImageRef.Commands = content.GetCommands();
                                             SaveToPages();
                                             composition.ResetChanges();
                                             image.XOffsetInPerc = content.NewXOffsetInPerc;
                                             image.YOffsetInPerc = content.NewYOffsetInPerc;
                                             image.Scale = content.NewScale;
                                             image.EnqueueReloadImage();
                                             currentPageControl.Select(image);
                                             SaveToPages();
                                         }, () => currentPageControl.Select(image));
            }
        }

        /// <summary>
        /// The sender becomes the selected page and every other open page control is unselected, so
        /// at most one page in the spread holds a selection.
        /// </summary>
        private void currentPageControl_SelectionChanged(object sender, EventArgs e)
        {
            selectedPageControl = (FlexyPageControl)sender;
            selectedPageItemControl = selectedPageControl.SelectedItem;
            foreach (FlexyPageControl pageControl in openedPageControls)
            {
                if (pageControl != sender)
                {
                    pageControl.Unselect();
                }
            }
        }

        private void DisplayPage(FlexyPage fPage)
        {
            int number = 0;
            foreach (SpreadInfo spread in spreads)
            {
                bool rightPageFound = false;
                foreach (int idx in spread.Pages)
                {
                    if (idx >= 0)
                    {
                        FlexyPage page = composition.Pages[idx];
                        if (page == fPage)
                        {
                            DisplayPage(number, rightPageFound);
                            return;
                        }
                        rightPageFound = true;
                    }
                }
                number++;
            }
        }

        /// <summary>
        /// Recomputes spreads and clamps the requested index, so with 5 spreads a request for 7
        /// shows spread 4 and a request for -1 shows spread 0. The old page controls are released
        /// before the container is cleared, and currentPage is assigned only after the new controls
        /// are built.
        /// </summary>
        private void DisplayPage(int page, bool selectLast = false)
        {
            var tmp = new List<int>();
            spreads = product.GetSpreads(null, composition);

            if (page < 0) page = 0;
            else if (page >= spreads.Count) page = spreads.Count - 1;

            SpreadInfo spread = spreads[page];
            tmp.AddRange(spread.Pages);
            if (page < spreads.Count - 1) tmp.AddRange(spreads[page + 1].Pages);
            if (page > 0) tmp.AddRange(spreads[page - 1].Pages);

            IList<int> currentPages = spread.Pages;
            // Setting this updates the "*CurrentPageText" caption bound in AddButton.
            CurrentPageText = spread.Title;

            ReleaseOpenedPageControls();
            container.Children.Clear();

            Size maxSize = GetCompositionContainerMaxSize();

            // Decides whether the working-area row is shown. It is on for one system setting and
            // off for another, and any product without per-order-line prices turns it off. A
            // hidden row gets height 0.
            bool hasID6 = true;
            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
            {
                hasID6 = true;
            }
            else if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                hasID6 = false;
            }

            if (!product.SupportsPricesPerOrderLine) hasID6 = false;
            if (!product.SupportsPricesPerOrderLine) hasID6 = false;
            if (!hasID6)
            {
                workingAreaRowDef.Height = new GridLength(0);
            }
            else
            {
                // Horizontal
                if (ActualWidth > ActualHeight)
                {
                    double height = ActualHeight - 290;
                    if (height > maxSize.Height)
                    {
                        compositionRowDef.Height = new GridLength(maxSize.Height);
                    }
                    else
                    {
                        workingAreaRowDef.Height = new GridLength(0, GridUnitType.Auto);
                    }
                }
                else
                {
                    // In portrait, the working-area row takes a third of the height. For example,
                    // ActualHeight 1800 gives a 600 row, and 3/5 of 1800 is 1080, which exceeds
                    // 1000, so the container is limited to 1000.
                    double height = ActualHeight / 5 * 3;
                    if (height > maxSize.Height)
                    {
                        container.Height = maxSize.Height;
                    }
                    workingAreaRowDef.Height = new GridLength(ActualHeight / 3);
                    container.VerticalAlignment = VerticalAlignment.Bottom;
                }

            }

            // A one-page spread holds the page control directly. Wider spreads use a single-row
            // UniformGrid where index -1 becomes a white filler cell and -2 a transparent one, so
            // a lone page can keep its left or right position.
            if (currentPages.Count == 1)
            {
                var idx = currentPages.First();
                var currentPageControl = new FlexyPageControl(composition.Pages[idx]);
                container.Children.Add(currentPageControl);
                openedPageControls.Add(currentPageControl);
            }
            else
            {
                var pages = new UniformGrid
                {
                    Rows = 1
                };
                pages.HorizontalAlignment = HorizontalAlignment.Center;
                foreach (int index in currentPages)
                {
                    if (index == -1)
                    {
                        pages.Children.Add(new Grid { Background = Brushes.White });
                        continue;
                    }
                    if (index == -2)
                    {
                        pages.Children.Add(new Grid { Background = Brushes.Transparent });
                        continue;
                    }
                    var currentPageControl = new FlexyPageControl(composition.Pages[index]);
                    pages.Children.Add(currentPageControl);
                    openedPageControls.Add(currentPageControl);
                }
                container.Children.Add(pages);
            }
            
            // The dashed outline uses dashes and gaps of 2 stroke widths and does not take clicks.
            // It copies the first child's Width and Height; when those are unset (NaN) the
            // rectangle stretches over the container cell instead.
            double space = 2;

            var brush = FindResource("ViewForegroundBrush") as Brush;
            if (brush != null)
            {
                var fe2 = container.Children.OfType<FrameworkElement>().FirstOrDefault();
                if (fe2 != null)
                {
                    var sp2 = new Rectangle
                                  {
                                      StrokeDashArray = new DoubleCollection(new List<double> { space, space }),
                                      Fill = Brushes.Transparent,
                                      Stroke = brush,
                                      IsHitTestVisible = false,
                                      Width = fe2.Width,
                                      Height = fe2.Height
                                  };
                    container.Children.Add(sp2);
                }
            }

            currentPage = page;
            // The PreviewMouseDown handler takes a snapshot before any mouse edit on a page
            // starts.
            foreach (FlexyPageControl pageControl in openedPageControls)
            {
                pageControl.Edit += currentPageControl_Edit;
                pageControl.SelectionChanged += currentPageControl_SelectionChanged;
                pageControl.ItemCut += p_ItemCut;
                pageControl.EditPageMode = currentEditPageMode;
                pageControl.CreativeLayoutMode = currentCreativeLayoutMode;
                pageControl.PreviewMouseDown += (sender, e) => SaveCompositionState();
            }

            // MoveToPreviousPage passes selectLast, so stepping back lands on the rightmost page
            // of the earlier spread. The selection waits for Loaded because the control has to be
            // in the tree first.
            FlexyPageControl firstControl = selectLast ? openedPageControls.LastOrDefault() : openedPageControls.FirstOrDefault();
            if (firstControl != null)
            {
                firstControl.Loaded += (sender, e) =>
                                           {
                                               var loadedPageControl = (FlexyPageControl)sender;
                                               loadedPageControl.Select(null);
                                           };
            }

            var tran = Colors.Transparent;
            // Stencils are cleared and the container returns to auto size, centred. Each page
            // control then gets the opaque grey 170,170,170 as its transparent-area colour.
            backgroundStencil.Source = null;
            foregroundStencil.Source = null;
            container.Margin = new Thickness(0);
            container.Width = double.NaN;
            container.Height = double.NaN;
            container.HorizontalAlignment = HorizontalAlignment.Center;
            container.VerticalAlignment = VerticalAlignment.Center;
            tran = Color.FromArgb(255, 170, 170, 170);
            foreach (var colorPage in openedPageControls)
            {
                colorPage.SetTransparentBackground(tran);
            }
        }

        /// <summary>
        /// Stops the composition's image thread and drops the pages-changed handler before clearing
        /// the reference; calling it again does nothing.
        /// </summary>
        private void DisposeComposition()
        {
            if (composition != null)
            {
                // spengo il thread delle immagini
                composition.FlexyImageAsyncPreparer.Stop();
                composition.PagesChanged -= WhenCompositionPagesChanged;
                composition = null;
            }
        }

        /// <summary>
        /// Does nothing when no loader is owned, so it can be called before every new popup or
        /// dialog.
        /// </summary>
        private void DisposeLoader()
        {
            if (loaderToDispose != null)
            {
                loaderToDispose.Stop();
                loaderToDispose.Items.Clear();
                loaderToDispose.Dispose();
                loaderToDispose = null;
            }
        }

        /// <summary>
        /// Copies each file into the cliparts root under its own file name, overwriting any file of
        /// that name. For example, two dropped files both named star.png leave only the one copied
        /// last. Then the clipart chooser opens. Null or empty input does nothing.
        /// </summary>
        private void DoAddClipartsFromFiles(ICollection<string> files)
        {
            if (files != null && files.Count > 0)
            {
                DirectoryInfoEx directory = DiLandRepository.Current.ClipartsDirectory;

                foreach (var file in files)
                {
                    var fileName = Path.GetFileName(file);
                    File.Copy(file, directory.GetChildFile(fileName).FullName, true);
                }

                OpenCliparts(openClipartsButton);
            }
        }

        /// <summary>
        /// Page selections are cleared before saving the controls into the pages, and the
        /// composition is then serialized.
        /// </summary>
        private void DoConfirm()
        {
            foreach (FlexyPageControl page in openedPageControls)
            {
                page.Unselect();
            }
            SaveToPages();
            ModelResult = composition.GetNode().ToString();
        }

        /// <summary>
        /// Gathers background items. Theme categories come first (product theme, product-type
        /// theme, default QuickBook theme), and each valid one adds the background category of
        /// every QuickBookTheme child. Then the default and system background categories are added.
        /// Null or invalid categories are skipped and duplicates are kept, so a category reached
        /// twice lists its backgrounds twice.
        /// </summary>
        private List<ProductBackground> GetAllAvailableBackgrounds()
        {
            List<ProductBackground> retList = new List<ProductBackground>();
            OrderViewState viewState = ViewNavigator.ViewState;
            Settings settings = Settings.GetSettings(viewState.UnitOfWork);
            var categories = new List<PresentationCategory>();
            var themesCategory = new List<PresentationCategory>();
            themesCategory.Add(product.ThemePresentationCategory);
            var productBackgroundTheme = product.GetThemePresentationCategoryByProductType();
            if (productBackgroundTheme != null)
                themesCategory.Add(productBackgroundTheme);
            themesCategory.Add(settings.DefaultQuickBookThemePresentationCategory);
            foreach (PresentationCategory theme in themesCategory)
            {
                if (theme != null && theme.IsValidPresentationCategory())
                {
                    ICollection<QuickBookTheme> themes = theme.GetAllChildrenByType<QuickBookTheme>(false);
                    foreach (QuickBookTheme bookTheme in themes)
                    {
                        categories.Add(bookTheme.BackgroundPresentationCategory);
                    }
                }
            }

            categories.Add(settings.DefaultBackgroundPresentationCategory);
            categories.Add(settings.SystemBackgroundPresentationCategory);
            foreach (PresentationCategory category in categories)
            {
                if (category != null && category.IsValidPresentationCategory())
                    retList.AddRange(category.GetAllChildrenByType<ProductBackground>(false));
            }
            return retList;
        }

        /// <summary>
        /// Returns the first valid category in priority order: the order's QuickBook theme, the
        /// product, the default settings, then the system settings. Null means no backgrounds
        /// button is shown and OpenBackgrounds does nothing.
        /// </summary>
        private PresentationCategory GetBackgroundPresentationCategory()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            Settings settings = Settings.GetSettings(viewState.UnitOfWork);
            var backgroundPresentationCategories = new List<PresentationCategory>();
            if (viewState.QuickBookTheme != null)
            {
                backgroundPresentationCategories.Add(viewState.QuickBookTheme.BackgroundPresentationCategory);
            }
            backgroundPresentationCategories.Add(product.BackgroundPresentationCategory);
            backgroundPresentationCategories.Add(settings.DefaultBackgroundPresentationCategory);
            backgroundPresentationCategories.Add(settings.SystemBackgroundPresentationCategory);
            return backgroundPresentationCategories.FirstOrDefault(x => x != null && x.IsValidPresentationCategory());
        }

        /// <summary>
        /// Walks the clipart folders recursively. A folder with subfolders lists only those
        /// subfolders, and PNG files beside them are ignored. Each subfolder with content becomes a
        /// group whose icon is Default.icon, else Auto.icon. Its caption is the folder name only
        /// when Default.icon is missing. An exception inside one subfolder skips just that folder.
        /// </summary>
        private List<MediaItem> GetClipartItems(DirectoryInfoEx directory)
        {
            var items = new List<MediaItem>();

            var subdirs = directory.GetDirectories("*");

            if (subdirs.Count > 0)
            {
                foreach (var subdir in subdirs)
                {
                    try
                    {
                        // The recursive call runs first because it may write this subfolder's
                        // Auto.icon, which the existence check just below then finds.
                        var list = GetClipartItems(subdir);
                        if (list.Count == 0) continue;
                        var tFile = new[] { subdir.GetChildFile("Default.icon"), subdir.GetChildFile("Auto.icon") };
                        var fFile = tFile.FirstOrDefault(x => x.Exists);

                        var notHasDefaultFile = !subdir.GetChildFile("Default.icon").Exists;
                        var gr = new ListMediaGroup(null, notHasDefaultFile ? subdir.Name : string.Empty, list, fFile != null ? fFile.FullName : null);
                        gr.ShowDescription = false;
                        items.Add(gr);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // In a leaf folder, each PNG gets a JPEG .thumb beside it, at quality 90 and
                // fitted within 300 by 300. The thumb is made only when missing and reused
                // afterwards. A file that fails is skipped.
                var allPngFiles = Directory.GetFiles(directory.FullName, "*.png", SearchOption.TopDirectoryOnly);
                foreach (var pngFile in allPngFiles)
                {
                    try
                    {
                        var pngFileInfo = new FileInfoEx(pngFile);
                        var pngFileInfoThumb = pngFileInfo.GetFileWithChangedExtension(".thumb");
                        if (!pngFileInfoThumb.Exists)
                        {
                            var image = ImagingUtils.OpenResizedImage(pngFile, new Size(300, 300), ImageDecodeResizeMode.Inner);
                            try
                            {
                                image.Save(pngFileInfoThumb.FullName, ImageFileFormat.Jpeg, 90);
                            }
                            finally
                            {
                                if (image != null)
                                {
                                    image.Dispose();
                                }
                            }
                        }
                        var control = new Image
                        {
                            Source = ImagingUtils.GetBitmapImage(pngFileInfoThumb.FullName, true)
                        };
                        var viewbox = new Viewbox();
                        viewbox.Child = control;
                        viewbox.Stretch = Stretch.Uniform;
                        viewbox.Width = 300;
                        viewbox.Height = 300;
                        items.Add(new TemplateMediaItem<FileInfoEx>(new FileInfoEx(pngFile), viewbox, null));
                    }
                    catch
                    {
                    }                              
                }

                // Without a Default.icon, a 2 by 2 Auto.icon is rewritten on every call. Up to
                // three thumbs fill the first cells, blank cells pad to three, and the
                // empty-folder image takes the fourth. For example, one thumb gives thumb, blank,
                // blank, folder. The thumbs are listed after the loop above, so newly made ones
                // count.
                if (!directory.GetChildFile("Default.icon").Exists)
                {
                    var emptyFolder = GetImageHelper.GetImage("Media", "EmptyFolder.png", false);

                    var thumbs = directory.GetFiles("*.thumb").Take(3).ToList();
                    
                    if (thumbs.Count > 0)
                    {
                        var grid = new UniformGrid { Rows = 2, Columns = 2, Width = 300, Height = 300 };
                        foreach (var thumb in thumbs)
                        {
                            grid.Children.Add(new Image { Source = ImagingUtils.GetBitmapImageOrNull(thumb.FullName, true) });
                        }
                        while (grid.Children.Count < 3)
                        {
                            grid.Children.Add(new Grid());
                        }
                        grid.Children.Add(new Image { Source = emptyFolder });

                        WindowsUtils.SaveToFileAsPng(grid, 96, 96, directory.GetChildFile("Auto.icon").FullName);
                    }
                }
            }

            return items;
        }

        private Size GetCompositionContainerMaxSize()
        {
            double width = 1000;
            double height = 1000;
            return new Size(width, height);
        }

        /// <summary>
        /// Builds a popup action button that sends its command name through
        /// ApplicationCommands.New; on one system setting its minimum height is 60 for easier
        /// touch.
        /// </summary>
        private Button GetHelperButton(string content, string command)
        {
            var retValue = new Button
                               {
                                   Style = (Style)FindResource("DialogViewHelperButtonStyle"),
                                   Content = ViewState.LocManager.GetString(content),
                                   Margin = (Thickness)FindResource("LeftMargin"),
                                   Command = ApplicationCommands.New,
                                   CommandParameter = command
                               };
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                retValue.MinHeight = 60;
            }

            return retValue;
        }

        private FlexyImageRef GetImageRefFromPhotoItem(PhotoItem photoItem)
        {
            const FlexyImageSource flexyImageSource = FlexyImageSource.UserImage;
            var imageRefId = photoItem.FlexyImageRefId;
            return new FlexyImageRef(imageRefId, flexyImageSource);
        }

        private FlexyEditPageCreativeLayoutMode GetInitialFlexyCreativeLayoutMode()
        {
            return FlexyEditPageCreativeLayoutMode.MoveBox;
        }

        private FlexyEditPageMode GetInitialFlexyEditPageMode()
        {
            return FlexyEditPageMode.Creative;
        }

        /// <summary>
        /// Stacks three layers in one cell: a filled disc (transparent when no background), the
        /// icon at 50 pixels (70 on one system setting), and a ring of thickness 3 in the view
        /// foreground brush.
        /// </summary>
        private Grid GetMetroButtonContent(string icon, Brush background)
        {
            var size = 50d;
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                size = 70;
            }
            var retMetroButtonContent = new Grid();
            retMetroButtonContent.Margin = new Thickness(2);
            retMetroButtonContent.Children.Add(new Ellipse { Fill = background ?? Brushes.Transparent });
            string imageGroup = "MetroWithoutCircle";
            if (background != null)
            {
                imageGroup = "WhiteMetroWithoutCircle";
            }
            retMetroButtonContent.Children.Add(new Image
            {
                Source = GetImageHelper.GetImage(imageGroup, icon, false),
                Height = size,
                Width = size
            });
            retMetroButtonContent.Children.Add(new Ellipse
            {
                Stroke = (Brush)FindResource("ViewForegroundBrush"),
                StrokeThickness = 3
            });
            return retMetroButtonContent;
        }

        /// <summary>
        /// Gives the composition an image provider and starts an async image preparer, which
        /// DisposeComposition stops. CreativeLimited is only ever raised here, never cleared, so a
        /// composition that already has it keeps it.
        /// </summary>
        private void InitializeComposition()
        {
            composition.ImageProvider = new FlexyDiLandImageProvider(null);
            composition.FlexyImageAsyncPreparer = new FlexyImageAsyncPreparer(composition.ImageProvider);
            composition.FlexyImageAsyncPreparer.Start();

            composition.PagesChanged += WhenCompositionPagesChanged;
            composition.ItemRemoved += composition_ItemRemoved;

            if (composition.Behaviour.CreativeLimited || IsCreativeLimited())
            {
                composition.Behaviour.CreativeLimited = true;
            }
            composition.Behaviour.SupportsLayoutCalculator = DiLandApp.Core.Features.LayoutCalculator;
        }

        private bool IsCreativeLimited()
        {
            return false;
        }

        private void mic_SelectionChangedPhoto(object sender, SelectionChangedEventArgs e)
        {
            FlexyPage page = composition.Pages[currentPage];
            var mic = (MediaItemsControl)sender;
            page.Items.Clear();
            foreach (PhotoItem photoItem in mic.SelectedItems)
            {
                FlexyImage flexyImage = new FlexyImage(page)
                {
                    ImageRefId = photoItem.FlexyImageRefId,
                    ImageSource = FlexyImageSource.UserImage,
                    Width = 100,
                    Height = 50,
                    BorderBrush = composition.DefaultImageBorderBrush,
                    BorderThickness = composition.DefaultImageBorderThickness
                };
                page.Items.Add(flexyImage);
            }
            page.Shuffle();
        }

        /// <summary>
        /// Each navigation step first saves the open page controls, because DisplayPage releases
        /// them.
        /// </summary>
        private void MoveToFirstPage()
        {
            SaveToPages();
            DisplayPage(0);
        }

        private void MoveToLastPage()
        {
            SaveToPages();
            DisplayPage(spreads.Count - 1);
        }

        /// <summary>
        /// Moves within the spread before leaving it. With two pages and the left selected, the
        /// right one is selected; with the right selected, the next spread opens (clamped at the
        /// last). If the selected control is not in the list, IndexOf gives -1 and the first
        /// control is selected.
        /// </summary>
        private void MoveToNextPage()
        {
            SaveToPages();

            var idx = openedPageControls.IndexOf(selectedPageControl);
            if (idx < openedPageControls.Count - 1)
            {
                openedPageControls[idx + 1].Select(null);
            }
            else
            {
                DisplayPage(currentPage + 1);
            }
        }

        /// <summary>
        /// With the left page selected, or no listed control selected (index -1), the previous
        /// spread opens with its last page selected; otherwise the page to the left is selected.
        /// </summary>
        private void MoveToPreviousPage()
        {
            SaveToPages();

            var idx = openedPageControls.IndexOf(selectedPageControl);
            if (idx > 0)
            {
                openedPageControls[idx - 1].Select(null);
            }
            else
            {
                DisplayPage(currentPage - 1, true);
            }
        }

        private void OnSelectedImage(Action<FlexyImageControl> action)
        {
            OnSelectedPageItem(action);
        }

        /// <summary>
        /// Takes a snapshot before running the action; nothing happens when no page is selected.
        /// </summary>
        private void OnSelectedPage(Action<FlexyPageControl> action)
        {
            if (selectedPageControl != null)
            {
                SaveCompositionState();
                action(selectedPageControl);
            }
        }

        private void OnSelectedPageItem(Action<FlexyPageItemControl> action)
        {
            OnSelectedPage(page =>
            {
                FlexyPageItemControl ctl = page.SelectedItem;
                if (ctl != null)
                    action(ctl);
            });
        }

        /// <summary>
        /// Runs the action only when the selected item has the requested control type; for example,
        /// an image action with a text selected does nothing, though OnSelectedPage has still taken
        /// a snapshot.
        /// </summary>
        private void OnSelectedPageItem<T>(Action<T> action) where T : FlexyPageItemControl
        {
            OnSelectedPage(page =>
            {
                FlexyPageItemControl pageItemCtl = page.SelectedItem;
                T ctl = pageItemCtl as T;
                if (ctl != null)
                    action(ctl);
            });
        }

        private void OnSelectedText(Action<FlexyTextControl> action)
        {
            OnSelectedPageItem(action);
        }

        private void OnClipartDragStarted(MediaItemsControl mic, MediaItem mediaItem)
        {
            var clipartItem = mediaItem as TemplateMediaItem<FileInfoEx>;
            if (clipartItem != null)
            {
                customCursor = CreateCursor(clipartItem.CreateDragControl());

                const string format = "fClipart";
                FrameworkElement control = clipartItem.CreateDragControl();
                string uri = clipartItem.Value.GetRelativePathUntilDirectoryName(DiLandRepository.Current.ClipartsDirectory.Name, true);
                var obj = new DataObject(format, new FlexyDataObject
                {
                    Thumbnail = WindowsUtils.ConvertToBitmapSource(control, 96, 96),
                    Parent = mic,
                    Control = mic,
                    DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(uri, FlexyImageSource.Clipart))
                });
                DragDrop.DoDragDrop(mic, obj, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Lists every available background in a popup. "Apply to all pages" appears only when
        /// there is more than one page. Selecting applies to the selected page. Dragging a colour
        /// background carries an "fFill" rectangle brush, and dragging any other background carries
        /// an "fBackground" image reference built from its GlobalUniqueId.
        /// </summary>
        private void OpenBackgrounds(UIElement button)
        {
            PresentationCategory backgroundPresentationCategory = GetBackgroundPresentationCategory();
            if (backgroundPresentationCategory == null) return;

            var items = GetAllAvailableBackgrounds().Select(x => new PresentationItemMediaItem(x)).Cast<MediaItem>().ToList();
            var group = new ListMediaGroup(null, string.Empty, items);
            var info = new MediaItemsControlInfo(group);
            if (composition.Pages.Count > 1)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ApplyBackgroundToAllPages", "ApplyBackgroundToAllPages"));
            }
            info.OnSelectionChanged = SelectBackground;
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
            {
                var presItem = mediaItem as PresentationItemMediaItem;
                if (presItem != null)
                {
                    // Two drag controls are created because CreateCursor makes the first one the
                    // child of its Viewbox, and an element can have only one parent.
                    customCursor = CreateCursor(presItem.CreateDragControl());

                    string uri = presItem.Item.GlobalUniqueId.ToString();
                    FrameworkElement control = presItem.CreateDragControl();
                    if (presItem.Item is ProductColorBackground)
                    {
                        const string format = "fFill";
                        var obj = new DataObject(format, new FlexyDataObject
                        {
                            Thumbnail = WindowsUtils.ConvertToBitmapSource(control, 96, 96),
                            Parent = mic,
                            Control = mic,
                            DataInfo = new FlexyRectangleDataObjectInfo { Background = ((ProductColorBackground)presItem.Item).ConvertColorToBrush() }
                        });
                        DragDrop.DoDragDrop(mic, obj, DragDropEffects.Move);
                    }
                    else
                    {
                        const string format = "fBackground";
                        var obj = new DataObject(format, new FlexyDataObject
                        {
                            Thumbnail = WindowsUtils.ConvertToBitmapSource(control, 96, 96),
                            Parent = mic,
                            Control = mic,
                            DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(uri, FlexyImageSource.Background))
                        });
                        DragDrop.DoDragDrop(mic, obj, DragDropEffects.Move);
                    }
                }
            };
            OpenMediaItemsControlPopup(button, info);
        }

        private void OpenCliparts(UIElement button)
        {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                // On this system setting a NullReferenceException raised while opening the
                // chooser, for example when no page control is selected yet, is logged instead of
                // propagating.
                try
                {
                    ChooseAndAddClipart(string.Empty);
                }
                catch (NullReferenceException ex)
                {
                    Logger.Error(ex);
                }
                return;
            }
            if (DiLandApp.Core.SystemSettings.IsKis)
            {
                ChooseAndAddClipart(string.Empty);
            }
            else
            {
                ChooseAndAddClipart(string.Empty);
            }
        }

        private void OpenFlexyBackgrounds(UIElement button)
        {
            var backgroundProvider = ViewNavigator;
            var items = new List<MediaItem>();
            var firstPage = openedPageControls.First().FlexyPage;
            var pageSize = new Size(firstPage.Width, firstPage.Height);
            int idx = composition.Pages.IndexOf(firstPage);
            var pageDef = product.GetTemplatePageByPosition(idx, composition.Pages.Count);
            var group = new ListMediaGroup(null, "", items);
            var info = new MediaItemsControlInfo(group);
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ChangeBackgroundFromPhoto", "ChangeBackgroundFromPhoto"));
            if (composition.Pages.Count > 1)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ApplyBackgroundToAllPages", "ApplyBackgroundToAllPages"));
            }
            info.OnSelectionChanged = SelectFlexyBackground;
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
            {
                var flBg = mediaItem as TemplateMediaItem<LanrenexFlexyBackground>;
                if (flBg != null)
                {
                    var value = flBg.Value;
                    customCursor = CreateCursor(flBg.CreateDragControl());

                    const string format = "fBackground";
                    FrameworkElement control = flBg.CreateDragControl();
                    var obj = new DataObject(format, new FlexyDataObject
                    {
                        Thumbnail = WindowsUtils.ConvertToBitmapSource(control, 96, 96),
                        Parent = mic,
                        Control = mic,
                        DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(value.BackgroundID.ToString(), FlexyImageSource.LanrenexGraphicPage))
                    });
                    DragDrop.DoDragDrop(mic, obj, DragDropEffects.Move);
                }
            };
            OpenMediaItemsControlPopup(button, info);
        }

        /// <summary>
        /// Builds preview tiles for the layouts that fit the first open page's layout area. The
        /// layouts come from that page's template layout group and are ordered by image count. The
        /// list opens scrolled to the first layout whose image count equals the user photos on the
        /// selected page (1 when none is selected). For example, 3 filled photo slots scroll to the
        /// first 3-image layout.
        /// </summary>
        private void OpenLayouts(UIElement button)
        {
            MediaItem firstItem = null;
            var backgroundProvider = ViewNavigator;
            var items = new List<MediaItem>();
            var firstPage = openedPageControls.First().FlexyPage;
            var pageSize = new Size(firstPage.Width, firstPage.Height);
            int idx = composition.Pages.IndexOf(firstPage);
            var pageDef = product.GetTemplatePageByPosition(idx, composition.Pages.Count);
            var defaultLayoutProvider = pageDef.LayoutsProvider;
            var layoutProvider = product.GetFlexyLayoutsProviderBySize(firstPage.LayoutArea.Width, firstPage.LayoutArea.Height);
            var layouts = layoutProvider.GetPageLayoutsByGroup(pageDef.GetLayoutGroupId()).OrderBy(x => x.NumberOfImages);
            int numPhotos = 1;
            if (selectedPageControl != null)
            {
                numPhotos = selectedPageControl.FlexyPage.Items.OfType<FlexyImage>().Where(x => x.IsUserImage && StringUtils.HasContent(x.ImageRefId)).Count();
            }
            foreach (var layout in layouts)
            {
                var pageControl = new Canvas
                {
                    Width = firstPage.Width,
                    Height = firstPage.Height,
                    ClipToBounds = true
                };
                pageControl.Background = Brushes.White;
                // The layout background, when present, goes first so it is drawn beneath the
                // content; images are then drawn in ZIndex order.
                List<FlexyPageItem> pageItems = layout.GetContent(firstPage.LayoutArea).ToList();

                var lb = layout.GetBackground();

                if (lb != null)
                {
                    pageItems.Insert(0, lb);
                }

                foreach (var image in pageItems.OfType<FlexyImage>().OrderBy(x => x.ZIndex))
                {
                    FrameworkElement c = null;
                    // A pink rectangle marks each slot for a user photo. Other images are rendered
                    // through the provider at up to 500 by 500, and an image the provider cannot
                    // return is left out.
                    if (image.IsUserImage)
                    {
                        var rectangle = new Rectangle
                        {
                            Width = image.Width,
                            Height = image.Height,
                            Fill = Brushes.Pink
                        };
                        c = rectangle;
                    }
                    else
                    {
                        var source = composition.ImageProvider.GetBitmapImage(true, image.ImageRefId, image.ImageSource, new Size(500, 500), new List<ImageCommand>(), 0);
                        if (source != null)
                        {
                            var control = new Image
                                              {
                                                  Source = source,
                                                  Width = image.Width,
                                                  Height = image.Height,
                                              };
                            if (image.StretchMode == FlexyImageStretchMode.Fill)
                                control.Stretch = Stretch.Fill;
                            else if (image.StretchMode == FlexyImageStretchMode.Uniform)
                                control.Stretch = Stretch.Uniform;
                            else if (image.StretchMode == FlexyImageStretchMode.UniformToFill)
                                control.Stretch = Stretch.UniformToFill;
                            c = control;
                        }
                    }

                    if (c != null)
                    {
                        // Rotation is about the centre, matching the item's Angle, and the item is
                        // placed at its own X and Y on the page-sized canvas.
                        if (image.Angle != 0)
                        {
                            c.RenderTransformOrigin = new Point(0.5, 0.5);
                            c.RenderTransform = new RotateTransform(image.Angle);
                        }
                        Canvas.SetTop(c, image.Y);
                        Canvas.SetLeft(c, image.X);
                        pageControl.Children.Add(c);
                    }
                }

                var viewbox = new Viewbox();
                viewbox.Child = pageControl;
                viewbox.Stretch = Stretch.Uniform;
                viewbox.Width = pageControl.Width;
                viewbox.Height = pageControl.Height;
                var item = new TemplateMediaItem<FlexyPageLayout>(layout, viewbox);
                items.Add(item);
                if (firstItem == null && pageItems.OfType<FlexyImage>().Count() == numPhotos)
                {
                    firstItem = item;
                }
            }

            var group = new ListMediaGroup(null, "", items);
            var info = new MediaItemsControlInfo(group);
            if (composition.SupportsShuffle)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_Shuffle", "Shuffle"));
            }
            info.OnSelectionChanged = SelectLayout;
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
            {
                var flBg = mediaItem as TemplateMediaItem<FlexyPageLayout>;
                if (flBg != null)
                {
                    var value = flBg.Value;
                    customCursor = CreateCursor(flBg.CreateDragControl());

                    const string format = "fLayout";
                    FrameworkElement control = flBg.CreateDragControl();
                    var obj = new DataObject(format, new FlexyDataObject
                    {
                        Thumbnail = WindowsUtils.ConvertToBitmapSource(control, 96, 96),
                        Parent = mic,
                        Control = mic,
                        DataInfo = new FlexyLayoutDataObjectInfo { Layout = value }
                    });
                    DragDrop.DoDragDrop(mic, obj, DragDropEffects.Move);
                }
            };
            OpenMediaItemsControlPopup(button, info, firstItem);
        }

        /// <summary>
        /// Replaces any open popup with a 600 by 300 two-row list under the target. Selection is
        /// forwarded only for non-null items, and drags go to info.OnMediaItemDragStarted. The
        /// action buttons and a Close button sit right-aligned below the list. The loader starts
        /// only after the popup is open.
        /// </summary>
        private void OpenMediaItemsControlPopup(UIElement placementTarget, MediaItemsControlInfo info, MediaItem firstItem = null)
        {
            ClosePopup();
            currentPopup = CreatePopup(placementTarget);
            var requiredWidth = 600d;
            var mic = new MediaItemsControl
                          {
                              Width = requiredWidth,
                              Height = 300,
                              Rows = 2
                          };
            mic.SelectionChanged += (sender, e) =>
                                    {
                                        var mediaItemsControl = (MediaItemsControl)sender;
                                        var mediaItem = mediaItemsControl.SelectedItem;
                                        if (mediaItem != null)
                                        {
                                            if (info.OnSelectionChanged != null)
                                            {
                                                info.OnSelectionChanged(mediaItem);
                                            }
                                        }
                                    };
            mic.GiveFeedback += WhenMediaItemsControlGiveFeedback;
            mic.MediaItemDragStarted += (sender, e) =>
                                        {
                                            var mediaItemsControl = (MediaItemsControl)sender;
                                            info.OnMediaItemDragStarted(mediaItemsControl, e.MediaItem);
                                        };

            var topButtons = new WrapPanel
                                 {
                                     HorizontalAlignment = HorizontalAlignment.Right,
                                     Margin = (Thickness)FindResource("TopMargin")
                                 };
            foreach (var myActions in info.Actions)
            {
                topButtons.Children.Add(GetHelperButton(myActions.Text, myActions.Command));
            }
            topButtons.Children.Add(GetHelperButton("S_Views_FlexyCompositionEditor_Buttons_ClosePopup", "ClosePopup"));

            var userControl = new StackPanel();
            userControl.Children.Add(mic);
            userControl.Children.Add(topButtons);

            Border container = CreatePopupContainer();
            container.Child = userControl;
            // When the main window is narrower than 805, the whole container is scaled down into a
            // 320 by 200 Viewbox.
            if (Application.Current.MainWindow.Width < 805)
            {
                var viewbox = new Viewbox
                                  {
                                      Width = 320,
                                      Height = 200,
                                      Child = container
                                  };
                currentPopup.Child = viewbox;
            }
            else currentPopup.Child = container;

            currentPopup.IsOpen = true;

            BeginMediaItemsControl(mic, info.Loader, info.MediaGroup, info.Filter, firstItem);
        }

        /// <summary>
        /// Restores the page and item saved by PushSelection; does nothing when no page was
        /// selected at push time.
        /// </summary>
        private void PopSelection()
        {
            if (prevSelectedPageControl != null)
            {
                prevSelectedPageControl.Select(prevSelectedPageItemControl);
            }
        }

        /// <summary>
        /// Remembers the selected page and item, then unselects, so the text dialog opens with
        /// nothing selected.
        /// </summary>
        private void PushSelection()
        {
            if (selectedPageControl != null)
            {
                prevSelectedPageControl = selectedPageControl;
                prevSelectedPageItemControl = selectedPageControl.SelectedItem;
                selectedPageControl.Unselect();
            }
            else
            {
                prevSelectedPageControl = null;
                prevSelectedPageItemControl = null;
            }
        }

        /// <summary>
        /// An item cut from a page goes into the working area control.
        /// </summary>
        private void p_ItemCut(object sender, FlexyPageItemEventArgs e)
        {
            areaControl.Add(e.Item);
        }

        private void Redo()
        {
        }

        /// <summary>
        /// Unsubscribes the handlers DisplayPage added, lets each control release its resources,
        /// then empties the list.
        /// </summary>
        private void ReleaseOpenedPageControls()
        {
            foreach (FlexyPageControl p in openedPageControls)
            {
                p.Edit -= currentPageControl_Edit;
                p.SelectionChanged -= currentPageControl_SelectionChanged;
                p.ItemCut -= p_ItemCut;
                p.ReleaseResources();
            }
            openedPageControls.Clear();
        }

        /// <summary>
        /// Only movable pages can be removed, and only after the user confirms. The removal sits
        /// between ResetChanges and VerifyChanges on the composition.
        /// </summary>
        private void RemovePage()
        {
            OnSelectedPage(x =>
                               {
                                   FlexyPage page = x.FlexyPage;
                                   if (page.CanMove)
                                   {
                                       ViewUtils.ShowConfirmation(this, "S_Views_FlexyCompositionEditor_DeletePage", () =>
                                                                                                                         {
                                                                                                                             XElement node = page.GetNode();
                                                                                                                             page.Composition.ResetChanges();
                                                                                                                             page.Remove();
                                                                                                                             page.Composition.VerifyChanges();
                                                                                                                         });
                                   }
                               });
        }

        /// <summary>
        /// Writes every open page control into its page, then compares the composition XML with the
        /// top snapshot. For example, two presses with no edit between them push one snapshot, not
        /// two.
        /// </summary>
        private void SaveCompositionState()
        {
            foreach (FlexyPageControl p in openedPageControls)
            {
                p.SaveToPage();
            }
            string oldState = null;
            if (compositionStates.Count > 0)
            {
                oldState = compositionStates.Peek();
            }
            string newState = composition.GetNode().ToString();
            if (oldState != newState)
            {
                compositionStates.Push(newState);
            }

        }

        private void SaveToPages()
        {
            foreach (FlexyPageControl p in openedPageControls)
            {
                p.SaveToPage();
            }
        }

        /// <summary>
        /// Needs a selected page control. Pages that cannot change background are left alone before
        /// any snapshot. A colour background replaces the page model's background with a brush
        /// rectangle, after saving the controls so pending control edits are not lost. Any other
        /// background is applied through the page control by its GlobalUniqueId.
        /// </summary>
        private void SelectBackground(MediaItem mediaItem)
        {
            FlexyPageControl c = selectedPageControl;
            FlexyPage page = c.FlexyPage;
            if (!page.CanChangeBackground) return;

            SaveCompositionState();
            var presItem = mediaItem as PresentationItemMediaItem;
            if (presItem != null)
            {
                List<ImageCommand> commands = null;
                // custom color
                var bg = presItem.Item as ProductColorBackground;
                if (bg != null)
                {
                    SaveToPages();
                    Brush brush = bg.ConvertColorToBrush();
                    page.ChangeBackground(new FlexyRectangle(page) { Background = brush });
                    page.Composition.VerifyChanges();
                }
                else
                {
                    string uri = presItem.Item.GlobalUniqueId.ToString();
                    FlexyImageSource source = FlexyImageSource.Background;
                    c.ChangeBackground(uri, source, 1, commands);
                }
            }
        }

        private void SelectFlexyBackground(MediaItem mediaItem)
        {
            FlexyPageControl c = selectedPageControl;
            if (!c.FlexyPage.CanChangeBackground) return;

            var presItem = mediaItem as TemplateMediaItem<LanrenexFlexyBackground>;
            if (presItem != null)
            {
                SaveCompositionState();
                List<ImageCommand> commands = null;
                FlexyImageSource source = FlexyImageSource.LanrenexGraphicPage;
                c.ChangeBackground(presItem.Value.BackgroundID.ToString(), source, 1, commands);
            }
        }

        private void SelectFlexyDecorator(MediaItem mediaItem)
        {
            var mi = mediaItem as TemplateMediaItem<FileInfoEx>;
            if (mi != null)
            {
                OnSelectedImage(x => x.ApplyDecorator(mi.Value.FullName));
            }
        }

        /// <summary>
        /// Pages that cannot change layout and items that are not layouts are ignored; otherwise a
        /// snapshot is taken and the layout is applied to the selected page control.
        /// </summary>
        private void SelectLayout(MediaItem mediaItem)
        {
            FlexyPageControl c = selectedPageControl;
            if (!c.FlexyPage.CanChangeLayout) return;

            var presItem = mediaItem as TemplateMediaItem<FlexyPageLayout>;
            if (presItem != null)
            {
                SaveCompositionState();
                c.ApplyLayout(presItem.Value);
            }
        }

        private void Undo()
        {
        }

        /// <summary>
        /// Fully unselects every page except the selected one, which gets Select(null) so none of
        /// its items stays selected.
        /// </summary>
        private void UnselectPageControlItems()
        {
            foreach (FlexyPageControl pageControl in openedPageControls)
            {
                if (pageControl != selectedPageControl)
                {
                    pageControl.Unselect();
                }
            }
            if (selectedPageControl != null)
            {
                selectedPageControl.Select(null);
            }
        }

        /// <summary>
        /// A null txt means adding a new text to textControl. The dialog is prefilled from the
        /// existing text or the last-used settings. The current selection is pushed before opening
        /// and restored on cancel.
        /// </summary>
        private void UpdateImageTextControl(FlexyPageControl textControl, FlexyTextControl txt)
        {
            bool isAdding = txt == null;


            List<FontFamily> fonts = DiLandApp.Core.GetFontFamilies(product);
            var content = new EditTextProcessView(fonts);
            if (txt != null)
            {
                content.SelectedText = txt.Text;
                content.SelectedForeground = txt.Foreground;
                content.SelectedFontFamily = txt.FontFamily;
                content.SelectedFontWeight = txt.FontWeight;
                content.SelectedFontStyle = txt.FontStyle;
                content.SelectedTextAlignment = txt.TextAlignment;
            }
            else
            {
                content.SelectedForeground = lastFontForeground;
                content.SelectedFontFamily = lastFontFamily;
                content.SelectedFontWeight = lastFontWeight;
                content.SelectedFontStyle = lastFontStyle;
                content.SelectedTextAlignment = lastTextAlignment;
            }

            PushSelection();

            ViewUtils.OpenDialog(this, "S_Views_EditPhotos_Text", content,
                                 () =>
                                     {
                                         SaveCompositionState();

                                         // The chosen settings are remembered even when the text
                                         // ends up empty. A text that is empty or only newlines
                                         // and spaces, such as "\r\n  ", leaves the page
                                         // unchanged.
                                         lastFontFamily = content.SelectedFontFamily;
                                         lastFontForeground = content.SelectedForeground;
                                         lastFontWeight = content.SelectedFontWeight;
                                         lastFontStyle = content.SelectedFontStyle;
                                         lastTextAlignment = content.SelectedTextAlignment;
                                         if (StringUtils.IsNullOrEmpty(content.SelectedText)) return;
                                         if (StringUtils.IsNullOrEmpty(content.SelectedText.Replace(Environment.NewLine, "").Trim())) return;

                                         if (isAdding)
                                         {
                                             FlexyPage page = composition.Pages[currentPage];
                                             // A new text starts at the page control's full size
                                             // with the composition's default shadow. After
                                             // AutoWidth, its height comes from
                                             // SizeUtils.GetInnerSize within a box a quarter of
                                             // the page size, for example 200 by 150 on an 800 by
                                             // 600 page.
                                             txt = new FlexyTextControl(content.SelectedText)
                                             {
                                                 Width = textControl.ActualWidth,
                                                 Height = textControl.ActualHeight,
                                                 ShadowDepth = page.Composition.DefaultShadowDepth
                                             };
                                             txt.AutoWidth(null);
                                             txt.Height = SizeUtils.GetInnerSize(new Size(txt.Width, txt.Height), new Size(textControl.ActualWidth / 4, textControl.ActualHeight / 4)).Height;
                                         }
                                         // For an existing text, its current position and size are
                                         // passed to AutoWidth; a new text passes Rect.Empty. The
                                         // control is added only when new, then the page is saved
                                         // and the text selected.
                                         Rect rect = Rect.Empty;
                                         if (!isAdding)
                                         {
                                             rect = new Rect(Canvas.GetLeft(txt), Canvas.GetTop(txt), txt.Width, txt.Height);
                                         }

                                         txt.Text = content.SelectedText;
                                         txt.FontFamily = lastFontFamily;
                                         txt.Foreground = lastFontForeground;
                                         txt.FontWeight = lastFontWeight;
                                         txt.FontStyle = lastFontStyle;
                                         txt.TextAlignment = lastTextAlignment;
                                         txt.AutoWidth(rect);
                                         if (isAdding)
                                             textControl.AddControl(txt);
                                         textControl.SaveToPage();
                                         textControl.Select(txt);
                                     }, () => PopSelection());
        }

        /// <summary>
        /// Redisplays the same spread after a resize so the row heights follow the new size;
        /// currentPage is -1 only while DisplayPage rebuilds.
        /// </summary>
        private void WhenAreaControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            int pageIndex = currentPage;
            currentPage = -1;
            DisplayPage(pageIndex);
        }

        /// <summary>
        /// After pages are added or removed, it takes a snapshot, recomputes spreads and paging
        /// flags, rebuilds the buttons, then redisplays at the same spread index. DisplayPage
        /// clamps that index, so removing the last spread shows the new last one.
        /// </summary>
        private void WhenCompositionPagesChanged(object sender, EventArgs e)
        {
            SaveCompositionState();

            spreads = product.GetSpreads(null, composition);
            SupportsFirstAndLastPages = spreads.Count > 2;
            SupportsPaging = spreads.Count > 1;
            AddButtons();
            int p = currentPage;
            currentPage = -1;
            if (currentPage >= spreads.Count)
            {
                MoveToLastPage();
            }
            else
            {
                DisplayPage(p);
            }
        }

        /// <summary>
        /// While a custom cursor exists it replaces the default drag cursors; the event is always
        /// marked handled.
        /// </summary>
        private void WhenMediaItemsControlGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (customCursor != null)
            {
                e.UseDefaultCursors = false;
                Mouse.SetCursor(customCursor);
            }
            e.Handled = true;
        }        
    }
}
