/*
 * Shows a list of Option items as buttons and lets the user drill down through categories, giving
 * leaf choices to a callback. When any option sets a grid row or column, it uses one explicit
 * Grid; otherwise it stacks pages of nested UniformGrids, with the row layout read from the
 * "Options" resource. Each load first aborts pending work on the shared DispatcherViewManager,
 * then fills in each option's Context and shared maximum lengths, then queues one dispatcher
 * operation per button. Clicks and Cancel both reload the same view, with a category's children or
 * the parent level, so one instance serves every level of the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class SelectOptionView : ICancellable
    {
        /// <summary>
        /// Shared by every load and click: layout code queues button creation through it, and
        /// LoadOptions and clicks abort its pending operations before starting new work.
        /// </summary>
        private readonly DispatcherViewManager dispatcherViewManager;
        /// <summary>
        /// Called by Cancel; a non-empty result is shown as the level to go back to.
        /// </summary>
        private readonly Func<ICollection<Option>> getParentOptions;
        /// <summary>
        /// Only shown by WhenLoaded when it holds at least one option; its Count is read directly,
        /// so it must not be null.
        /// </summary>
        private readonly ICollection<Option> initialOptions;
        /// <summary>
        /// GetPages starts a new page once the current page holds this many options.
        /// </summary>
        private readonly int maxOptionsPerPage;
        /// <summary>
        /// Receives option.Argument when a leaf option, neither a category nor having children, is
        /// clicked.
        /// </summary>
        private readonly Action<object> onSelect;
        /// <summary>
        /// Called for category options; its result decides whether the option's children replace
        /// the current buttons.
        /// </summary>
        private readonly Func<Option, bool> onSelectCategory;
        /// <summary>
        /// When false, rows of a page may be widened to the same column count (see
        /// LoadOptionsUsingUniformGrid).
        /// </summary>
        private readonly bool useUniformGrids;
        /// <summary>
        /// UpdateUI is called after each load and click; it also supplies
        /// DisplayActivatePreviousViewButton, and a custom title when it is a SelectOptionViewStep.
        /// </summary>
        private readonly OrderViewStep viewStep;

        /// <summary>
        /// Chains to the parameterless constructor so the XAML content exists before fields are
        /// set. Loading waits for Loaded because layout uses ActualHeight and ancestor windows,
        /// which WPF only provides once the view is in the visual tree.
        /// </summary>
        public SelectOptionView(ICollection<Option> initialOptions, int maxOptionsPerPage, Action<object> onSelect, Func<Option, bool> onSelectCategory, Func<ICollection<Option>> getParentOptions, bool useUniformGrids, OrderViewStep viewStep)
            : this()
        {
            dispatcherViewManager = new DispatcherViewManager(this);
            this.initialOptions = initialOptions;
            this.maxOptionsPerPage = maxOptionsPerPage;
            this.getParentOptions = getParentOptions;
            this.onSelect = onSelect;
            this.onSelectCategory = onSelectCategory;
            this.useUniformGrids = useUniformGrids;
            this.viewStep = viewStep;
            Loaded += WhenLoaded;
        }

        /// <summary>
        /// Builds only the XAML content; the fields keep their defaults and Loaded is not
        /// subscribed, so no options are ever loaded through this path alone.
        /// </summary>
        public SelectOptionView()
        {
            InitializeComponent();
        }

        #region ICancellable Members

        /// <summary>
        /// Returns false when it stepped back a level itself, and true when there is no parent
        /// level, so the caller may carry on with its own cancel.
        /// </summary>
        public bool Cancel()
        {
            var options = getParentOptions();
            if (options != null && options.Count > 0)
            {
                // The parent level is rebuilt in place, so the view stays open and the user sees
                // the previous buttons again.
                LoadOptions(options);
                viewStep.UpdateUI();
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Makes a new button grow from 98% to full size over 100 ms on both axes.
        /// </summary>
        private void AnimateButtonEntering(Button button)
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(100));
            var scaleTransform = new ScaleTransform
            {
                ScaleX = 0.98,
                ScaleY = 0.98
            };
            // A centred origin makes the button grow evenly from its middle rather than from the
            // top-left corner.
            button.RenderTransformOrigin = new Point(0.5, 0.5);
            button.RenderTransform = scaleTransform;
            var easeX = new DoubleAnimation(scaleTransform.ScaleX, 1.0, duration);
            var easeY = new DoubleAnimation(scaleTransform.ScaleY, 1.0, duration);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, easeX);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, easeY);
        }

        /// <summary>
        /// Reads the "Options" string resource as comma-separated entries, one per option count,
        /// and picks entry numberOfOptions - 1. That entry is a '+'-separated list of column
        /// counts, one per row. For example, an entry "3+2" yields [3, 2]: two rows of three and
        /// two buttons. numberOfOptions must be from 1 to the number of entries, and each part must
        /// parse as an int, otherwise this throws.
        /// </summary>
        private List<int> GetColumnsAndRows(int numberOfOptions)
        {
            var optionsString = (string)FindResource("Options");
            var optionsCollection = optionsString.Split(',');
            var optionsColumnsString = optionsCollection[numberOfOptions - 1];
            var optionsColumns = optionsColumnsString.Split('+');
            return optionsColumns.Select(column => int.Parse(column)).ToList();
        }

        /// <summary>
        /// Splits options into pages, keeping their order. Example with maxOptionsPerPage 4 and six
        /// options: pages of 4 and 2. If the third option has BeginNewPage set, the pages are 2 and
        /// 4 instead. Empty input gives no pages.
        /// </summary>
        private ICollection<ICollection<Option>> GetPages(ICollection<Option> options)
        {
            var pages = new List<ICollection<Option>>();
            ICollection<Option> page = null;
            foreach (var option in options)
            {
                // The first option always opens a page; after that a page closes when full or when
                // an option asks to start a new one.
                if (page == null || page.Count == maxOptionsPerPage || option.BeginNewPage)
                {
                    page = new List<Option>();
                    pages.Add(page);
                }
                page.Add(option);
            }
            return pages;
        }

        /// <summary>
        /// Runs three passes. The first gives each option without a Context the
        /// ButtonContentContext set as DataContext in its style. The second calls Load(false) on
        /// every option. The third stores shared maximum values on every option so that all buttons
        /// can be sized alike.
        /// </summary>
        private void LoadMaxLenghts(ICollection<Option> options)
        {
            foreach (var option in options)
            {
                // An option that already has a Context keeps it; only missing ones are looked up
                // from styles.
                if (option.Context != null)
                {
                    continue;
                }
                var styleName = option.GetStyleName();
                if (StringUtils.IsNullOrEmpty(styleName))
                {
                    continue;
                }
                var style = (Style)FindResource(styleName);
                foreach (Setter setter in style.Setters)
                {
                    // Only the style's DataContext setter is used. If its value is a
                    // ButtonContentContext it becomes the option's Context, and when several
                    // match, the last one wins.
                    if (!string.Equals(setter.Property.Name, "DataContext"))
                    {
                        continue;
                    }
                    var context = setter.Value as ButtonContentContext;
                    if (context != null)
                    {
                        option.Context = context;
                    }
                }
            }
            foreach (var option in options)
            {
                option.Load(false);
            }
            // The largest price count among options with a Context. Max on an empty sequence
            // throws, so at least one option must have a Context by now.
            var maxNumPrices = options.Where(x => x.Context != null)
                                          .Select(x => x.Context.Prices.Count)
                                          .Max();
            foreach (var option in options)
            {
                // Null maxima become empty strings so the Length comparisons below can run.
                option.MaxLengthTitle = option.MaxLengthTitle ?? string.Empty;
                option.MaxLengthContent = option.MaxLengthContent ?? string.Empty;
                option.MaxPriceCells = maxNumPrices;
                // Each option with a Context ends up with the longest title and content text found
                // among all options with a Context, unless its own stored value is already longer.
                // Example: translated titles "Tea" and "Coffee" give both options MaxLengthTitle
                // "Coffee".
                if (option.Context != null)
                {
                    foreach (var other in options)
                    {
                        if (other.Context != null)
                        {
                            if (!string.IsNullOrEmpty(other.Context.TranslatedText) &&
                                other.Context.TranslatedText.Length > option.MaxLengthTitle.Length)
                            {
                                option.MaxLengthTitle = other.Context.TranslatedText;
                            }
                            if (!string.IsNullOrEmpty(other.Context.TranslatedContent) &&
                                other.Context.TranslatedContent.Length > option.MaxLengthContent.Length)
                            {
                                option.MaxLengthContent = other.Context.TranslatedContent;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole view for the given options; used for the first load, for category
        /// children and for the parent level on Cancel.
        /// </summary>
        private void LoadOptions(ICollection<Option> options)
        {
            var parentWindow = WindowsUtils.FindAncestor<OrderView>(this);
            if (parentWindow != null)
            {
                var selectOptionViewStep = viewStep as SelectOptionViewStep;
                if (selectOptionViewStep != null)
                {
                    // A customised title from a SelectOptionViewStep replaces the window title
                    // after being looked up through LocManager; for IsGalvorio it is also
                    // lower-cased.
                    if (StringUtils.HasContent(selectOptionViewStep.CustomizedViewTitle))
                    {
                        parentWindow.TitleTextBlock.Text = LocManager.GetString(selectOptionViewStep.CustomizedViewTitle, new object[0]);
                        if (DiLandApp.Core.SystemSettings.IsGalvorio)
                        {
                            parentWindow.TitleTextBlock.Text = parentWindow.TitleTextBlock.Text.ToLowerInvariant();
                        }
                    }
                }
            }
            // Stops queued button builds from an earlier load before new ones are queued for this
            // level.
            dispatcherViewManager.AbortPendingOperations();
            // Must run before layout, because the layout methods read the Contexts and maxima it
            // sets.
            LoadMaxLenghts(options);
            // Makes the viewport one view tall, matching the page height used by the uniform-grid
            // layout.
            MainScrollViewer.Height = ActualHeight;
            // A single option with a non-zero row or column is enough to switch every option to
            // explicit grid placement.
            if (options.Any(x => x.GridRow > 0 || x.GridColumn > 0))
            {
                LoadOptionsUsingGrid(options);
            }
            else
            {
                LoadOptionsUsingUniformGrid(options);
            }
            // Every load starts on the first page.
            MainScrollViewer.ScrollToVerticalOffset(0);
            var mainWindow = WindowsUtils.FindAncestor<OrderView>(this);
            if (mainWindow != null)
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so the window layout
                // does not shift between levels.
                mainWindow.ActivatePreviousViewButton.Visibility = viewStep.DisplayActivatePreviousViewButton ? Visibility.Visible : Visibility.Hidden;
            }
            var oblomainWindow = WindowsUtils.FindAncestor<LanrenexOrderView>(this);
            if (oblomainWindow != null)
            {
                oblomainWindow.CancelButtonVisibility = mainWindow.ActivatePreviousViewButton.Visibility;
            }
        }

        /// <summary>
        /// Adds rows and columns up to the largest GridRow and GridColumn used. For example,
        /// GridRow values 0 and 2 give three rows, and the middle row stays empty unless a span
        /// covers it.
        /// </summary>
        private void LoadOptionsUsingGrid(ICollection<Option> options)
        {
            var grid = new Grid();
            for (var row = 0; row <= options.Max(x => x.GridRow); row++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }
            for (var column = 0; column <= options.Max(x => x.GridColumn); column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            MainScrollViewer.Content = grid;
            foreach (var option in options)
            {
                var halfMargin = (Thickness)FindResource("HalfMargin");
                Thickness negativeHalfMargin = (Thickness)FindResource("NegativeHalfMargin");
                halfMargin = new Thickness(2);
                negativeHalfMargin = new Thickness(-2, 0, -2, 0);
                // Each button is built in its own queued dispatcher operation, so buttons appear
                // one after another instead of in a single blocking pass.
                dispatcherViewManager.BeginInvoke(() =>
                {
                    option.Load(true);
                    if (option.Context != null)
                    {
                        option.Context.MaxLengthTitle = option.MaxLengthTitle;
                        option.Context.MaxLengthContent = option.MaxLengthContent;
                        // Pads Prices with blank entries up to MaxPriceCells so every button shows
                        // the same number of price cells.
                        while (option.Context.Prices.Count < option.MaxPriceCells)
                        {
                            option.Context.Prices.Add(" ");
                        }
                    }
                    var button = new Button
                    {
                        Style = (Style)FindResource(option.GetStyleName()),
                        Tag = option,
                        Margin = halfMargin
                    };
                    // In grid mode, IsAlviVik always switches to the text style, while the
                    // uniform-grid path also checks AlviVikDisplayOptionsAsText.
                    if (DiLandApp.Core.SystemSettings.IsAlviVik)
                    {
                        button.Style = (Style)FindResource("TextOptionButtonStyle");
                    }
                    if (option.Context != null)
                    {
                        button.DataContext = option.Context;
                        if (option.Context.TextFont != null)
                        {
                            button.FontFamily = option.Context.TextFont;
                        }
                        if (option.Context.TextColor != null)
                        {
                            button.Foreground = option.Context.TextColor;
                        }
                    }
                    button.Click += WhenButtonClick;
                    var contentControl = new ContentControl
                    {
                        Content = button
                    };
                    if (DiLandApp.Core.UseEffects)
                    {
                        contentControl.Style = (Style)FindResource("PressableContent");
                    }
                    grid.Children.Add(contentControl);
                    if (DiLandApp.Core.UseEffects)
                    {
                        AnimateButtonEntering(button);
                    }
                    Grid.SetColumn(contentControl, option.GridColumn);
                    Grid.SetRow(contentControl, option.GridRow);
                    // Spans are only set when positive, so a zero span keeps WPF's default span of
                    // 1.
                    if (option.GridColumnSpan > 0)
                    {
                        Grid.SetColumnSpan(contentControl, option.GridColumnSpan);
                    }
                    if (option.GridRowSpan > 0)
                    {
                        Grid.SetRowSpan(contentControl, option.GridRowSpan);
                    }
                });
            }
        }

        /// <summary>
        /// Stacks one UniformGrid per page in pagesPanel, each page as tall as the view. Each page
        /// has one column of row grids, and each row grid has as many columns as its entry in
        /// optionsColumns.
        /// </summary>
        private void LoadOptionsUsingUniformGrid(ICollection<Option> options)
        {
            var pages = GetPages(options);
            pagesPanel.Height = ActualHeight * pages.Count;
            pagesPanel.Children.Clear();
            MainScrollViewer.Content = pagesPanel;
            // Starts with the layout for the first page's option count; GetPages can only return a
            // non-empty first page here, because an empty option list would have failed earlier in
            // LoadMaxLenghts.
            var optionsColumns = GetColumnsAndRows(pages.First().Count);
            int optionRows = optionsColumns.Count;
            foreach (var page in pages)
            {
                if (pages.Count > 1)
                {
                    // If every page but the last has as many options as the first, the first
                    // page's layout is reused for all pages, including a shorter last page.
                    // Example: pages of 4, 4 and 2 all use the layout for 4, so the last page
                    // leaves two cells empty. With pages of 2, 4 and 4, each page gets the layout
                    // for its own count.
                    if (!pages.Take(pages.Count - 1).All(x => x.Count == pages.First().Count))
                    {
                        optionsColumns = GetColumnsAndRows(page.Count);
                    }
                    optionRows = optionsColumns.Count;
                }

                // El uniform grid externo es para la página
                var mainGrid = new UniformGrid
                                   {
                                       Columns = 1
                                   };
                // Uses the total option count, not the page count, together with the license or
                // application id text; a null id is treated as "".
                var useReducedButtons = options.Count < 4
                                        && StringUtils.OrDefault(DiLandApp.Core.SystemSettings
                                                                          .GetLicenseOrApplicationId(), "").Contains(
                                                                              "Brinera");
                if (DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio || useReducedButtons)
                {
                    // El UniformGrid tiene que ocupar el ancho o alto necesario para los botones con sus tamaños máximos, y 2 filas o columnas; el resto será la separación
                    mainGrid.VerticalAlignment = VerticalAlignment.Center;
                    mainGrid.HorizontalAlignment = HorizontalAlignment.Center;
                }

                // The queued cell actions dequeue from this per-page queue when they run, instead
                // of each capturing a fixed option.
                var queue = new Queue<Option>(page);
                if (!useUniformGrids)
                {
                    // With IsLanrenex or the UseFixColumnsInSelectOption resource, every row is
                    // widened to the widest row. For example, [3, 2] becomes [3, 3]. The list is
                    // changed in place, so later pages that reuse it keep the widened layout.
                    var useFixedColumns = (bool)FindResource("UseFixColumnsInSelectOption");
                    var maximumColumns = optionsColumns.Max();
                    if (DiLandApp.Core.SystemSettings.IsLanrenex || useFixedColumns)
                    {
                        optionsColumns.Clear();
                        for (var i = 0; i < optionRows; i++)
                        {
                            optionsColumns.Add(maximumColumns);
                        }
                    }
                }
                // El mainGrid debe tener el mismo número de filas que el optionsColumns
                mainGrid.Rows = optionsColumns.Count;
                var halfMargin = (Thickness)FindResource("HalfMargin");
                Thickness negativeHalfMargin = (Thickness)FindResource("NegativeHalfMargin");
                halfMargin = new Thickness(2);
                negativeHalfMargin = new Thickness(-2, 0, -2, 0);
                foreach (var numOptionCol in optionsColumns)
                {
                    var rowGrid = new UniformGrid
                                      {
                                          Rows = 1,
                                          Columns = numOptionCol,
                                          HorizontalAlignment = HorizontalAlignment.Stretch
                                      };
                    // Queues one action per cell. A page can have more cells than options, and
                    // then the action finds the queue empty and leaves the cell without a button.
                    for (var j = 0; j < numOptionCol; j++)
                    {
                        dispatcherViewManager.BeginInvoke(() =>
                        {
                            if (queue.Count == 0)
                            {
                                return;
                            }
                            var option = queue.Dequeue();
                            option.Load(true);
                            if (option.Context != null)
                            {
                                option.Context.MaxLengthTitle = option.MaxLengthTitle;
                                option.Context.MaxLengthContent = option.MaxLengthContent;
                                while (option.Context.Prices.Count < option.MaxPriceCells)
                                {
                                    option.Context.Prices.Add(" ");
                                }
                            }
                            var button = new Button
                                             {
                                                 Style = (Style)FindResource(option.GetStyleName()),
                                                 Tag = option,
                                                 Margin = halfMargin
                                             };
                            if (DiLandApp.Core.SystemSettings.IsAlviVik &&
                                viewStep.AlviVikDisplayOptionsAsText())
                            {
                                button.Style = (Style)FindResource("TextOptionButtonStyle");
                            }
                            if (option.Context != null)
                            {
                                button.DataContext = option.Context;
                                if (option.Context.TextFont != null)
                                {
                                    button.FontFamily = option.Context.TextFont;
                                }
                                if (option.Context.TextColor != null)
                                {
                                    button.Foreground = option.Context.TextColor;
                                }
                            }
                            button.Click += WhenButtonClick;
                            var contentControl = new ContentControl
                                                     {
                                                         Content = button
                                                     };
                            // The size limits come from settings in millimetres and are converted
                            // to pixels.
                            if (DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio)
                            {
                                contentControl.MinWidth = MeasureUtils.ConvertMmToPx(DiLandApp.Core.ReadOnlySettings.OptionMinWidth);
                                contentControl.MinHeight = MeasureUtils.ConvertMmToPx(DiLandApp.Core.ReadOnlySettings.OptionMinHeight);
                                contentControl.MaxWidth = MeasureUtils.ConvertMmToPx(DiLandApp.Core.ReadOnlySettings.OptionMaxWidth);
                                contentControl.MaxHeight = MeasureUtils.ConvertMmToPx(DiLandApp.Core.ReadOnlySettings.OptionMaxHeight);
                            }
                            if (useReducedButtons)
                            {
                                // Reduced buttons are capped at 576 pixels on each side, replacing
                                // any maxima set above.
                                contentControl.MaxWidth = 576;
                                contentControl.MaxHeight = 576;
                            }
                            if (DiLandApp.Core.UseEffects)
                            {
                                contentControl.Style = (Style)FindResource("PressableContent");
                            }
                            rowGrid.Children.Add(contentControl);
                            if (DiLandApp.Core.UseEffects)
                            {
                                AnimateButtonEntering(button);
                            }
                        });
                    }
                    mainGrid.Children.Add(rowGrid);
                }
                // Margenes internos para galvorio
                mainGrid.Margin = negativeHalfMargin;
                pagesPanel.Children.Add(mainGrid);
            }
        }

        /// <summary>
        /// Disables the clicked button at once so repeated clicks are ignored. With no password,
        /// the selection runs on the dispatcher after a 100 ms pause on a pool thread. With a
        /// password, it goes through ViewUtils.ExecuteProtectedAction.
        /// </summary>
        private void WhenButtonClick(object sender, RoutedEventArgs e)
        {
            var element = (Control)sender;
            element.IsEnabled = false;
            var option = (Option)element.Tag;
            Action action = () =>
                            {
                                // An option counts as a category if it is flagged as one or has
                                // children. Its children are only shown when onSelectCategory
                                // returns true and there are children; otherwise only the callback
                                // runs.
                                if (option.IsCategory ||
                                    option.Children.Count > 0)
                                {
                                    if (onSelectCategory(option) && option.Children.Count > 0)
                                    {
                                        LoadOptions(option.Children);
                                    }
                                }
                                else
                                {
                                    onSelect(option.Argument);
                                }
                                // Refreshes the step and enables the button again once the
                                // selection is handled.
                                viewStep.UpdateUI();
                                element.IsEnabled = true;
                            };
            if (StringUtils.HasContent(option.Password))
            {
                // The button is enabled again first, so it stays usable even if the protected
                // action never runs.
                element.IsEnabled = true;
                ViewUtils.ExecuteProtectedAction(this, option.Password, action);
                return;
            }
            ThreadPool.QueueUserWorkItem(
                state =>
                    {
                        Thread.Sleep(100);
                        // Pending button builds are aborted before the selection is queued, so a
                        // click during a slow load stops the rest of that load.
                        dispatcherViewManager.AbortPendingOperations();
                        dispatcherViewManager.BeginInvoke(action);
                    });
        }

        /// <summary>
        /// Loads initialOptions only when there are any, but always refreshes the step so its UI
        /// matches the view.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            if (initialOptions.Count > 0)
            {
                LoadOptions(initialOptions);
            }
            viewStep.UpdateUI();
        }
    }
}
