/*
 * Provides the shared base for order preview controls: it holds the order line, one page item per
 * previewed page, and a page preparer. On load it builds the page items, shows page 0 through the
 * virtual UpdatePage, and then starts the preparer. Each PagePrepared event is matched to its page
 * item and queued through dispatcherViewManager to the virtual OnPagePrepared. On unload it stops
 * the preparer, aborts queued work, and releases content and caches. Navigation methods do nothing
 * here until a subclass overrides them, and changes to CurrentPageText raise
 * CurrentPageTextChanged.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls
{
    using ValnoRa.Base.Utils;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.WindowsApp.Components;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    public class PreviewCompositionControl : Base.Controls.ViewControl
    {
        #region Fields (5) 

        /// <summary>
        /// Localized page counter text. Setting it raises CurrentPageTextChanged through
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentPageTextProperty = DependencyProperty.Register(
            "CurrentPageText", typeof(string), typeof(PreviewCompositionControl), new UIPropertyMetadata(""));
        /// <summary>
        /// Queues the OnPagePrepared calls made from WhenPagePrepared, and pending ones are aborted
        /// on unload.
        /// </summary>
        protected readonly DispatcherViewManager dispatcherViewManager;

        protected readonly OrderLine orderLine;

        /// <summary>
        /// Holds one item per order page included in the preview, in sorted page order. It is
        /// filled on load and cleared on unload.
        /// </summary>
        protected readonly IList<OrderPageItem> pageItems = new List<OrderPageItem>();

        /// <summary>
        /// Created on each load for the order line and its loaded photos, and set to null on
        /// unload.
        /// </summary>
        protected OrderPagePreparer preparer;
        #endregion Fields 

        #region Constructors (1) 

        public PreviewCompositionControl(OrderLine orderLine)
        {
            dispatcherViewManager = new DispatcherViewManager(this);
            this.orderLine = orderLine;
        }

        #endregion Constructors 

        #region Events (1) 

        // Occurs when value of CurrentPageText had changed. 
        public event EventHandler CurrentPageTextChanged;

        #endregion Events 

        #region Properties (1) 

        public string CurrentPageText
        {
            get { return (string)GetValue(CurrentPageTextProperty); }
            set { SetValue(CurrentPageTextProperty, value); }
        }

        #endregion Properties 

        #region Methods (19) 

        // Public Methods (9) 

        public virtual int GetCurrentFlexyPage()
        {
            // The base class has no pages, so it returns 0 here and null for the current page.
            return 0;
        }

        public virtual OrderPage GetCurrentOrderPage()
        {
            return null;
        }

        public virtual void MoveToFirstPage()
        {
        }

        public virtual void MoveToLastPage()
        {
        }

        public virtual void MoveToNextPage()
        {
        }

        public virtual void MoveToPreviousPage()
        {
        }

        // Protected Methods (6) 

        protected virtual void ClearContent()
        {
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            ViewNavigator<OrderViewState> nav = NavigationUtils
                .GetViewNavigator<OrderViewState>(this, null);

            if (nav == null)
                return;

            OrderViewState orderState = nav.ViewState;

            // Only photo items from the photo loader are passed to the preparer.
            IList<MediaLoading.PhotoItem> photos = orderState.PhotoLoader.Items
                .FilterByType<MediaLoading.PhotoItem>();

            preparer = new OrderPagePreparer(orderLine, photos);
            // The handler is attached before Start so that no prepared page is missed.
            preparer.PagePrepared += WhenPagePrepared;

            // Page items must exist before the first UpdatePage, since subclasses index into them.
            this.LoadPagesItems();
            // Page 0 is shown before preparation starts, so a subclass can show a loading element
            // until that page is ready.
            this.UpdatePage(0);

            this.preparer.Start();
            this.preparer.UpdateAllPages();
        }

        protected virtual void OnPagePrepared(OrderPageItem preparedPageItem, Dictionary<string, ImageSource> images)
        {

        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == CurrentPageTextProperty)
            {
                this.OnCurrentPageTextChanged();
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            // The preparer is stopped first and queued work aborted, so no OnPagePrepared runs on
            // cleared items. Content and caches are then released and CommonUtils.CollectGC is
            // called. Failures are logged, not rethrown.
            try
            {
                this.preparer.Stop();
                this.dispatcherViewManager.AbortPendingOperations();

                this.ClearContent();

                this.preparer.PagePrepared -= this.WhenPagePrepared;
                this.preparer = null;

                foreach (OrderPageItem item in pageItems)
                    item.DeleteCache();

                this.pageItems.Clear();

                CommonUtils.CollectGC();
            }
            catch (Exception ex)
            {
                Base.Logging.LogManager.GenericLogger.Error(ex);
            }
        }

        // Private Methods (4) 

        protected virtual void UpdatePage(int pageNumber)
        {
        }

        private void LoadPagesItems()
        {
            List<OrderPage> pages = orderLine.GetSortedPages().Where(x => x.IncludeInPreview).ToList();

            // n counts positions in the filtered list, not in the full page list. With pages A, B
            // (excluded) and C, C gets the size for index 1.
            int n = 0;
            foreach (OrderPage page in pages)
            {
                var pageItem = new OrderPageItem(page, null);
                this.pageItems.Add(pageItem);

                Size size = orderLine.Product.GetPageSize(orderLine, n++);
                pageItem.ThumbnailSize = new Size(size.Width, size.Height);
            }
        }

        private void OnCurrentPageTextChanged()
        {
            // The event is raised only when it has a subscriber, through DelegateUtils.Invoke with
            // this control as sender.
            if (this.CurrentPageTextChanged != null)
                DelegateUtils.Invoke(this.CurrentPageTextChanged, new object[] { this, EventArgs.Empty });
        }

        private void WhenPagePrepared(object sender, PagePreparedEventArgs e)
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils
                .GetViewNavigator<OrderViewState>(this, null);

            if (nav == null)
                return;

            // The first page item whose Page equals the prepared OrderPage is queued, with its
            // images, to OnPagePrepared, and later matches are ignored. Events that arrive while
            // no navigator is found are dropped.
            foreach (OrderPageItem pageItem in this.pageItems)
            {
                if (pageItem.Page == e.OrderPage)
                {
                    dispatcherViewManager.BeginInvoke(() =>
                    {
                        this.OnPagePrepared(pageItem, e.Images);
                    });
                    
                    break;
                }
            }
        }

        #endregion Methods 
    }
}
