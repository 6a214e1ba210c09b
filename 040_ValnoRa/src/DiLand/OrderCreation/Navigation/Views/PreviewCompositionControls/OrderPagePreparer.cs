/*
 * Prepares order pages for preview on a worker thread. Callers queue pages under lock(this), and
 * the worker loop takes them one at a time. For each page it copies and reduces that page's
 * photos, may preload the layout images, then raises PagePrepared. Each UpdateAllPages or
 * UpdatePages call replaces whatever is still queued instead of appending to it. The map from page
 * to photos is built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Windows.Media;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls
{
    public class OrderPagePreparer : ThreadWorker
    {
        private readonly OrderLine orderLine;
        private readonly ICollection<PhotoItem> photos;
        private readonly HashSet<OrderPage> completedPages = new HashSet<OrderPage>();
        /// <summary>
        /// Shared between caller threads and the worker, so every read and write of this queue
        /// happens inside lock(this).
        /// </summary>
        private readonly Queue<OrderPage> pagesToUpdate = new Queue<OrderPage>();
        /// <summary>
        /// Looked up by page in OnInvoke to find the photos to process. It is filled once in the
        /// constructor and never rebuilt.
        /// </summary>
        private Dictionary<OrderPage, List<PhotoItem>> pages;
        public OrderPagePreparer(OrderLine orderLine, ICollection<PhotoItem> photos)
            : base(1, false)
        {
            Logger = LogManager.GetLogger(this);
            // Set before the worker runs, because the WPF ImageSource objects produced by
            // PreloadImages need an STA thread.
            ApartmentState = ApartmentState.STA;
            this.orderLine = orderLine;
            this.photos = new List<PhotoItem>(photos);
            pages = OrderPagePreparerHelper.GetImages(orderLine, photos);
        }

        private EventHandler<PagePreparedEventArgs> pagePrepared;
        /// <summary>
        /// Custom accessors update the delegate field without a lock, using a compare-and-swap
        /// retry loop.
        /// </summary>
        public event EventHandler<PagePreparedEventArgs> PagePrepared
        {
            add
            {
                EventHandler<PagePreparedEventArgs> originalValues;
                EventHandler<PagePreparedEventArgs> updatedValues;
                // If another thread changed pagePrepared between the read and the swap,
                // CompareExchange returns a different value and the combine is retried against the
                // new list.
                do
                {
                    originalValues = this.pagePrepared;
                    updatedValues = originalValues + value;
                }
                while (originalValues != Interlocked.CompareExchange(ref this.pagePrepared, updatedValues, originalValues));
            }
            remove
            {
                EventHandler<PagePreparedEventArgs> originalValues;
                EventHandler<PagePreparedEventArgs> updatedValues;
                do
                {
                    originalValues = this.pagePrepared;
                    updatedValues = originalValues - value;
                }
                while (originalValues != Interlocked.CompareExchange(ref this.pagePrepared, updatedValues, originalValues));
            }
        }

        public void UpdateAllPages()
        {
            Logger.Info("UpdateAllPages");

            lock (this)
            {
                // Pages still waiting from an earlier request are dropped, so after the current
                // page the worker follows only this latest order.
                pagesToUpdate.Clear();
                foreach (OrderPage page in orderLine.GetSortedPages())
                {
                    pagesToUpdate.Enqueue(page);
                }
            }
            Invoke();
        }

        public void UpdatePages(params OrderPage[] orderPages)
        {
            Logger.Info("UpdatePages");

            lock (this)
            {
                pagesToUpdate.Clear();
                foreach (OrderPage page in orderPages)
                {
                    pagesToUpdate.Enqueue(page);
                }
            }
            Invoke();
        }

        protected override void OnInvoke()
        {
            Logger.Info("OnInvoke");
            // Each pass takes one page from the queue under the lock, so pages queued while the
            // loop runs are still picked up. The loop exits only when the queue is empty.
            while (true)
            {
                CheckStatus();
                OrderPage page = GetNextPage();
                if (page == null)
                {
                    Logger.Info("Nessuna pagina => esce");
                    return;
                }
                foreach (PhotoItem photo in pages[page])
                {
                    Logger.Info("Photo");
                    CheckStatus();
                    // Each photo is copied only once, but its reduced file is generated on every
                    // pass.
                    if (!photo.Copied)
                    {
                        photo.Copy();
                    }
                    photo.GenerateReducedFile();
                    Logger.Info("End Photo");
                }
                Dictionary<string, System.Windows.Media.ImageSource> images = null;
                Logger.Info("Load");
                // Images are preloaded only when the order line has no composition XML. Otherwise
                // null is passed on to the handlers.
                if (string.IsNullOrEmpty(page.OrderLine.FlexyCompositionXml))
                {
                    images = OrderPageCompositionHelper.PreloadImages(page.Layout, orderLine, true, false, new System.Windows.Size(1500d, 1500d), 254, 254);
                }
                Logger.Info("End Load");
                Logger.Info("chiama OnPagePrepared");
                OnPagePrepared(page, images);
            }
        }

        private OrderPage GetNextPage()
        {
            lock (this)
            {
                // Returning null tells OnInvoke that the queue is empty.
                return pagesToUpdate.Count > 0 ? pagesToUpdate.Dequeue() : null;
            }
        }

        private void OnPagePrepared(OrderPage page, Dictionary<string, System.Windows.Media.ImageSource> images)
        {
            Logger.Info("OnPagePrepared");
            if (pagePrepared != null)
            {
                // The sender and event args are packed as an object array in the order an
                // EventHandler expects them.
                DelegateUtils.InvokeAsync(pagePrepared, new object[] { this, new PagePreparedEventArgs(page, images) });
            }
            else
            {
                Logger.Info("OnPagePrepared == null");
            }
        }
    }

    /// <summary>
    /// Carries one prepared page and its preloaded images. Images may be null, as set in OnInvoke.
    /// </summary>
    public class PagePreparedEventArgs : EventArgs
    {
        public PagePreparedEventArgs(OrderPage page, Dictionary<string, ImageSource> images)
        {
            OrderPage = page;
            Images = images;
        }

        public Dictionary<string, System.Windows.Media.ImageSource> Images { get; private set; }

        public OrderPage OrderPage { get; private set; }
    }
}
