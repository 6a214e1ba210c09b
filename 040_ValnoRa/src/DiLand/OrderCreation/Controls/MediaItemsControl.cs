namespace ValnoRa.DiLand.OrderCreation.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;

    /// <summary>
    /// Shows the items of a media filter page by page on a grid of Rows x Columns boxes. A click
    /// on a folder opens it; a click on another item selects it (or toggles it, with multiple
    /// selection). HorizontalOffset is the index of the page shown.
    /// </summary>
    public class MediaItemsControl : Control
    {
        private const int MaxColumns = 12;
        private const int MinColumns = 1;

        private readonly Stack<MediaFilter> parentFilters = new Stack<MediaFilter>();
        private readonly Dictionary<MediaItem, MediaItemBox> boxes = new Dictionary<MediaItem, MediaItemBox>();
        private readonly ContentControl container = new ContentControl();

        private List<MediaItem> items = new List<MediaItem>();
        private Func<MediaItem, bool> itemsFilter = x => true;
        private Func<IEnumerable<MediaItem>, IEnumerable<MediaItem>> sort = x => x;

        public MediaItemsControl()
        {
            this.Columns = 4;
            this.Rows = 3;
            this.SelectionMode = SelectionMode.Extended;
            this.SelectedItems = new ObservableCollection<MediaItem>();
            this.Template = null;
            this.AddVisualChild(this.container);
        }

        public event EventHandler BoxQuantityChanged;

        public event EventHandler<MediaItemEventArgs> MediaItemDragStarted;

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Raised when the layout (rows, columns, page) changes.
        /// </summary>
        public event EventHandler StatusChanged;

        public bool AllowDrag { get; set; }

        public bool CanAddMoreProducts { get; set; }

        public bool CanChangeQuantity { get; set; }

        public bool CanRotate { get; set; }

        public int Columns { get; set; }

        public MediaFilter CurrentFilter { get; private set; }

        /// <summary>
        /// Width: pages; height: one page.
        /// </summary>
        public Size ExtentSize
        {
            get { return new Size(this.PageCount, 1); }
        }

        public MediaItem FirstVisibleItem
        {
            get { return this.GetPageItems().FirstOrDefault(); }
        }

        public double HorizontalOffset { get; private set; }

        public MediaItem LastSelectedItem { get; private set; }

        /// <summary>
        /// The style of the boxes; null keeps their own.
        /// </summary>
        public Style MediaItemControlStyle { get; set; }

        public MediaLoader Loader { get; set; }

        public int Rows { get; set; }

        public ObservableCollection<MediaItem> SelectedItems { get; private set; }

        public MediaItem SelectedItem
        {
            get { return this.SelectedItems.FirstOrDefault(); }
        }

        public SelectionMode SelectionMode { get; set; }

        public double VerticalOffset
        {
            get { return 0; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        private int PageCount
        {
            get { return Math.Max(1, (this.items.Count + this.PageSize - 1) / this.PageSize); }
        }

        private int PageSize
        {
            get { return Math.Max(1, this.Rows * this.Columns); }
        }

        /// <summary>
        /// Shows the items of the filter from the first page; a folder's filter opened later goes
        /// back to this one with GoToUpLevel.
        /// </summary>
        public void ApplyFilter(MediaFilter filter)
        {
            this.parentFilters.Clear();
            this.ShowFilter(filter);
        }

        /// <summary>
        /// Sorts the photos by the functions in turn (folders and other items keep their place
        /// before them unless includePhotosFirst): includeFoldersFirst sorts the folders by name
        /// first; includePhotosFirst puts the photos before the folders.
        /// </summary>
        public void ApplySortByFunctions(bool includeFoldersFirst = true, bool includePhotosFirst = false, params Func<PhotoItem, IComparable>[] orderingFunctions)
        {
            this.sort = all =>
                {
                    var list = all.ToList();
                    IEnumerable<MediaItem> others = list.Where(x => !(x is PhotoItem));
                    if (includeFoldersFirst)
                    {
                        others = others.OrderBy(x => x is MediaGroup ? 0 : 1).ThenBy(x => x.Name);
                    }

                    IEnumerable<PhotoItem> photos = list.OfType<PhotoItem>();
                    if (orderingFunctions.Length > 0)
                    {
                        IOrderedEnumerable<PhotoItem> ordered = photos.OrderBy(orderingFunctions[0]);
                        foreach (var function in orderingFunctions.Skip(1))
                        {
                            ordered = ordered.ThenBy(function);
                        }

                        photos = ordered;
                    }

                    return includePhotosFirst ? photos.Cast<MediaItem>().Concat(others) : others.Concat(photos.Cast<MediaItem>());
                };
            if (this.CurrentFilter != null)
            {
                this.ShowFilter(this.CurrentFilter);
            }
        }

        /// <summary>
        /// Shows only the items the function accepts.
        /// </summary>
        public void ApplyItemsFilter(Func<MediaItem, bool> accept)
        {
            this.itemsFilter = accept;
            if (this.CurrentFilter != null)
            {
                this.ShowFilter(this.CurrentFilter);
            }
        }

        /// <summary>
        /// Shows the items in the order of the comparison.
        /// </summary>
        public void ApplySort(Comparison<MediaItem> comparison)
        {
            this.sort = all =>
                {
                    var list = all.ToList();
                    list.Sort(comparison);
                    return list;
                };
            if (this.CurrentFilter != null)
            {
                this.ShowFilter(this.CurrentFilter);
            }
        }

        /// <summary>
        /// As many columns as fit the width at the height of a row.
        /// </summary>
        public void AutoCalcColumns()
        {
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                double side = this.ActualHeight / Math.Max(1, this.Rows);
                this.Columns = Math.Max(MinColumns, Math.Min(MaxColumns, (int)(this.ActualWidth / side)));
                this.UpdatePage();
            }
        }

        public void AutoCalcRows()
        {
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                double side = this.ActualWidth / Math.Max(1, this.Columns);
                this.Rows = Math.Max(1, (int)(this.ActualHeight / side));
                this.UpdatePage();
            }
        }

        public void AutoZoomIn()
        {
            this.ZoomIn();
        }

        public void AutoZoomOut()
        {
            this.ZoomOut();
        }

        public bool CanGoToUpLevel()
        {
            return this.parentFilters.Count > 0;
        }

        public bool CanZoomOut()
        {
            return this.Columns < MaxColumns;
        }

        public void Clear()
        {
            this.parentFilters.Clear();
            this.CurrentFilter = null;
            this.items = new List<MediaItem>();
            this.SelectedItems.Clear();
            this.UpdatePage();
        }

        /// <summary>
        /// The selected items of the given type, in the order they were selected.
        /// </summary>
        public IList<T> GetOpenedItems<T>() where T : MediaItem
        {
            return this.SelectedItems.OfType<T>().ToList();
        }

        public void GoToUpLevel()
        {
            if (this.parentFilters.Count > 0)
            {
                this.ShowFilter(this.parentFilters.Pop());
            }
        }

        public void MoveToPageDown()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 1);
        }

        public void MoveToPageUp()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 1);
        }

        public void OnBoxQuantityChanged()
        {
            this.BoxQuantityChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ResetSelection()
        {
            this.UnselectAll();
            this.LastSelectedItem = null;
        }

        public void SelectAll()
        {
            this.SelectItems(this.items.Where(x => !(x is MediaGroup)).ToList());
        }

        /// <summary>
        /// Selects every item when there are at most max, else only the first.
        /// </summary>
        public void SelectAllOrFirst(int max)
        {
            var selectable = this.items.Where(x => !(x is MediaGroup)).ToList();
            this.SelectItems(selectable.Count <= max ? selectable : selectable.Take(1).ToList());
        }

        public void SelectItems(params MediaItem[] itemsToSelect)
        {
            this.SelectItems((ICollection<MediaItem>)itemsToSelect);
        }

        public void SelectItems(ICollection<MediaItem> itemsToSelect)
        {
            var removed = this.SelectedItems.Cast<MediaItem>().ToList();
            this.SelectedItems.Clear();
            foreach (MediaItem item in itemsToSelect)
            {
                this.SelectedItems.Add(item);
                this.LastSelectedItem = item;
            }

            this.OnSelectionChanged(removed, itemsToSelect.ToList());
        }

        /// <summary>
        /// Toggles the item in the selection; single selection replaces it.
        /// </summary>
        public void SelectUnselect(MediaItem item)
        {
            var removed = new List<MediaItem>();
            var added = new List<MediaItem>();
            if (this.SelectedItems.Contains(item))
            {
                this.SelectedItems.Remove(item);
                removed.Add(item);
            }
            else
            {
                if (this.SelectionMode == SelectionMode.Single)
                {
                    removed.AddRange(this.SelectedItems.Cast<MediaItem>());
                    this.SelectedItems.Clear();
                }

                this.SelectedItems.Add(item);
                this.LastSelectedItem = item;
                added.Add(item);
            }

            this.OnSelectionChanged(removed, added);
        }

        public void SetHorizontalOffset(double offset)
        {
            this.HorizontalOffset = Math.Max(0, Math.Min(this.PageCount - 1, (int)offset));
            this.UpdatePage();
        }

        public void SetVerticalOffset(double offset)
        {
        }

        /// <summary>
        /// notify false clears the selection without raising SelectionChanged.
        /// </summary>
        public void UnselectAll(bool notify = true)
        {
            if (notify)
            {
                this.SelectItems(new List<MediaItem>());
                return;
            }

            this.SelectedItems.Clear();
            this.UpdatePage();
        }

        /// <summary>
        /// Shows the page of the last selected item.
        /// </summary>
        public void MoveToPageOfSelectedItem()
        {
            int index = this.LastSelectedItem == null ? -1 : this.items.IndexOf(this.LastSelectedItem);
            if (index >= 0)
            {
                this.SetHorizontalOffset(index / this.PageSize);
            }
        }

        /// <summary>
        /// Reads the filter's items again and shows the page holding item (or the current page).
        /// </summary>
        public void UpdateView(MediaItem item = null, bool select = false)
        {
            if (this.CurrentFilter != null)
            {
                this.items = this.sort(this.CurrentFilter.GetFilteredItems().Where(this.itemsFilter)).ToList();
            }

            int index = item == null ? -1 : this.items.IndexOf(item);
            if (index >= 0)
            {
                this.HorizontalOffset = index / this.PageSize;
                if (select)
                {
                    this.SelectUnselect(item);
                }
            }

            this.SetHorizontalOffset(this.HorizontalOffset);
        }

        public void ZoomIn()
        {
            if (this.Columns > MinColumns)
            {
                this.Columns--;
                this.Rows = Math.Max(1, this.Rows - 1);
                this.UpdatePage();
            }
        }

        public void ZoomOut()
        {
            if (this.CanZoomOut())
            {
                this.Columns++;
                this.Rows++;
                this.UpdatePage();
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.container.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.container;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this.container.Measure(constraint);
            return constraint;
        }

        private IEnumerable<MediaItem> GetPageItems()
        {
            return this.items.Skip((int)this.HorizontalOffset * this.PageSize).Take(this.PageSize);
        }

        private void OnSelectionChanged(IList removed, IList added)
        {
            foreach (var pair in this.boxes)
            {
                if (this.SelectedItems.Contains(pair.Key))
                {
                    pair.Value.RaiseSelectedEvent();
                }
                else
                {
                    pair.Value.RaiseUnselectedEvent();
                }
            }

            this.SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
        }

        private void ShowFilter(MediaFilter filter)
        {
            this.CurrentFilter = filter;
            this.HorizontalOffset = 0;
            this.UpdateView(null, false);
        }

        private void UpdatePage()
        {
            this.boxes.Clear();
            var grid = new UniformGrid { Rows = this.Rows, Columns = this.Columns };
            foreach (MediaItem item in this.GetPageItems())
            {
                MediaItem current = item;
                FrameworkElement control = item.CreateControl();
                control.DataContext = item;
                var box = new MediaItemBox { Content = control, CanChangeQuantity = this.CanChangeQuantity, CanAddMoreProducts = this.CanAddMoreProducts, CanRotate = this.CanRotate };
                if (this.MediaItemControlStyle != null)
                {
                    box.Style = this.MediaItemControlStyle;
                }

                box.Clicked += (sender, e) => this.WhenBoxClicked(current);
                box.PreviewMouseMove += (sender, e) =>
                    {
                        if (this.AllowDrag && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                        {
                            this.MediaItemDragStarted?.Invoke(this, new MediaItemEventArgs(current));
                        }
                    };
                this.boxes[item] = box;
                grid.Children.Add(box);
                if (this.SelectedItems.Contains(item))
                {
                    box.RaiseSelectedEvent();
                }
            }

            this.container.Content = grid;
            this.StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void WhenBoxClicked(MediaItem item)
        {
            var group = item as MediaGroup;
            if (group != null)
            {
                if (this.CurrentFilter != null)
                {
                    this.parentFilters.Push(this.CurrentFilter);
                }

                this.ShowFilter(group.GetFilter());
                return;
            }

            this.SelectUnselect(item);
        }
    }
}
