/*
 * Hosts a templated editor for one composition order item: it shows the composition's spreads as
 * page controls, builds a toolbar of grouped round buttons, and opens popups and dialogs for
 * photos, backgrounds, layouts, masks, cliparts and text. Toolbar buttons and popup helper buttons
 * both run named commands from a CommandRegistry through ExecuteCommand. OnApplyTemplate must run
 * before any paging or toolbar work, because it resolves the template parts, loads the
 * composition, spreads and templates, shows the first spread and builds the toolbar. DisplayPage
 * destroys and recreates the page controls of the current spread. It wires their Edit and
 * SelectionChanged events into the shared selectedPageControl state that most commands act on.
 * Before paging or confirming, SaveToPages writes the edits held by the page controls back to the
 * composition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Resources;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.ZenmeNix.Flexy.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Domain.Products;
using ValnoRa.DiLand.SL.SilverlightApp.ProcessView;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    /// <summary>
    /// Control whose look comes from the default style keyed on its own type; the template must
    /// supply the PART_ elements read in OnApplyTemplate, and PART_FlexyWorkingAreaControl is used
    /// without a null check.
    /// </summary>
    public class FlexyCompositionEditorView : Control
    {
        /// <summary>
        /// Title of the spread on screen; the paging button group binds its caption to this through
        /// the "*CurrentPageText" header.
        /// </summary>
        public static readonly DependencyProperty CurrentPageTextProperty =
            DependencyProperty.Register("CurrentPageText", typeof(string),
            typeof(FlexyCompositionEditorView), new PropertyMetadata(""));
        /// <summary>
        /// Localized quantity caption, refreshed only by ChangeQuantity and bound by the quantity
        /// button group through "*QuantityText".
        /// </summary>
        public static readonly DependencyProperty QuantityTextProperty =
            DependencyProperty.Register("QuantityText", typeof(string),
            typeof(FlexyCompositionEditorView), new PropertyMetadata(""));
        /// <summary>
        /// Set in OnApplyTemplate to true when the product has more than two spreads; AddButtons
        /// then adds first and last page buttons next to previous and next.
        /// </summary>
        public static readonly DependencyProperty SupportsFirstAndLastPagesProperty =
            DependencyProperty.Register("SupportsFirstAndLastPages", typeof(bool),
            typeof(FlexyCompositionEditorView), new PropertyMetadata(false));
        /// <summary>
        /// Set in OnApplyTemplate to true when the product has more than one spread; when false,
        /// AddButtons adds no paging group at all.
        /// </summary>
        public static readonly DependencyProperty SupportsPagingProperty =
            DependencyProperty.Register("SupportsPaging", typeof(bool),
            typeof(FlexyCompositionEditorView), new PropertyMetadata(false));
        /// <summary>
        /// When false, OnApplyTemplate collapses the working area control, and the deferred layout
        /// pass in DisplayPage gives its row a zero height.
        /// </summary>
        public static readonly DependencyProperty SupportsWorkingAreaProperty =
            DependencyProperty.Register("SupportsWorkingArea", typeof(bool),
            typeof(FlexyCompositionEditorView), new PropertyMetadata(true));
        /// <summary>
        /// Working area that receives items cut from a page and items the composition reports as
        /// removed.
        /// </summary>
        private FlexyWorkingAreaControl areaControl;
        private Panel buttonsPanel;
        /// <summary>
        /// Index into spreads of the spread on screen, -1 before the first display. DisplayPage
        /// returns early for the index already shown, so callers reset this to -1 to force a
        /// rebuild of the same spread.
        /// </summary>
        private int currentPage = -1;
        /// <summary>
        /// Template pages of the product; a non-empty list enables the layout and background
        /// buttons, and their sizes bound the composition area in GetCompositionContainerMaxSize.
        /// </summary>
        private List<TemplatePage> cachedTemplates;
        private FlexyComposition composition;
        private RowDefinition compositionRowDef;
        private Grid container;
        /// <summary>
        /// Order item being edited; it is given by the constructor or taken from the navigator's
        /// view state in OnApplyTemplate, and every method after OnApplyTemplate dereferences it.
        /// </summary>
        private CompositionOrderItem currentCompositionOrderItem;
        /// <summary>
        /// Edit mode pushed to every page control DisplayPage creates; ToggleEditPageMode switches
        /// it between Locked and UnlockedItems.
        /// </summary>
        private FlexyEditPageMode currentEditPageMode;
        /// <summary>
        /// The single popup the view opens. ClosePopup empties it and keeps the instance, and each
        /// OpenMediaItemsControlPopup call replaces it. Its Tag holds the MediaItemsControl so that
        /// RecalcUsed can refresh usage counts.
        /// </summary>
        private Popup currentPopup;
        /// <summary>
        /// Lets AddButtonSeparator skip the separator before the first group; AddButtons resets it
        /// on every rebuild.
        /// </summary>
        private bool isFirstSeparator = true;
        /// <summary>
        /// Font settings from the last accepted text dialog. UpdateImageTextControl uses them as
        /// defaults for new text and applies them to the edited control. OnApplyTemplate overrides
        /// the family and foreground with the composition defaults.
        /// </summary>
        private FontFamily lastFontFamily = new FontFamily("Arial, Tahoma");
        private Brush lastFontForeground = Brushes.Crimson;
        private FontSource lastFontSource;
        private FontStyle lastFontStyle = FontStyles.Normal;
        private FontWeight lastFontWeight = FontWeights.Normal;
        private Button openClipartsButton;
        /// <summary>
        /// Page controls of the current spread in left-to-right order, with -1 placeholder slots
        /// left out; the list is filled by DisplayPage and emptied by ReleaseOpenedPageControls.
        /// </summary>
        private List<FlexyPageControl> openedPageControls = new List<FlexyPageControl>();
        private Button openPhotosButton;
        /// <summary>
        /// Selection saved by PushSelection before the text dialog opens, and restored by
        /// PopSelection when that dialog is cancelled.
        /// </summary>
        private FlexyPageControl prevSelectedPageControl;
        private FlexyPageItemControl prevSelectedPageItemControl;
        /// <summary>
        /// Registry created in the constructor, so commands exist before the template is applied.
        /// </summary>
        private readonly CommandRegistry registry;
        /// <summary>
        /// Last page control that raised SelectionChanged, or null before any did.
        /// OnSelectedPage-based commands do nothing while it is null, but several other methods
        /// dereference it directly.
        /// </summary>
        private FlexyPageControl selectedPageControl;
        private FlexyPageItemControl selectedPageItemControl;
        /// <summary>
        /// Photos offered in the photo popup and in the choose-photo dialog; DoAddPhotosFromFiles
        /// re-reads it from the navigator's view state after an import.
        /// </summary>
        private List<PhotoItem> selectedPhotos;
        /// <summary>
        /// Spreads of the product, each listing composition page indices with -1 for an empty slot;
        /// reloaded on every DisplayPage(int) call and when the composition's pages change.
        /// </summary>
        private List<SpreadInfo> spreads;
        private RowDefinition workingAreaRowDef;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexyCompositionEditorView"/> class.
        /// </summary>
        public FlexyCompositionEditorView()
        {
            // Picks up the default style registered for this type, which supplies the template
            // parts.
            DefaultStyleKey = typeof(FlexyCompositionEditorView);

            // The Unloaded handler stops the async image preparer, detaches from the composition,
            // and releases the page controls and popup.
            Unloaded += FlexyCompositionEditorView_Unloaded;
            // Lets OnDrop receive files dragged onto the view.
            this.AllowDrop = true;

            //setup command registry
            registry = new CommandRegistry(this);
            this.RegisterCommands(registry);
        }

        /// <summary>
        /// Used when the caller already knows the order item, photos and mode; because
        /// currentCompositionOrderItem is then non-null, OnApplyTemplate does not read them from
        /// the navigator. A null photo sequence gives an empty selectedPhotos list.
        /// </summary>
        public FlexyCompositionEditorView(CompositionOrderItem c, IEnumerable<PhotoItem> photoItems, FlexyEditPageMode mode)
            : this()
        {
            currentCompositionOrderItem = c;
            // OnApplyTemplate assigns composition again from the same order item, so this early
            // value only matters for calls made before the template is applied.
            composition = c.Composition;
            currentEditPageMode = mode;

            selectedPhotos = new List<PhotoItem>();
            if (photoItems != null)
            {
                selectedPhotos.AddRange(photoItems);
            }
        }

        public string CurrentPageText
        {
            get
            {
                return (string)GetValue(CurrentPageTextProperty);
            }
            set
            {
                SetValue(CurrentPageTextProperty, value);
            }
        }

        /// <summary>
        /// Reads and writes the order item directly, without the minimum check or the QuantityText
        /// refresh that ChangeQuantity performs.
        /// </summary>
        public int Quantity
        {
            get
            {
                return currentCompositionOrderItem.Quantity;
            }
            set
            {
                currentCompositionOrderItem.Quantity = value;
            }
        }

        public string QuantityText
        {
            get
            {
                return (string)GetValue(QuantityTextProperty);
            }
            set
            {
                SetValue(QuantityTextProperty, value);
            }
        }

        public bool SupportsFirstAndLastPages
        {
            get
            {
                return (bool)GetValue(SupportsFirstAndLastPagesProperty);
            }
            set
            {
                SetValue(SupportsFirstAndLastPagesProperty, value);
            }
        }

        public bool SupportsPaging
        {
            get
            {
                return (bool)GetValue(SupportsPagingProperty);
            }
            set
            {
                SetValue(SupportsPagingProperty, value);
            }
        }

        public bool SupportsWorkingArea
        {
            get
            {
                return (bool)GetValue(SupportsWorkingAreaProperty);
            }
            set
            {
                SetValue(SupportsWorkingAreaProperty, value);
            }
        }

        /// <summary>
        /// Valori delle proprietà
        /// </summary>
        public Boolean HideClipartButton { get; set; }
        /// <summary>
        /// The Hide flags are plain properties that AddButtons reads when it builds the toolbar.
        /// For a CompositionProduct, OnApplyTemplate overwrites the background, layout, image and
        /// add/remove page flags from the product's capabilities. HideImageButton and
        /// HideAddAndRemovePage then follow CanChangeLayout.
        /// </summary>
        public Boolean HideBackgroundButton { get; set; }
        public Boolean HideLayoutButton { get; set; }
        public Boolean HideImageButton { get; set; }
        public Boolean HideConfirmButton { get; set; }
        public Boolean HideAddAndRemovePage { get; set; }
        /// <summary>
        /// Copied onto each page control DisplayPage creates, so a change reaches only spreads
        /// built afterwards.
        /// </summary>
        public Boolean DisableSelectionPageBorder { get; set; }

        /// <summary>
        /// Drops the popup contents, removes every adorner from this view, and leaves the selected
        /// page control selected with no item.
        /// </summary>
        public void CloseAdornersOrPopups()
        {
            ClosePopup();

            ViewUtils.RemoveAllAdorners(this);

            if (selectedPageControl != null)
            {
                selectedPageControl.Select(null);
            }
        }

        /// <summary>
        /// Conferma il composition.
        /// </summary>
        public bool Confirm()
        {
            // Popups and adorners are closed first, so neither stays open over the next view or
            // over the empty-page message.
            CloseAdornersOrPopups();

            //prima di confermare verifico se ci sono pagine vuote che sono variabili
            List<FlexyPage> emptyVarPages = composition.GetEmptyVariablePages();
            // When empty variable pages exist, the decision moves to the message box callback and
            // the method returns at once. Yes jumps to the first empty page and opens the photo
            // popup, but only when the photo button exists. No runs DoConfirm. Any other result
            // does nothing.
            if (emptyVarPages.Count > 0)
            {
                //ho trovato pagine vuote nella composizione: chiedo all'utente se vuole andare a prima pagina vuota, se va a prima pagina vuota apro la scelta delle foto, altrimenti continuo a confermare

                string str = "S_Views_FlexyCompositionEditor_EmptyPages_One";
                // With more than one empty page, the multi-page string is formatted with the
                // count; for example, three empty pages pass 3 to the localized text.
                if (emptyVarPages.Count > 1)
                {
                    str = LocManager.GetString("S_Views_FlexyCompositionEditor_EmptyPages_Multi", emptyVarPages.Count);
                }

                ViewUtils.ShowMessage(this, str, MessageBoxButtonEx.YesNo, result =>
                {
                    MessageBoxResult mbr = (MessageBoxResult)result;
                    if (mbr == MessageBoxResult.Yes)
                    {
                        // DisplayPage(FlexyPage) looks for the spread that contains this page and
                        // selects the matching side of the spread.
                        FlexyPage firstEmptyPage = emptyVarPages.First();

                        //vado alla pagina
                        DisplayPage(firstEmptyPage);

                        //apro la scelta delle foto
                        if (openPhotosButton != null)
                        {
                            OpenPhotos(openPhotosButton);
                        }
                    }
                    else if (mbr == MessageBoxResult.No)
                    {
                        DoConfirm();
                    }
                });

                return false;
            }

            // Without empty variable pages, the save and the navigation run straight away through
            // DoConfirm.
            DoConfirm();

            return false;
        }

        /// <summary>
        /// Executes the command with the given id.
        /// </summary>
        /// <param name="commandId">Name of the command.</param>
        public void ExecuteCommand(string commandId)
        {
            // The registry is created in the constructor, so this check only guards against its
            // absence.
            if (registry != null)
            {
                registry.Execute(commandId);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template parts are read on every template application; the working area, buttons
            // panel and row definitions are used later without null checks.
            container = (Grid)GetTemplateChild("PART_Container");
            Grid unselectArea = (Grid)GetTemplateChild("PART_UnselectArea");
            if (unselectArea != null)
            {
                // A click released on the free area clears the item selection in every page
                // control and leaves the selected page control with no item.
                unselectArea.MouseLeftButtonUp += (sender, e) => UnselectPageControlItems();
            }
            buttonsPanel = (Panel)GetTemplateChild("PART_ButtonsPanel");
            compositionRowDef = (RowDefinition)GetTemplateChild("PART_CompositionRowDef");
            areaControl = (FlexyWorkingAreaControl)GetTemplateChild("PART_FlexyWorkingAreaControl");
            workingAreaRowDef = (RowDefinition)GetTemplateChild("PART_WorkingAreaRowDef");

            if (SupportsWorkingArea)
            {
                // A click on the working area clears page item selection. A size change rebuilds
                // the current spread, so the pages re-measure against the new space.
                areaControl.MouseLeftButtonDown += (sender, e) => UnselectPageControlItems();
                areaControl.SizeChanged += WhenAreaControlSizeChanged;
            }
            else
            {
                areaControl.Visibility = Visibility.Collapsed;
            }

            // Without an order item from the constructor, the item and the photos to edit come
            // from the navigator's view state, and editing starts in the initial mode, which is
            // Locked.
            if (currentCompositionOrderItem == null)
            {
                var navigator = ViewUtils.GetNavigator(this);
                currentCompositionOrderItem = navigator.ViewState.CurrentCompositionOrderItem;
                currentEditPageMode = GetInitialFlexyEditPageMode();
                selectedPhotos = navigator.ViewState.GetCurrentPhotosToEdit();
            }

            composition = currentCompositionOrderItem.Composition;
            // PagesChanged rebuilds the spreads and redisplays the current spread; ItemRemoved
            // forwards removed content to the working area. Only PagesChanged is detached on
            // Unloaded.
            composition.PagesChanged += WhenCompositionPagesChanged;
            composition.ItemRemoved += composition_ItemRemoved;

            // With no theme set, the theme is inferred from the first page's background. If that
            // background is a FlexyImage, the first theme whose background ids include its
            // ImageRefId is used. With no match, the theme stays null and the backgrounds popup
            // shows no theme images.
            if (currentCompositionOrderItem.Theme == null && composition.Pages.Count > 0)
            {
                FlexyPage firstprev = composition.Pages.First();
                var firstBg = firstprev.Background as FlexyImage;
                if (firstBg != null)
                {
                    //ricavo il prodotto dal riferimento
                    var themes = DiLandApp.Core.GetThemes();
                    var theme = themes.FirstOrDefault(x => x.Backgrounds.Select(b => b.Id).Contains(firstBg.ImageRefId));
                    if (theme != null)
                    {
                        currentCompositionOrderItem.Theme = theme;
                    }
                }
            }

            Product eCard = currentCompositionOrderItem.Product;

            CompositionProduct composizione = eCard as CompositionProduct;

            // Templates and spreads are both taken from the product; the spread count decides
            // which paging buttons appear.
            cachedTemplates = eCard.GetTemplatePages();
            spreads = eCard.GetSpreads(currentCompositionOrderItem);

            // For example, 3 spreads enable first/last and paging, 2 spreads enable paging only,
            // and 1 spread enables neither.
            SupportsFirstAndLastPages = spreads.Count > 2;
            SupportsPaging = spreads.Count > 1;

            if (composizione != null)
            {
                // The product's capabilities override the Hide flags before AddButtons reads them;
                // a product that cannot change layout also loses the image button and the
                // add/remove page buttons.
                HideBackgroundButton = !composizione.CanChangeBackground;
                HideLayoutButton = !composizione.CanChangeLayout;
                HideImageButton = !composizione.CanChangeLayout;
                HideAddAndRemovePage = !composizione.CanChangeLayout;
            }

            int firstPage = 0;

            // On the first application currentPage is -1, so spread 0 is built; if the template is
            // applied again while spread 0 is shown, DisplayPage returns early.
            DisplayPage(firstPage);

            // A zero step clamps the quantity up to the product minimum and fills QuantityText;
            // for example, minimum 10 and stored quantity 0 store 10.
            ChangeQuantity(0);

            // Runs after the Hide flags and spreads are final, because the toolbar is built from
            // them once here.
            AddButtons();

            // New text defaults to the composition's foreground, or white when it has none, which
            // replaces the Crimson field default. The font family changes only when the
            // composition defines one.
            lastFontForeground = composition.DefaultTextForeground ?? Brushes.White;
            if (composition.DefaultFontFamily != null)
            {
                lastFontFamily = composition.DefaultFontFamily;
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            //gestisco le foto draggate sopra
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                FileInfo[] files = (FileInfo[])e.Data.GetData(DataFormats.FileDrop);
                List<string> fileNames = new List<string>();
                foreach (FileInfo f in files)
                {
                    string fileName = f.FullName;
                    if (PathUtils.IsFilePath(fileName))
                    {
                        fileNames.Add(fileName);
                    }
                    else
                    {
                        //provo ad interpretarlo come directory, lo scansiono per cercare foto
                        fileNames.AddRange(Directory.EnumerateFiles(fileName, "*.*", SearchOption.AllDirectories));
                    }
                }

                // When any PNG was dropped and the clipart button exists, only the PNG list is
                // passed on, so a drop of a.jpg and b.png hands over just b.png. Otherwise every
                // collected file goes to the photo import.
                var cliparts = fileNames.Where(x => Path.GetExtension(x).Equals(".png", StringComparison.OrdinalIgnoreCase)).ToList();
                if (openClipartsButton != null && cliparts.Count > 0)
                {
                    DoAddClipartsFromFiles(cliparts);
                }
                else
                {
                    DoAddPhotosFromFiles(fileNames.ToList());
                }
            }
        }

        /// <summary>
        /// Registra i comandi della vista
        /// </summary>
        protected void RegisterCommands(CommandRegistry r)
        {
            // These command ids must match the strings in FlexyButtonInfo and
            // MediaItemsControlAction, because both buttons and popup helpers reach commands only
            // by id through ExecuteCommand.
            r.Register("MoveToFirstPage", new Action(MoveToFirstPage));
            r.Register("MoveToPreviousPage", new Action(MoveToPreviousPage));
            r.Register("MoveToNextPage", new Action(MoveToNextPage));
            r.Register("MoveToLastPage", new Action(MoveToLastPage));

            r.Register("Shuffle", new Action(Shuffle));

            r.Register("AddText", new Action(AddText));

            r.Register("AddPhoto", new Action(AddPhoto));
            r.Register("AddClipart", new Action(AddClipart));
            r.Register("CancelAndClosePopup", new Action(CancelAndClosePopup));
            r.Register("ClosePopup", new Action(ClosePopup));
            r.Register("ApplyBackgroundToAllPages", new Action(ApplyBackgroundToAllPages));
            r.Register("ApplyLayoutToAllPages", new Action(ApplyLayoutToAllPages));
            r.Register("AddPhotos", new Action(AddPhotos));
            r.Register("UseAsBackground", new Action(UseAsBackground));
            r.Register("AddPage", new Action(AddPage));
            r.Register("RemovePage", new Action(RemovePage));
            r.Register("ChangeBackgroundFromPhoto", new Action(ChangeBackgroundFromPhoto));
            r.Register("ToggleEditPageMode", new Action(ToggleEditPageMode));
            // Each press moves the quantity by one product step; ChangeQuantity ignores a step
            // that would go below the minimum.
            r.Register("DecrementQuantity", new Action(() => ChangeQuantity(-1)));
            r.Register("IncrementQuantity", new Action(() => ChangeQuantity(1)));
            // Zoom and rotate affect only the first user image of the selected page, and only in
            // UnlockedFrame mode; in any other mode OnImage does nothing.
            r.Register("IncrementZoomFrameMode", new Action(() => OnImage(ic => ic.ChangeScale(1))));
            r.Register("DecrementZoomFrameMode", new Action(() => OnImage(ic => ic.ChangeScale(-1))));
            r.Register("RotateLeftFrameMode", new Action(() => OnImage(ic => ic.Rotate(-90))));
            r.Register("RotateRightFrameMode", new Action(() => OnImage(ic => ic.Rotate(90))));
            // The confirm button runs this command, which moves to the next view without the
            // empty-page check and without the SaveToPages call that Confirm reaches through
            // DoConfirm.
            r.Register("ActivateNextView", new Action(() =>
            {
                var navigator = ViewUtils.GetNavigator(this);
                navigator.ActivateNextView();
            }));
        }

        /// <summary>
        /// Builds one toolbar group: a DockPanel with the caption docked at the bottom and a
        /// centered wrap panel of round buttons above it. The header is a localization key, or
        /// "*Name" to bind the caption to the Name property of this view. The method returns the
        /// last button created, or null when every info was null.
        /// </summary>
        private Button AddButton(bool beginGroup, string header, params FlexyButtonInfo[] buttons)
        {
            Button button = null;

            // Null infos are dropped, so a caller can pass an optional button as null without
            // breaking the loop.
            buttons = buttons.Where(x => x != null).ToArray();

            if (beginGroup)
            {
                AddButtonSeparator();
            }

            DockPanel p = new DockPanel();
            WrapPanel wp;

            wp = new WrapPanel() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
            TextBlock tb = new TextBlock()
            {
                FontSize = 16,
                Text = LocManager.GetString(header),
                Foreground = this.FindResource("ViewForegroundBrush") as Brush,
                TextWrapping = TextWrapping.NoWrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            // A leading asterisk turns the header into a binding path on this view; for example,
            // "*QuantityText" binds the caption to QuantityText and clears the localized text set
            // above.
            if (header.StartsWith("*"))
            {
                tb.Text = null;

                var bindingPath = header.Remove(0, 1);
                Binding binding = new Binding(bindingPath) { Source = this };

                tb.SetBinding(TextBlock.TextProperty, binding);
            }

            p.Margin = new Thickness(5, 0, 5, 0);
            DockPanel.SetDock(tb, Dock.Bottom);
            p.Children.Add(tb);
            p.Children.Add(wp);

            foreach (var button1 in buttons)
            {
                StackPanel sp = new StackPanel();

                sp.Children.Add(GetMetroButtonContent(button1.Icon, button1.Background));

                Button itemButton = new Button();
                itemButton.Content = sp;

                itemButton.Style = (Style)this.FindResource("MetroViewButtonStyle2");

                // A button whose info carries a command runs it by id. Otherwise OnClick receives
                // the button itself, which the popup openers use as the placement target.
                itemButton.Click += (s, e) =>
                                    {
                                        if (button1.Command.HasContent())
                                        {
                                            ExecuteCommand(button1.Command);
                                        }
                                        else
                                        {
                                            button1.OnClick(itemButton);
                                        }
                                    };

                wp.Children.Add(itemButton);
                button = itemButton;
            }

            // Groups are appended to buttonsPanel in call order, so the order of AddButton calls
            // in AddButtons is the toolbar order.
            buttonsPanel.Children.Add(p);

            return button;
        }

        private void AddButtons()
        {
            //resetto il pannello dei pulsanti
            isFirstSeparator = true;
            buttonsPanel.Children.Clear();

            bool masksEnabled = false;
            // The clipart button depends on at least one PNG file existing in the repository's
            // clipart directory.
            bool hasCliparts = DiLandRepository.Current.ClipartsDirectory.GetFiles("*.png").Count > 0;

            // Both layouts and backgrounds require the product to have template pages; the Hide
            // flags can only turn them off.
            bool hasLayouts = cachedTemplates != null && cachedTemplates.Count > 0;
            bool showLayouts = HideLayoutButton ? false : hasLayouts;
            bool showBackgrounds = HideBackgroundButton ? false : hasLayouts;
            bool showMasks = !showLayouts ? false : masksEnabled;
            bool showCliparts = HideClipartButton ? false : hasCliparts;

            // This comes from the initial mode and not from the current one, so the lock toggle
            // either always appears or never appears for this view.
            bool showEditPagesMode = this.CanSwitchBetweenFlexyEditPageModes();

            //pulsante composizione precednte
            if (SupportsPaging)
            {
                if (SupportsFirstAndLastPages)
                {
                    AddButton(true, "*CurrentPageText",
                              new FlexyButtonInfo("FirstBookPage.png", "", "MoveToFirstPage", null),
                              new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null),
                              new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null),
                              new FlexyButtonInfo("LastBookPage.png", "", "MoveToLastPage", null));
                }
                else
                {
                    AddButton(true, "*CurrentPageText",
                              new FlexyButtonInfo("PrevBookPage.png", "", "MoveToPreviousPage", null),
                              new FlexyButtonInfo("NextBookPage.png", "", "MoveToNextPage", null));
                }
            }

            AddButton(true, "*QuantityText",
                      new FlexyButtonInfo("Minus.png", "", "DecrementQuantity", null),
                      new FlexyButtonInfo("Plus.png", "", "IncrementQuantity", null));

            // Page add and remove are offered only for products whose page count can vary, and
            // only when the flag does not hide them.
            if (currentCompositionOrderItem.Product.IsLengthVariable() && !HideAddAndRemovePage)
            {
                AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Pages",
                          new FlexyButtonInfo("appbar.page.add.png", "Piu", "AddPage", null),
                          new FlexyButtonInfo("appbar.page.delete.png", "Meno", "RemovePage", null));
            }

            AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Text",
                             new FlexyButtonInfo("appbar.text.size.plus.png", "Text", "AddText", null));

            if (!HideImageButton)
            {
                // The photo button is kept, because Confirm and the photo import reopen the photo
                // popup anchored to it.
                openPhotosButton = AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_OpenPhotos",
                          new FlexyButtonInfo("appbar.image.png", "Size", null, OpenPhotos));
            }

            // Masks and cliparts are offered only while pages are Locked; toggling the mode
            // rebuilds the toolbar, so these buttons appear and disappear with it.
            if (currentEditPageMode == FlexyEditPageMode.Locked)
            {
                if (showMasks)
                {
                    AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenFrames",
                              new FlexyButtonInfo("appbar.image.ants.png", "Edge", null, OpenMasks));
                }

                if (showCliparts)
                {
                    // Whether this button exists decides if OnDrop routes dropped PNG files to the
                    // clipart path.
                    openClipartsButton = AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenCliparts",
                                                   new FlexyButtonInfo("appbar.image.macro.png", "Shape", null, OpenCliparts));
                }
            }

            if (showBackgrounds)
            {
                AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenBackgrounds",
                          new FlexyButtonInfo("appbar.draw.brush.png", "Color", null, OpenBackgrounds));
            }

            if (showLayouts)
            {
                AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_OpenLayouts",
                          new FlexyButtonInfo("appbar.border.all.png", "Layout", null, OpenLayouts));
                AddButton(false, "S_Views_FlexyCompositionEditor_Buttons_Shuffle",
                          new FlexyButtonInfo("appbar.shuffle.png", "Layout", null, (button) => Shuffle()));
            }

            // The lock button shows the current mode with its icon and color, and both variants
            // run ToggleEditPageMode.
            if (showEditPagesMode)
            {
                if (currentEditPageMode == FlexyEditPageMode.Locked)
                {
                    AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Lock",
                              new FlexyButtonInfo("appbar.lock.png", "LockImage", "ToggleEditPageMode", null, Brushes.DarkOrange));
                }
                else
                {
                    AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Unlock",
                              new FlexyButtonInfo("appbar.unlock.png", "LockImage", "ToggleEditPageMode", null, Brushes.DarkGreen));
                }
            }

            // Zoom and rotate groups appear only in UnlockedFrame mode, which matches the mode
            // check in OnImage.
            if (currentEditPageMode == FlexyEditPageMode.UnlockedFrame)
            {
                AddButton(true, "S_Flexy_ZoomAndPan",
                                 new FlexyButtonInfo("appbar.zoomin.png", "Zoom", "IncrementZoomFrameMode", null),
                                 new FlexyButtonInfo("appbar.zoomout.png", "Zoom", "DecrementZoomFrameMode", null));
                AddButton(false, "S_Buttons_Rotate",
                                 new FlexyButtonInfo("appbar.transform.rotate.clockwise.png", "Rotate", "RotateRightFrameMode", null));
            }

            if (!this.HideConfirmButton)
            {
                AddButton(true, "S_Views_FlexyCompositionEditor_Buttons_Confirm",
                                 new FlexyButtonInfo("play.png", "PausaPlay2", "ActivateNextView", null));
            }
        }

        /// <summary>
        /// Adds the button separator.
        /// </summary>
        private void AddButtonSeparator()
        {
            // The first call only clears the flag. Each later call adds a one-pixel left border,
            // so separators fall only between groups.
            if (isFirstSeparator)
            {
                isFirstSeparator = false;
                return;
            }

            buttonsPanel.Children.Add(new Border()
            {
                BorderBrush = this.FindResource("ViewForegroundBrush") as Brush,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Margin = new Thickness(5, 0, 5, 0)
            });
        }

        /// <summary>
        /// Adds the clipart.
        /// </summary>
        private void AddClipart()
        {
        }

        /// <summary>
        /// Adds the page.
        /// </summary>
        private void AddPage()
        {
            // Only movable pages are duplicated. The selected page's node is inserted at that
            // page's own index, and the new page's content is cleared, so it keeps the page
            // structure without its items. Nothing happens without a selected page control.
            OnSelectedPage(x =>
            {
                var p = x.FlexyPage;
                if (p.CanMove)
                {
                    var newPageXml = p.GetNode();
                    var newPage = p.Composition.InsertPage(p.Composition.Pages.IndexOf(p), newPageXml);
                    if (newPage != null)
                    {
                        newPage.ClearContent();
                    }
                }
            });
        }

        private void AddPhoto()
        {
            // After the user picks a photo, an image referencing it is added to the selected page;
            // ChoosePhotoAndDoAction has already restored the selection.
            ChoosePhotoAndDoAction("S_Views_FlexyCompositionEditor_AddPhotoTitle", photoItem =>
            {
                FlexyImageRef iRef = GetImageRefFromPhotoItem(photoItem);
                selectedPageControl.AddImage(iRef);
            });
        }

        private void AddPhotos()
        {
            // The popup is closed and every page is unselected before the file dialog opens, so
            // the photo popup reopened after the import starts with no page item selected.
            ClosePopup();

            foreach (FlexyPageControl p in openedPageControls)
            {
                p.Unselect();
            }

            AddPhotosFromFiles();
        }

        private void AddPhotosFromFiles()
        {
            // The dialog offers JPEG, PNG and BMP files; cancelling yields no files, and
            // DoAddPhotosFromFiles then does nothing.
            var files = DialogUtils.SelectFilesToOpen("FlexyCompositionEditorAddPhotos", "Images|*.jpg;*.jpeg;*.png;*.bmp", null);
            DoAddPhotosFromFiles(files);
        }

        /// <summary>
        /// Adds the text.
        /// </summary>
        private void AddText()
        {
            // Passing no text control makes UpdateImageTextControl create new text on the selected
            // page.
            ClosePopup();
            UpdateImageTextControl(selectedPageControl, null);
        }

        /// <summary>
        /// Applies the background to all pages.
        /// </summary>
        private void ApplyBackgroundToAllPages()
        {
            // Copies the selected page's background to every page of the composition inside a
            // BeginInit/EndInit pair, with the change tracker reset on both sides of EndInit.
            // Nothing happens when the selected page has no background.
            OnSelectedPage(x =>
            {
                FlexyPageItem bg = x.FlexyPage.Background;
                if (bg != null)
                {
                    x.FlexyPage.Composition.BeginInit();
                    foreach (FlexyPage p in composition.Pages)
                    {
                        p.ChangeBackground(bg);
                    }
                    x.FlexyPage.Composition.ResetChanges();
                    x.FlexyPage.Composition.EndInit();
                    x.FlexyPage.Composition.ResetChanges();
                }
            });
        }

        private void ApplyLayoutToAllPages()
        {
        }

        private void CancelAndClosePopup()
        {
            FlexyPage page = composition.Pages[this.currentPage];
            this.ClosePopup();
        }

        private bool CanSwitchBetweenFlexyEditPageModes()
        {
            // GetInitialFlexyEditPageMode always returns Locked, so this currently always returns
            // false.
            if (GetInitialFlexyEditPageMode() == FlexyEditPageMode.Locked)
            {
                return false;
            }

            return true;
        }

        private void ChangeBackgroundFromPhoto()
        {
            // After the user picks a photo, the selected page's background is replaced with it,
            // with 0.5 passed as the second argument.
            ChoosePhotoAndDoAction("S_Views_FlexyCompositionEditor_ChangeBackgroundFromPhotoTitle", photoItem =>
            {
                FlexyImageRef iRef = GetImageRefFromPhotoItem(photoItem);
                selectedPageControl.ChangeBackground(iRef, 0.5);
            });
        }

        private void ChangeQuantity(int diff)
        {
            // The stored quantity is raised to the product minimum before the step is applied. For
            // example, with minimum 10 and step 5, quantity 12 and diff -1 give 7, which is below
            // 10 and ignored, while diff +1 gives 17. The caption changes only when a value is
            // stored.
            Product prod = currentCompositionOrderItem.Product;
            int qty = Math.Max(prod.MinimumQuantity, currentCompositionOrderItem.Quantity) + diff * prod.QuantityIncrementationStep;
            if (qty >= prod.MinimumQuantity)
            {
                currentCompositionOrderItem.Quantity = qty;
                QuantityText = LocManager.GetString("S_Views_FlexyCompositionEditor_Quantity", currentCompositionOrderItem.Quantity);
            }
        }

        private void OnImage(Action<FlexyImageControl> action)
        {
            // Acts only in UnlockedFrame mode, and only on the first child image whose source is a
            // user image; masks and backgrounds are never touched.
            if (currentEditPageMode == FlexyEditPageMode.UnlockedFrame)
            {
                List<FlexyPageItemControl> children = selectedPageControl.GetChildren();
                FlexyImageControl image = children.OfType<FlexyImageControl>().FirstOrDefault(x => x.ImageSource == FlexyImageSource.UserImage);
                if (image != null)
                {
                    action(image);
                }
            }
        }

        private void ChoosePhotoAndDoAction(string title, Action<MediaItem> action)
        {
            // Remembers the selected item and clears the selection while the dialog is open. On OK
            // with a chosen photo, it restores the selection and runs the action. On cancel, it
            // only restores the selection. OK without a choice leaves the page unselected.
            // selectedPageControl must be set, because it is dereferenced here.
            ClosePopup();

            FlexyPageItemControl itemControl = selectedPageControl.SelectedItem;

            selectedPageControl.Select(null);

            MediaItemsControl photosControl = new MediaItemsControl();
            // The dialog lists only the photos in selectedPhotos, as user images from the
            // composition's image provider.
            photosControl.LoadPhotos(composition.ImageProvider, selectedPhotos.Select(t => t.FlexyImageRefId), FlexyImageSource.UserImage);

            ViewUtils.OpenDialog(this, title, photosControl, () =>
            {
                MediaItem selectedItem = photosControl.SelectedItem;
                if (selectedItem != null)
                {
                    selectedPageControl.Select(itemControl);
                    action(selectedItem);
                }
            }, () =>
            {
                selectedPageControl.Select(itemControl);
            });
        }

        public void UpdateSingleFrame(ProductFrame frame, PhotoItem photoItem)
        {
            // Fits the first page to the photo's product size, turned to match the frame. A
            // portrait frame makes the page portrait, and otherwise it is made landscape. For
            // example, a 15x10 product with a 100x150 frame becomes 10x15, and 10x15 with no frame
            // becomes 15x10. Equal sides are never swapped.
            FlexyPage page = composition.Pages.First();
            int w = photoItem.Product.Width;
            int h = photoItem.Product.Height;
            bool swap = frame != null && frame.FrameHeight > frame.FrameWidth;
            if (swap)
            {
                if (w > h)
                {
                    int tmp = w;
                    w = h;
                    h = tmp;
                }
            }
            else
            {
                if (h > w)
                {
                    int tmp = w;
                    w = h;
                    h = tmp;
                }
            }

            page.Width = w;
            page.Height = h;
            page.LayoutArea = new FlexyRect(0, 0, w, h);
            page.BackgroundArea = new FlexyRect(0, 0, w, h);

            // An existing mask item is reused or a new one is created. With no frame, it is
            // removed again, so the page ends up with no mask item.
            FlexyImage maskImage = page.Items.OfType<FlexyImage>().FirstOrDefault(x => x.ImageSource == FlexyImageSource.Mask);
            if (maskImage == null)
            {
                maskImage = new FlexyImage(page, null);
                page.Items.Add(maskImage);
            }

            maskImage.ImageRefId = frame == null ? null : frame.Id;
            maskImage.ImageSource = FlexyImageSource.Mask;
            maskImage.X = 0;
            maskImage.Y = 0;
            maskImage.Width = page.Width;
            maskImage.Height = page.Height;

            if (frame == null)
            {
                page.Items.Remove(maskImage);
            }

            FlexyImage userImage = page.Items.OfType<FlexyImage>().FirstOrDefault(x => x.ImageSource == FlexyImageSource.UserImage);
            if (userImage != null)
            {
                // The photo's image commands are copied onto the page's user image, so the page
                // renders the same corrections.
                userImage.Commands = photoItem.Commands.ToList();
                if (frame != null)
                {
                    // Frame coordinates are scaled by page width over frame width and truncated to
                    // int. For example, page width 1500 with frame width 3000 gives a ratio of
                    // 0.5, so ImageX 200 becomes 100.
                    double ratio = page.Width / (double)frame.FrameWidth;
                    userImage.X = (int)(frame.ImageX * ratio);
                    userImage.Y = (int)(frame.ImageY * ratio);
                    userImage.Width = (int)(frame.ImageWidth * ratio);
                    userImage.Height = (int)(frame.ImageHeight * ratio);
                }
                else
                {
                    userImage.X = 0;
                    userImage.Y = 0;
                    userImage.Width = page.Width;
                    userImage.Height = page.Height;
                }
            }

            //é stato aggiunto correttamente il frame, ora devo salvare il contenuto ed effettuare il reload della foto
            FlexyPageControl pageControl = openedPageControls.FirstOrDefault();
            // Only the first page control is refreshed. The mask stops taking clicks so they reach
            // the photo, the photo goes to the back so the mask draws over it, and the photo is
            // selected before the page is saved back to the model.
            if (pageControl != null)
            {
                pageControl.DisableSelectionPageBorder = true;// disabilito il selection border
                pageControl.Select(null);
                pageControl.RenderPage();

                //carico la cornice in secondo piano
                var children = pageControl.GetChildren();
                var userImageControl = children.OfType<FlexyImageControl>().FirstOrDefault(x => x.ImageSource == FlexyImageSource.UserImage);
                var maskImageControl = children.OfType<FlexyImageControl>().FirstOrDefault(x => x.ImageSource == FlexyImageSource.Mask);
                if (maskImageControl != null)
                {
                    maskImageControl.IsHitTestVisible = false;
                }
                pageControl.SendToBack(userImageControl);

                //evidenzio la foto
                pageControl.Select(userImageControl);

                pageControl.SaveToPage();
            }
        }

        private void ClosePopup()
        {
            // Clears Child and Tag, so the closed popup no longer holds the MediaItemsControl and
            // RecalcUsed stops refreshing it.
            if (currentPopup != null)
            {
                currentPopup.Child = null;
                currentPopup.IsOpen = false;
                currentPopup.Tag = null;
            }
        }

        private void composition_ItemRemoved(object sender, FlexyCutItemEventArgs e)
        {
            // Removed composition content is handed to the working area, together with its format
            // and the OnlyIfNotExsts flag from the event.
            if (e.Object != null && areaControl != null)
            {
                areaControl.AddOnDrop(e.OnlyIfNotExsts, e.Format, e.Object);
            }
        }

        private Popup CreatePopup(UIElement placementTarget, double width, double height)
        {
            // The popup opens above the target: its offset is the target's origin in main window
            // coordinates, raised by the popup height plus 10.
            GeneralTransform trans = placementTarget.TransformToVisual(Application.Current.MainWindow);
            Point at = trans.Transform(new Point(0, 0));

            Popup p = new Popup();
            p.Width = width;
            p.Height = height;
            p.HorizontalOffset = at.X;
            p.VerticalOffset = at.Y - p.Height - 10;

            Window win = Window.GetWindow(this);
            // If the popup would pass the window's right edge, it is right-aligned with the
            // target. For example, a target at x=900 that is 100 wide, with a 600 wide popup in a
            // 1280 wide window, gives 1500 > 1280 and an offset of 900-600+100=400.
            if (at.X + p.Width > win.Width)
            {
                p.HorizontalOffset = at.X - p.Width + (placementTarget as FrameworkElement).ActualWidth;
            }

            return p;
        }

        private Border CreatePopupContainer()
        {
            // The popup border takes its style and padding from resources that must exist in
            // scope; the cast to Thickness fails if FullMargin is missing.
            Border border = new Border()
            {
                Style = (Style)this.FindResource("ViewPopupContainerStyle"),
                Padding = (Thickness)this.FindResource("FullMargin")
            };

            return border;
        }

        private void currentPageControl_Edit(object sender, EventArgs e)
        {
            // A selected text opens the text dialog. Otherwise the selected image, or failing that
            // the page's background image, opens the image editing dialog. With neither, nothing
            // happens after the popup closes.
            ClosePopup();

            FlexyPageControl currentPageControl = (FlexyPageControl)sender;
            FlexyTextControl text = currentPageControl.SelectedItem as FlexyTextControl;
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
                // Both file paths come from the image ref id inside the orders directory; the
                // dialog reads the "-R.jpg" file, and the async step writes the "-UR.jpg" file.
                string file = Path.Combine(DiLandRepository.Current.OrdersDirectory.FullName, image.ImageRef.ImageRefId);
                string file1 = file + "-R.jpg";
                string updateReducedFile = file + "-UR.jpg";
                Size s = image.GetCropSize();

                // The dialog is seeded with the control's crop size, percentage offsets, scale,
                // image commands and angle, so the user resumes from the current state.
                var content2 = new EditImageProcessView(file1, s, image.CalcXOffsetInPerc(), image.CalcYOffsetInPerc(), image.Scale, image.ImageRef.Commands.ToArray(), image.ImageRef.Angle);

                ViewUtils.OpenDialog(this, string.Empty, content2, () =>
                {
                    // On OK, the new commands go to the image ref, and the pages are saved and the
                    // change tracker reset before the new offsets and scale are applied to the
                    // control. Cancel only restores the selection.
                    List<ImageCommand> commands = content2.GetCommands();
                    image.ImageRef.Commands = commands;
                    //prima salvo le immagini basta commadi, cosi' se viene ripresa la pagina dalla lavorazione composition le foto sono gia' tutte bpponte
                    SaveToPages();
                    composition.ResetChanges();
                    image.XOffsetInPerc = content2.NewXOffsetInPerc;
                    image.YOffsetInPerc = content2.NewYOffsetInPerc;
                    image.Scale = content2.NewScale;
                    //fa la conversione asincrona, cosi' e' piu' veloce
                    int angle = (int)(image.Angle);
                    Task.Factory.StartNew(() =>
                    {
                        LeadtoolsImagingUtils.PrepareImage(
                            file1,
                            updateReducedFile,
                            new ImageCorrection() { Angle = angle, Commands = commands });
                    }).ContinueWith(parent =>
                    {
                        image.EnqueueReloadImage();
                        currentPageControl.Select(image);
                        SaveToPages();
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }, () =>
                {
                    currentPageControl.Select(image);
                });
            }
        }

        private void currentPageControl_SelectionChanged(object sender, EventArgs e)
        {
            // The sender becomes the page every command acts on. All other open pages are
            // unselected, so only one page shows a selection at a time.
            selectedPageControl = (FlexyPageControl)sender;
            selectedPageItemControl = selectedPageControl.SelectedItem;

            foreach (FlexyPageControl p in openedPageControls)
            {
                if (p != sender)
                {
                    p.Unselect();
                }
            }
        }

        private void DisplayPage(FlexyPage fPage)
        {
            // Finds the spread containing the page and shows it. selectLast becomes true once an
            // earlier real page of the same spread was passed. For example, with spread [3,4],
            // asking for page 4 selects the last control, while with [-1,0] page 0 selects the
            // first. A page not found does nothing.
            int i = 0;
            foreach (SpreadInfo s in spreads)
            {
                bool selectLast = false;
                foreach (int p in s.Pages)
                {
                    if (p >= 0)
                    {
                        FlexyPage fp = composition.Pages[p];
                        if (fp == fPage)
                        {
                            DisplayPage(i, selectLast);
                            return;
                        }
                        else
                        {
                            selectLast = true;
                        }
                    }
                }
                i++;
            }
        }

        private void DisplayPage(int page, bool selectLast = false)
        {
            List<int> toEnsure = new List<int>();

            //carico la cache delle spreads
            spreads = this.currentCompositionOrderItem.Product.GetSpreads(this.currentCompositionOrderItem);

            // Out-of-range indices are ignored, which lets the next and previous commands call
            // past either end safely.
            if (page < 0)
            {
                return;
            }
            if (page >= spreads.Count)
            {
                return;
            }

            // The spread already shown is not rebuilt; callers that need a rebuild reset
            // currentPage to -1 first.
            if (this.currentPage == page)
            {
                return;
            }

            //setto il pannello corrente
            var spreadToView = spreads[page];
            // The shown spread and its two neighbours are collected, so their images can be
            // prepared ahead of paging.
            toEnsure.AddRange(spreadToView.Pages);

            if (page < spreads.Count - 1)
            {
                var afterSpread = spreads[page + 1];
                toEnsure.AddRange(afterSpread.Pages);
            }
            if (page > 0)
            {
                var beforeSpread = spreads[page - 1];
                toEnsure.AddRange(beforeSpread.Pages);
            }

            var cPages = spreadToView.Pages;

            CurrentPageText = spreadToView.Title;
            // Old controls are unsubscribed and released before the container is cleared, so no
            // stale control keeps raising events into this view.
            ReleaseOpenedPageControls();
            container.Children.Clear();
            // A single-page spread places its control directly. Wider spreads use a one-row
            // UniformGrid, where a -1 slot becomes a white filler and gets no page control.
            if (cPages.Count == 1)
            {
                int fPageIndex = cPages.First();

                FlexyPageControl p = new FlexyPageControl(composition.Pages[fPageIndex])
                {
                    DisableSelectionPageBorder = DisableSelectionPageBorder,
                };
                container.Children.Add(p);
                openedPageControls.Add(p);
            }
            else
            {
                var ug = new UniformGrid()
                {
                    Rows = 1,
                    Columns = cPages.Count,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                };

                foreach (int fPageIndex in cPages)
                {
                    if (fPageIndex == -1)
                    {
                        ug.Children.Add(new Grid()
                        {
                            Background = Brushes.White,
                        });
                        continue;
                    }

                    FlexyPageControl p = new FlexyPageControl(composition.Pages[fPageIndex])
                    {
                        DisableSelectionPageBorder = DisableSelectionPageBorder,
                    };
                    ug.Children.Add(p);
                    openedPageControls.Add(p);
                }
                container.Children.Add(ug);
            }

            this.currentPage = page;

            // Every new control is wired to this view's handlers and takes the current edit mode,
            // so a mode toggle survives paging.
            foreach (FlexyPageControl pc in openedPageControls)
            {
                pc.Edit += currentPageControl_Edit;
                pc.SelectionChanged += currentPageControl_SelectionChanged;
                pc.ContentChanged += p_ContentChanged;
                pc.ItemCut += p_ItemCut;
                pc.ItemRemoved += p_ItemRemoved;
                pc.EditPageMode = currentEditPageMode;
            }

            // Layout sizing is deferred to Loaded priority, so actual sizes are known. In
            // landscape, if the height minus 290 exceeds the maximum composition height, the
            // composition row is fixed; for example, 1000 high with max 600 gives 710 > 600 and a
            // 600 row. Otherwise only the working area row is set. In portrait, the container is
            // capped when three quarters of the height exceed the maximum, the working area gets a
            // third of the height, and the container is bottom-aligned.
            FlexyPageControl lastSelectedPage = selectLast ? openedPageControls.LastOrDefault() : openedPageControls.FirstOrDefault();
            if (lastSelectedPage != null)
            {
                lastSelectedPage.Dispatcher.InvokeAsync(() =>
                    {
                        Size maxS = this.GetCompositionContainerMaxSize();
                        if (this.ActualWidth > this.ActualHeight)
                        {
                            double ah = this.ActualHeight - 290;
                            if (ah > maxS.Height)
                            {
                                compositionRowDef.Height = new GridLength(maxS.Height);
                            }
                            else
                            {
                                workingAreaRowDef.Height = this.SupportsWorkingArea ? new GridLength(0, GridUnitType.Auto) : new GridLength(0);
                            }
                        }
                        else
                        {
                            double ah = (this.ActualHeight / 4) * 3;
                            if (ah > maxS.Height)
                            {
                                container.Height = maxS.Height;
                            }
                            workingAreaRowDef.Height = this.SupportsWorkingArea ? new GridLength(this.ActualHeight / 3) : new GridLength(0);

                            container.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        }
                    }, System.Windows.Threading.DispatcherPriority.Loaded);
                // The chosen control, first or last depending on selectLast, is selected with no
                // item.
                lastSelectedPage.Select(null);
            }

            //enqueue per la cache asincrona
            var pagesToEnsure = new List<FlexyPage>();
            foreach (int index in toEnsure)
            {
                // Placeholder slots (-1) have no page and are skipped.
                if (index >= 0)
                {
                    pagesToEnsure.Add(composition.Pages[index]);
                }
            }

            // Pages are queued only when the composition has an async image preparer.
            if (composition.FlexyImageAsyncPreparer != null)
            {
                composition.FlexyImageAsyncPreparer.EnqueuePages(pagesToEnsure);
            }
        }

        /// <summary>
        /// Adds the cliparts from files.
        /// </summary>
        /// <param name="files">The files.</param>
        private void DoAddClipartsFromFiles(ICollection<string> files)
        {
        }

        /// <summary>
        /// Adds the photos from files.
        /// </summary>
        /// <param name="files">The files.</param>
        private void DoAddPhotosFromFiles(ICollection<string> files)
        {
            // Null or empty input does nothing. Each file becomes a PhotoItem added to the
            // navigator's photo list on the UI thread, before any loading starts.
            if (files != null && files.Count > 0)
            {
                var navigator = ViewUtils.GetNavigator(this);

                List<PhotoItem> photos = new List<PhotoItem>();

                foreach (string file in files)
                {
                    var item = new PhotoItem(file, navigator.ViewState.Order.Directory);
                    navigator.ViewState.Photos.Add(item);
                    photos.Add(item);
                }

                ViewUtils.WaitUpdateProgress(this, 0, files.Count);
                // Photos load in the async action with progress. A photo that loads without error
                // is tied to this order item and product and marked selected. A file whose load
                // throws is skipped, and the progress count is not advanced for it.
                ViewUtils.RunAsyncAction(this, () =>
                {
                    int i = 0;
                    foreach (PhotoItem item in photos)
                    {
                        try
                        {
                            item.FullLoad();

                            if (!item.Error)
                            {
                                item.CompositionOrderItemId = currentCompositionOrderItem.CompositionOrderItemId;
                                item.Product = currentCompositionOrderItem.Product;
                                item.IsSelected = true;
                            }

                            ViewUtils.WaitUpdateProgress(this, ++i, files.Count);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }, () =>
                {
                    // After loading, the photo list is re-read from the view state and the photo
                    // popup is reopened, so new photos appear in it.
                    this.selectedPhotos = navigator.ViewState.GetCurrentPhotosToEdit();

                    if (openPhotosButton != null)
                    {
                        OpenPhotos(openPhotosButton);
                    }
                });
            }
        }

        private void DoConfirm()
        {
            // Unselects every page. Then a thread pool item posts back to the dispatcher, so the
            // save and ActivateNextView run later on the UI thread.
            foreach (FlexyPageControl p in openedPageControls)
            {
                p.Unselect();
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                Dispatcher.InvokeAsync(() =>
                {
                    SaveToPages();
                    var navigator = ViewUtils.GetNavigator(this);
                    navigator.ActivateNextView();
                });
            });
        }

        private void FlexyCompositionEditorView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The image preparer is stopped and PagesChanged detached, so page changes no longer
            // rebuild an unloaded view.
            if (composition != null)
            {
                if (composition.FlexyImageAsyncPreparer != null)
                {
                    composition.FlexyImageAsyncPreparer.Stop();
                }
                composition.PagesChanged -= WhenCompositionPagesChanged;
            }

            ViewUtils.RemoveAllAdorners(this);

            ReleaseOpenedPageControls();

            ClosePopup();
        }

        private Size GetCompositionContainerMaxSize()
        {
            // The nearest ancestor implementing IAdornerOwner gives the free area. Each template
            // page size is fitted into it, and the fit with the smallest height wins. Without
            // templates, the free area itself is returned. An ancestor that is missing or not a
            // FrameworkElement is dereferenced here.
            FrameworkElement p = container.FindAncestor<IAdornerOwner>() as FrameworkElement;
            var spreads = this.currentCompositionOrderItem.Product.GetSpreads(this.currentCompositionOrderItem);

            Nullable<Size> minS = null;

            foreach (var tp in this.cachedTemplates ?? new List<TemplatePage>())
            {
                var cSize = new Size(tp.Width, tp.Height);
                var freeSize = new Size(p.ActualWidth, p.ActualHeight);
                var fitSize = SizeUtils.GetInnerSize(cSize, freeSize);
                if (minS == null || fitSize.Height < minS.Value.Height)
                {
                    minS = fitSize;
                }
            }

            return minS ?? new Size(p.ActualWidth, p.ActualHeight);
        }

        private Button GetHelperButton(string content, string command)
        {
            // The command id travels in CommandParameter, and the click runs it by id, so popup
            // helpers reach the same registry as the toolbar.
            Button button = new Button()
                                {
                                    Style = (Style)this.FindResource("DialogViewHelperButtonStyle"),
                                    Content = LocManager.GetString(content),
                                    Margin = (Thickness)this.FindResource("LeftMargin"),
                                    CommandParameter = command
                                };

            button.Click += (sender, e) =>
                            {
                                if (button.CommandParameter != null)
                                {
                                    ExecuteCommand(button.CommandParameter.ToString());
                                }
                            };

            return button;
        }

        private FlexyImageRef GetImageRefFromPhotoItem(MediaItem photoItem)
        {
            return new FlexyImageRef(photoItem.FlexyImageRefId, photoItem.FlexyImageSource);
        }

        private static FlexyEditPageMode GetInitialFlexyEditPageMode()
        {
            // Every view starts Locked; CanSwitchBetweenFlexyEditPageModes compares against this
            // value.
            return FlexyEditPageMode.Locked;
        }

        private Grid GetMetroButtonContent(string icon, Brush background)
        {
            // Three layers: a filled circle (transparent when no background is given), a 50x50
            // icon, and a white ring 3 units thick on top.
            Grid grid = new Grid();
            grid.Margin = new Thickness(2);

            grid.Children.Add(new System.Windows.Shapes.Ellipse()
            {
                Fill = background == null ? Brushes.Transparent : background,
            });

            grid.Children.Add(new Image()
            {
                Source = GetImageHelper.GetImage("MetroWithoutCircle", icon, false),
                Height = 50,
                Width = 50,
            });

            grid.Children.Add(new System.Windows.Shapes.Ellipse()
            {
                Stroke = Brushes.White,
                StrokeThickness = 1 * 3
            });

            return grid;
        }

        public void MoveToFirstPage()
        {
            // Pending page edits are saved before the controls are replaced; the same applies to
            // every paging command.
            SaveToPages();
            DisplayPage(0, false);
        }

        private void MoveToLastPage()
        {
            SaveToPages();
            DisplayPage(spreads.Count - 1, false);
        }

        private void MoveToNextPage()
        {
            SaveToPages();
            // Moves within the spread before leaving it. For spread [2,3] with page 2 selected,
            // index 0 selects control 1. From the last control, the next spread is shown. With no
            // selected control in the list, IndexOf gives -1, so control 0 is selected.
            int i = openedPageControls.IndexOf(selectedPageControl);
            if (i < openedPageControls.Count - 1)
            {
                openedPageControls[i + 1].Select(null);
            }
            else
            {
                DisplayPage(this.currentPage + 1, false);
            }
        }

        private void MoveToPreviousPage()
        {
            SaveToPages();

            // Steps to the previous control of the spread. From the first control, or with no
            // selected control in the list, the previous spread is shown with its last page
            // selected.
            int i = openedPageControls.IndexOf(selectedPageControl);
            if (i > 0)
            {
                openedPageControls[i - 1].Select(null);
            }
            else
            {
                DisplayPage(this.currentPage - 1, true);
            }
        }

        private void OnSelectedImage(Action<FlexyImageControl> action)
        {
            // The generic overload is chosen with T as FlexyImageControl, so the action runs only
            // when the selected item is an image control.
            OnSelectedPageItem(action);
        }

        private void OnSelectedPage(Action<FlexyPageControl> action)
        {
            // Every OnSelected helper does nothing until some page control has raised
            // SelectionChanged.
            if (selectedPageControl != null)
            {
                action(selectedPageControl);
            }
        }

        private void OnSelectedPageItem(Action<FlexyPageItemControl> action)
        {
            // The action runs only when the selected page has a selected item.
            OnSelectedPage(page =>
            {
                FlexyPageItemControl item = page.SelectedItem;
                if (item != null)
                {
                    action(item);
                }
            });
        }

        private void OnSelectedPageItem<T>(Action<T> action) where T : FlexyPageItemControl
        {
            OnSelectedPage(page =>
            {
                // The as-cast filters by type, so an item of another kind is silently skipped.
                T item = page.SelectedItem as T;
                if (item != null)
                {
                    action(item);
                }
            });
        }

        private void OnSelectedText(Action<FlexyTextControl> action)
        {
            OnSelectedPageItem(action);
        }

        private void OpenBackgrounds(UIElement button)
        {
            // Picking a background changes the selected page's background. "Apply to all pages" is
            // offered only with more than one page. Dragging starts a drop with the "fBackground"
            // format.
            MediaItemsControlInfo info = new MediaItemsControlInfo();
            info.ImageSource = FlexyImageSource.FlexyBackground;
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ChangeBackgroundFromPhoto", "ChangeBackgroundFromPhoto"));
            if (composition.Pages.Count > 1)
            {
                info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_ApplyBackgroundToAllPages", "ApplyBackgroundToAllPages"));
            }
            info.OnSelectionChanged = (mediaItem) => SelectBackground(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
            {
                var mi = mediaItem;
                if (mi != null)
                {
                    FlexyDataObject data = new FlexyDataObject()
                    {
                        Format = "fBackground",
                        Thumbnail = mic.DraggingItemControl.GetThumbnail(),
                        Parent = mic,
                        Control = mic,
                        DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(mi.FlexyImageRefId, FlexyImageSource.FlexyBackground)),
                    };

                    DropManager.SetSource(mic.DraggingItemControl);
                    DropManager.DoDragDrop(data);
                }
            };

            OpenMediaItemsControlPopup(button, info);
        }

        private void OpenCliparts(UIElement button)
        {
            // The clipart popup has no selection handler; cliparts reach a page only by dragging
            // with the "fClipart" format, which keeps the item's own image source.
            MediaItemsControlInfo info = new MediaItemsControlInfo();

            info.ImageSource = FlexyImageSource.Clipart;
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
                                              {
                                                  var mi = mediaItem;
                                                  if (mi != null)
                                                  {
                                                      FlexyDataObject data = new FlexyDataObject()
                                                                                  {
                                                                                      Format = "fClipart",
                                                                                      Thumbnail = mic.DraggingItemControl.GetThumbnail(),
                                                                                      Parent = mic,
                                                                                      Control = mic,
                                                                                      DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(mi.FlexyImageRefId, mi.FlexyImageSource)),
                                                                                  };

                                                      DropManager.SetSource(mic.DraggingItemControl);
                                                      DropManager.DoDragDrop(data);
                                                  }
                                              };

            OpenMediaItemsControlPopup(button, info);
        }

        private void OpenFlexyBackgrounds(UIElement button)
        {
        }

        private void OpenMasks(UIElement button)
        {
            // Picking a decorator applies it to the selected image control, and dragging carries
            // only the decorator ref id in "fDecorator" data.
            MediaItemsControlInfo info = new MediaItemsControlInfo();
            info.ImageSource = FlexyImageSource.Decorator;
            info.OnSelectionChanged = (mediaItem) =>
                                          {
                                              var mi = mediaItem;
                                              if (mi != null)
                                              {
                                                  OnSelectedImage(x => x.ApplyDecorator(mi.FlexyImageRefId));
                                              }
                                          };
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
                                              {
                                                  var mi = mediaItem;
                                                  if (mi != null)
                                                  {
                                                      FlexyDataObject data = new FlexyDataObject()
                                                                                  {
                                                                                      Format = "fDecorator",
                                                                                      Thumbnail = mic.DraggingItemControl.GetThumbnail(),
                                                                                      Parent = mic,
                                                                                      Control = mic,
                                                                                      DataInfo = new FlexyDecoratorDataObjectInfo() { DecoratorRefId = mi.FlexyImageRefId }
                                                                                  };

                                                      DropManager.SetSource(mic.DraggingItemControl);
                                                      DropManager.DoDragDrop(data);
                                                  }
                                              };

            OpenMediaItemsControlPopup(button, info);
        }

        private void OpenLayouts(UIElement button)
        {
            // Picking a layout applies it to the selected page. Dragging carries the
            // FlexyPageLayout from the media item, which is null when the item holds another
            // object.
            MediaItemsControlInfo info = new MediaItemsControlInfo();
            info.IsLayout = true;
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_Shuffle", "Shuffle"));
            info.OnSelectionChanged = (mediaItem) => SelectLayout(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
                                              {
                                                  MediaItem mi = mediaItem;
                                                  if (mi != null)
                                                  {
                                                      FlexyPageLayout layout = mi.TemplatedObject as FlexyPageLayout;
                                                      FlexyDataObject data = new FlexyDataObject()
                                                                                  {
                                                                                      Format = "fLayout",
                                                                                      Thumbnail = mic.DraggingItemControl.GetThumbnail(),
                                                                                      Parent = mic,
                                                                                      Control = mic,
                                                                                      DataInfo = new FlexyLayoutDataObjectInfo() { Layout = layout },
                                                                                  };

                                                      DropManager.SetSource(mic.DraggingItemControl);
                                                      DropManager.DoDragDrop(data);
                                                  }
                                              };

            OpenMediaItemsControlPopup(button, info);
        }

        private void OpenMediaItemsControlPopup(UIElement placementTarget, MediaItemsControlInfo info)
        {
            // Any open popup is emptied before a new 600x370 popup is created above the target.
            ClosePopup();
            currentPopup = CreatePopup(placementTarget, 600, 370);
            MediaItemsControl mic = new MediaItemsControl()
                                                   {
                                                       Height = 300,
                                                   };
            mic.SelectionChanged += (sender, e) =>
                                        {
                                            MediaItemsControl cm = (MediaItemsControl)sender;
                                            MediaItem mi = cm.SelectedItem;
                                            if (mi != null && info.OnSelectionChanged != null)
                                            {
                                                info.OnSelectionChanged(mi);
                                            }
                                        };
            mic.MediaItemDragStarted += (sender, e) =>
                                              {
                                                  var cm = (MediaItemsControl)sender;
                                                  // Every caller in this view sets
                                                  // OnMediaItemDragStarted, which is invoked here
                                                  // without a null check.
                                                  info.OnMediaItemDragStarted(cm, e.MediaItem);
                                              };

            WrapPanel wp;

            //aggiunge i pulsanti nel pannello in alto
            wp = new WrapPanel() { HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = (Thickness)this.FindResource("TopMargin") };
            foreach (var button1 in info.Actions)
            {
                wp.Children.Add(GetHelperButton(button1.Text, button1.Command));
            }
            // The popup's actions become right-aligned helper buttons, and a close button always
            // comes last.
            wp.Children.Add(GetHelperButton("S_Views_FlexyCompositionEditor_Buttons_ClosePopup", "ClosePopup"));

            StackPanel panel = new StackPanel();
            panel.Children.Add(mic);
            panel.Children.Add(wp);

            Border container = CreatePopupContainer();
            container.Child = panel;
            container.Width = currentPopup.Width;
            container.Height = currentPopup.Height;
            // Releasing the mouse over the popup cleans up the DropManager, so a drag dropped back
            // on the popup leaves no pending drag state.
            container.MouseLeftButtonUp += (ss, ee) => DropManager.Clean();

            currentPopup.Child = container;
            currentPopup.IsOpen = true;
            // The Tag keeps the list, so RecalcUsed can find it while the popup is open.
            currentPopup.Tag = mic;

            if (info.IsLayout)
            {
                // The layout list gets the number of filled images on the selected page, or 1
                // without one. The layouts fit the first open page's layout area, belong to the
                // layout group of the template page at that page's position, and are sorted by
                // image count.
                int currentPageRefs = 1;
                if (selectedPageControl != null)
                {
                    currentPageRefs = selectedPageControl.FlexyPage.Items.OfType<FlexyImage>().Where(x => x.ImageRefId.HasContent()).Count();
                }

                FlexyPage cPage = openedPageControls.First().FlexyPage;
                Product eCard = currentCompositionOrderItem.Product;
                int pageIndex = composition.Pages.IndexOf(cPage);

                var fly = eCard.GetFlexyLayoutsProvider(cPage.LayoutArea.Width, cPage.LayoutArea.Height);

                var templatePage = eCard.GetTemplatePageByPosition(pageIndex, composition.Pages.Count);
                List<FlexyPageLayout> items = fly.GetPageLayoutsByGroup(templatePage.GetLayoutGroupId()).OrderBy(x => x.NumberOfImages).ToList();
                mic.LoadLayouts(items, currentPageRefs, cPage);
            }
            else
            {
                IEnumerable<string> imageRefs = null;

                // The image refs depend on the source. Backgrounds come from the theme, and stay
                // null without a theme. User images come from selectedPhotos. Cliparts are PNG
                // names without the -TINY and -ICON variants and dot-prefixed files. Decorators
                // are all PNG names in the frames directory.
                if (info.ImageSource == FlexyImageSource.FlexyBackground)
                {
                    if (currentCompositionOrderItem.Theme != null)
                    {
                        imageRefs = currentCompositionOrderItem.Theme.Backgrounds
                            .Select(t => t.Id);
                    }
                }
                else if (info.ImageSource == FlexyImageSource.UserImage)
                {
                    imageRefs = selectedPhotos
                        .Select(t => t.FlexyImageRefId);
                }
                else if (info.ImageSource == FlexyImageSource.Clipart)
                {
                    imageRefs = DiLandRepository.Current.ClipartsDirectory.GetFiles("*.png")
                        .Select(t => t.Name).Where(t => !t.EndsWith("-TINY.png") && !t.EndsWith("-ICON.png") && !t.StartsWith("."));
                }
                else if (info.ImageSource == FlexyImageSource.Decorator)
                {
                    imageRefs = DiLandRepository.Current.FramesDirectory.GetFiles("*.png")
                        .Select(t => t.Name);
                }

                // Loading is posted to the dispatcher, so the popup opens before its images load;
                // for user photos, usage counts are refreshed after loading.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    mic.LoadPhotos(composition.ImageProvider, imageRefs, info.ImageSource);
                    if (info.ImageSource == FlexyImageSource.UserImage)
                    {
                        RecalcUsed();
                    }
                });
            }
        }

        private void OpenPhotos(UIElement button)
        {
            // Picking a photo replaces the selected image's photo, "Add photos" opens the file
            // import, and dragging carries a user-image ref in "fImage" data.
            MediaItemsControlInfo info = new MediaItemsControlInfo();
            info.ImageSource = FlexyImageSource.UserImage;
            info.Actions.Add(new MediaItemsControlInfo.MediaItemsControlAction("S_Views_FlexyCompositionEditor_Buttons_AddPhotos", "AddPhotos"));
            info.OnSelectionChanged = (mediaItem) => SelectPhoto(mediaItem);
            info.OnMediaItemDragStarted = (mic, mediaItem) =>
                                              {
                                                  if (mediaItem != null)
                                                  {
                                                      MediaItem mi = mediaItem;
                                                      FlexyDataObject data = new FlexyDataObject()
                                                                                  {
                                                                                      Format = "fImage",
                                                                                      Thumbnail = mic.DraggingItemControl.GetThumbnail(),
                                                                                      Parent = mic,
                                                                                      Control = mic,
                                                                                      DataInfo = new FlexyImageDataObjectInfo(new FlexyImageRef(mi.FlexyImageRefId, FlexyImageSource.UserImage)),
                                                                                  };

                                                      DropManager.SetSource(mic.DraggingItemControl);
                                                      DropManager.DoDragDrop(data);
                                                  }
                                              };
            OpenMediaItemsControlPopup(button, info);
        }

        private void PopSelection()
        {
            // Restores the pair saved by PushSelection; it does nothing when no page was selected
            // at push time.
            if (prevSelectedPageControl != null)
            {
                prevSelectedPageControl.Select(prevSelectedPageItemControl);
            }
        }

        private void PushSelection()
        {
            // Saves the selected page and its item and then unselects it. Without a selected page,
            // the saved pair is cleared, so PopSelection does nothing.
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

        private void p_ContentChanged(object sender, EventArgs e)
        {
            // Any content change on an open page refreshes the usage counts shown in the popup.
            RecalcUsed();
        }

        private void p_ItemCut(object sender, FlexyPageItemEventArgs e)
        {
            // Items cut from a page go to the working area, where they can be dropped again.
            if (areaControl != null)
            {
                areaControl.Add(e.Item);
            }
        }

        private void p_ItemRemoved(object sender, FlexyCutItemEventArgs e)
        {
        }

        private void RecalcUsed()
        {
            // Collects the user-image ref ids of every page, with one entry per use; a photo
            // placed on two pages appears twice. The list is handed to the open popup's
            // MediaItemsControl.
            List<string> usedRefId = new List<string>();
            foreach (FlexyPage p in composition.Pages)
            {
                List<FlexyImage> images = p.Items.OfType<FlexyImage>().ToList();
                foreach (FlexyImage img in images)
                {
                    if (!String.IsNullOrEmpty(img.ImageRefId) && img.ImageSource == FlexyImageSource.UserImage)
                    {
                        usedRefId.Add(img.ImageRefId);
                    }
                }
            }

            if (currentPopup != null && currentPopup.IsOpen && currentPopup.Tag != null && currentPopup.Tag is MediaItemsControl)
            {
                var cm = currentPopup.Tag as MediaItemsControl;
                cm.RefreshUsedQtys(usedRefId);
            }
        }

        private void ReleaseOpenedPageControls()
        {
            // Each open control is unsubscribed from every handler DisplayPage attached and told
            // to release its resources before the list is emptied.
            foreach (FlexyPageControl pc in openedPageControls)
            {
                pc.Edit -= currentPageControl_Edit;
                pc.SelectionChanged -= currentPageControl_SelectionChanged;
                pc.ContentChanged -= p_ContentChanged;
                pc.ItemCut -= p_ItemCut;
                pc.ItemRemoved -= p_ItemRemoved;
                pc.ReleaseResources();
            }

            openedPageControls.Clear();
        }

        private void RemovePage()
        {
            // Only movable pages can be removed, and only after the user confirms. The change
            // tracker is reset before the removal and verified after it, and adorners and popups
            // are closed last.
            OnSelectedPage(x =>
            {
                var p = x.FlexyPage;
                if (p.CanMove)
                {
                    ViewUtils.ShowConfirmation(this, "S_Views_FlexyCompositionEditor_DeletePage", () =>
                    {
                        var prevPage = p.GetNode();
                        p.Composition.ResetChanges();
                        p.Remove();
                        p.Composition.VerifyChanges();
                        CloseAdornersOrPopups();
                    });
                }
            });
        }

        private void SaveToPages()
        {
            // Writes each open page control's state back to its FlexyPage; pages outside the
            // current spread are unaffected.
            foreach (FlexyPageControl p in openedPageControls)
            {
                p.SaveToPage();
            }
        }

        private void SelectBackground(MediaItem mediaItem)
        {
            // Requires a selected page control, because it is dereferenced without a check. The
            // background changes only when the page allows it, with 1 and null passed as the extra
            // arguments.
            FlexyPageControl picp = selectedPageControl;
            FlexyPage p = picp.FlexyPage;
            if (p.CanChangeBackground)
            {
                string imageRef = mediaItem.FlexyImageRefId;
                picp.ChangeBackground(imageRef, mediaItem.FlexyImageSource, 1, null);
            }
        }

        private void SelectFlexyDecorator(MediaItem mediaItem)
        {
            if (mediaItem != null)
            {
                OnSelectedImage(x => x.ApplyDecorator(mediaItem.FlexyImageRefId));
            }
        }

        private void SelectLayout(MediaItem mediaItem)
        {
            // Requires a selected page control. The layout is applied only when the page allows
            // layout changes and the item wraps a FlexyPageLayout.
            FlexyPageControl cp = selectedPageControl;
            if (cp.FlexyPage.CanChangeLayout)
            {
                if (mediaItem.TemplatedObject != null)
                {
                    FlexyPageLayout layout = mediaItem.TemplatedObject as FlexyPageLayout;
                    if (layout != null)
                    {
                        cp.ApplyLayout(layout);
                    }
                }
            }
        }

        private void SelectPhoto(MediaItem mediaItem)
        {
            // Replaces the selected image control's photo and recenters it. The page is then
            // saved, the changes verified, the control reselected, and the popup's usage counts
            // refreshed. Nothing happens when no image control is selected.
            OnSelectedImage(x =>
                                {
                                    if (mediaItem != null)
                                    {
                                        x.ImageRef = GetImageRefFromPhotoItem(mediaItem);
                                        x.ReloadAndCenterImage();
                                        selectedPageControl.SaveToPage();
                                        composition.VerifyChanges();
                                        selectedPageControl.Select(x);
                                        RecalcUsed();
                                    }
                                });
        }

        private void Shuffle()
        {
            // Adorners are removed first. The selected page reshuffles only when it allows layout
            // changes.
            ViewUtils.RemoveAllAdorners(this);
            OnSelectedPage(x =>
                               {
                                   if (x.FlexyPage.CanChangeLayout)
                                   {
                                       x.Shuffle();
                                   }
                               });
        }

        private void ToggleEditPageMode()
        {
            ClosePopup();
            // Switches only between Locked and UnlockedItems, applies the mode to the open pages,
            // and rebuilds the toolbar, since several buttons depend on the mode.
            if (currentEditPageMode == FlexyEditPageMode.Locked)
            {
                currentEditPageMode = FlexyEditPageMode.UnlockedItems;
            }
            else
            {
                currentEditPageMode = FlexyEditPageMode.Locked;
            }

            foreach (FlexyPageControl pc in openedPageControls)
            {
                pc.EditPageMode = currentEditPageMode;
            }

            AddButtons();
        }

        private void UnselectPageControlItems()
        {
            // Every other page is unselected, and the selected page keeps its page selection but
            // loses its item selection.
            foreach (FlexyPageControl p in openedPageControls)
            {
                if (p != this.selectedPageControl)
                {
                    p.Unselect();
                }
            }

            if (selectedPageControl != null)
            {
                selectedPageControl.Select(null);
            }
        }

        private void UpdateImageTextControl(FlexyPageControl pageControl, FlexyTextControl txt)
        {
            // The font choices are the embedded TTF file names without extension, each wrapped in
            // a FontFamily.
            List<FontFamily> fonts = new List<FontFamily>();
            IEnumerable<string> fontIdentifiers = DiLandRepository.Current.EmbeddedFontsDirectory.GetFiles("*.ttf").Select(x => Path.GetFileNameWithoutExtension(x.Name));
            foreach (string fontIdentifier in fontIdentifiers)
            {
                fonts.Add(new FontFamily(fontIdentifier));
            }

            bool isAdding = txt == null;
            EditTextProcessView content = new EditTextProcessView(fonts);
            // Editing pre-fills the dialog from the text control. Adding uses the remembered last
            // settings, and the font source only when one was remembered.
            if (txt != null)
            {
                content.SelectedText = txt.Text;
                content.SelectedForeground = txt.Foreground;
                content.SelectedFontFamily = txt.FontFamily;
                content.SelectedFontSource = txt.FontSource;
                content.SelectedFontWeight = txt.FontWeight;
                content.SelectedFontStyle = txt.FontStyle;
            }
            else
            {
                content.SelectedForeground = this.lastFontForeground;
                content.SelectedFontFamily = this.lastFontFamily;
                content.SelectedFontWeight = this.lastFontWeight;
                content.SelectedFontStyle = this.lastFontStyle;
                if (this.lastFontSource != null)
                {
                    content.SelectedFontSource = this.lastFontSource;
                }
            }

            // The selection is saved and cleared while the dialog is open, and restored only on
            // cancel.
            PushSelection();
            pageControl.Select(null);

            ViewUtils.OpenDialog(this, "S_Views_EditPhotos_Text", content, () =>
            {
                // On OK, the chosen settings become the defaults for the next new text, even when
                // this edit is then abandoned for empty text.
                this.lastFontFamily = content.SelectedFontFamily;
                this.lastFontForeground = content.SelectedForeground;
                this.lastFontWeight = content.SelectedFontWeight;
                this.lastFontStyle = content.SelectedFontStyle;
                this.lastFontSource = content.SelectedFontSource;

                if (isAdding)
                {
                    // Adding with empty text creates nothing.
                    if (String.IsNullOrEmpty(content.SelectedText))
                    {
                        return;
                    }

                    FlexyPage page = composition.Pages[this.currentPage];

                    // A new text control starts at the page size and is auto-sized, then its
                    // height is fitted into a quarter of the page. For example, an 800x600 page
                    // gives a 200x150 box.
                    txt = new FlexyTextControl(content.SelectedText)
                    {
                        Width = pageControl.ActualWidth,
                        Height = pageControl.ActualHeight,
                    };
                    txt.AutoWidth(null);
                    txt.Height = SizeUtils.GetInnerSize(new Size(txt.Width, txt.Height), new Size(pageControl.ActualWidth / 4, pageControl.ActualHeight / 4)).Height;
                }
                Rect prev = Rect.Empty;
                if (!isAdding)
                {
                    // When editing, the old position and size are captured before the text
                    // changes, so AutoWidth can work from the previous rectangle.
                    prev = new Rect(Canvas.GetLeft(txt), Canvas.GetTop(txt), txt.Width, txt.Height);
                }
                txt.Text = content.SelectedText;
                // Missing font settings fall back to this view's font family and to black.
                txt.FontFamily = this.lastFontFamily ?? this.FontFamily;
                txt.Foreground = this.lastFontForeground ?? Brushes.Black;
                txt.FontWeight = this.lastFontWeight;
                txt.FontStyle = this.lastFontStyle;
                if (this.lastFontSource != null)
                {
                    txt.FontSource = this.lastFontSource;
                }

                txt.AutoWidth(prev);
                
                if (isAdding)
                {
                    // Only new text is added to the page, because an edited control is already on
                    // it.
                    pageControl.AddControl(txt);
                }

                pageControl.SaveToPage();
                pageControl.Select(txt);

            }, () =>
            {
                PopSelection();
            });
        }

        private void UseAsBackground()
        {
            // The command is ignored while the background button is hidden; otherwise it applies
            // only to a selected image control.
            if (this.HideBackgroundButton)
            {
                return;
            }

            OnSelectedImage(x => x.UseAsBackground());
        }

        private void WhenAreaControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forces a rebuild of the same spread, so the page controls are recreated for the new
            // working area size.
            int oldPage = this.currentPage;
            this.currentPage = -1;
            this.DisplayPage(oldPage, false);
        }

        void WhenCompositionPagesChanged(object sender, EventArgs e)
        {
            // After pages are added or removed, the spreads are reloaded and the current index is
            // rebuilt. If that index no longer exists, for example index 4 after the spreads drop
            // from 5 to 4, MoveToLastPage saves and shows the last spread.
            spreads = this.currentCompositionOrderItem.Product.GetSpreads(this.currentCompositionOrderItem);

            int oldPage = this.currentPage;
            this.currentPage = -1;

            if (oldPage >= spreads.Count)
            {
                this.MoveToLastPage();
            }
            else
            {
                this.DisplayPage(oldPage, false);
            }
        }

        /// <summary>
        /// Rappresenta un box contenente una serie di informazioni descrittive di un pulsante del composition
        /// </summary>
        private class FlexyButtonInfo
        {
            /// <summary>
            /// Holds one toolbar button: an icon, an optional command id, a click action used when
            /// no command is given, and an optional background for the circle behind the icon.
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
        /// Configures one media popup. Actions become helper buttons, ImageSource chooses which
        /// images load, IsLayout switches to the layout list, and the two callbacks handle
        /// selection and drag start.
        /// </summary>
        private class MediaItemsControlInfo
        {
            public MediaItemsControlInfo()
            {
                Actions = new List<MediaItemsControlAction>();
            }

            public ICollection<MediaItemsControlAction> Actions { get; private set; }

            public FlexyImageSource ImageSource { get; set; }

            public bool IsLayout { get; set; }

            public Action<MediaItemsControl, MediaItem> OnMediaItemDragStarted { get; set; }

            public Action<MediaItem> OnSelectionChanged { get; set; }

            public ICollection<MediaItemsControlAction> TopActions { get; private set; }

            public class MediaItemsControlAction
            {
                /// <summary>
                /// Text is a localization key for the helper button, and Command is the registry id
                /// it runs.
                /// </summary>
                public MediaItemsControlAction(string text, string command)
                {
                    Text = text;
                    Command = command;
                }

                public string Command { get; private set; }
                public string Text { get; private set; }
            }
        }
    }
}
