/*
 * Prepares the preview images for an order line's pages one at a time on a worker and reports each
 * finished page through the PagePrepared event. Callers fill a queue guarded by lock(this) through
 * UpdateAllPages or UpdatePages and then call Invoke. OnInvoke drains that queue, makes sure each
 * page's photos are copied locally, and preloads the images for the page layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
	public class OrderPagePreparer
		: ThreadWorker
	{
		private readonly PhotoLoader loader;
		private readonly OrderLine orderLine;
		private readonly ICollection<PhotoItem> photos;
		/// <summary>
		/// Built once in the constructor. It maps each page to the photos its layout references,
		/// and OnInvoke reads it to know which photos to copy.
		/// </summary>
		private Dictionary<OrderPage, List<PhotoItem>> pages;
		public event EventHandler<PagePreparedEventArgs> PagePrepared;
		private readonly HashSet<OrderPage> completedPages =
			new HashSet<OrderPage>();
		/// <summary>
		/// Holds the pages still waiting. Caller threads and the worker both use it, so every
		/// access is inside lock(this).
		/// </summary>
		private Queue<OrderPage> pagesToUpdate =
			new Queue<OrderPage>();

		public OrderPagePreparer(
		                         OrderLine orderLine,
		                         ICollection<PhotoItem> photos,
		                         PhotoLoader loader)
			: base(1, false)
		{
			this.Logger = LogManager.GetLogger(this);
			// WPF image objects must be created on a single-threaded apartment thread, so the
			// worker runs as STA.
			this.ApartmentState = System.Threading.ApartmentState.STA;
			this.orderLine = orderLine;
			// The preparer keeps its own copy of the list, so later changes to the caller's
			// collection do not reach it.
			this.photos = new List<PhotoItem>(photos);
			this.loader = loader;
			pages = PagePrepHelper.GetImages(orderLine, photos);
		}

		public void UpdateAllPages()
		{
			this.Logger.Info("UpdateAllPages");
			lock (this)
			{
				// Clearing first makes a new request replace any pages still waiting from an
				// earlier one instead of adding to them.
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
			this.Logger.Info("UpdatePages");
			lock (this)
			{
				// If no pages are passed, the queue ends up empty, and the worker finds nothing to
				// do and returns.
				pagesToUpdate.Clear();
				foreach (OrderPage orderPage in orderPages)
				{
					pagesToUpdate.Enqueue(orderPage);
				}
			}
			Invoke();
		}

		protected override void OnInvoke()
		{
			this.Logger.Info("OnInvoke");
			// preparo una pagina alla volta
			while (true)
			{
				this.CheckStatus();
				// Each pass takes the next page under the lock, so pages queued while this loop
				// runs are picked up. A null result ends the run.
				OrderPage orderPage = GetNextPage();
				if (orderPage == null)
				{
					this.Logger.Info("Nessuna pagina => esce");
					// ho preparato tutte le pagine in modo sincrono
					//   => esco dal metodo
					return;
				}
				// prima di generare l'immagine di anteprima me ne assicuro in locale
				foreach (PhotoItem photo in pages[orderPage])
				{
					this.CheckStatus();
					// Copy runs only for photos whose Copied flag is false, so later runs skip
					// photos that are already local.
					if (photo.Copied == false)
						photo.Copy();
				}
				Dictionary<string, ImageSource> images = null;
				// The returned map, keyed by string, is what PagePrepared delivers to its
				// handlers.
				images = OrderPageCompositionHelper.PreloadImages(orderPage.Layout, orderLine, true, false, new Size(1000, 1000), 160, 160);
				
				this.Logger.Info("chiama OnPagePrepared");
				OnPagePrepared(orderPage, images);
			}
		}

		private OrderPage GetNextPage()
		{
			lock (this)
			{
				return pagesToUpdate.Count > 0
					? pagesToUpdate.Dequeue()
					: null;
			}
		}

		private void OnPagePrepared(
			OrderPage page,
			Dictionary<string, ImageSource> images)
		{
			this.Logger.Info("OnPagePrepared");
			// With no subscribers, the prepared images are discarded and only a log line is
			// written.
			if (PagePrepared != null)
			{
				DelegateUtils.InvokeAsync(PagePrepared,
				                          this,
				                          new PagePreparedEventArgs(page, images));
			}
			else
			{
				this.Logger.Info("OnPagePrepared == null");
			}
		}
	}
}
