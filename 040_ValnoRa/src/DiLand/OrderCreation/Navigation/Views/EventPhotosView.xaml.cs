using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class EventPhotosView
    {
        private readonly int interval;
        private readonly int slideshowMonitorId;
        private readonly DispatcherTimer timer;
        private readonly EventPhotosViewMode viewMode;

        /// <summary>
        /// "*" is the slideshow code when the parameterless constructor is used.
        /// </summary>
        private readonly string slideshowCode = "*";

        private bool isDataLoaded;
        private int lastSlideshowPage = -1;

        public EventPhotosView()
        {
            InitializeComponent();

            Unloaded += EventPhotosView_Unloaded;
            // Photos are reloaded every five minutes in addition to the import notifications; the
            // timer starts in the constructor, stops on unload and starts again on load.
            timer = new DispatcherTimer {Interval = TimeSpan.FromMinutes(5)};
            timer.Tick += timer_Tick;
            timer.Start();
        }

        public EventPhotosView(EventPhotosViewMode viewMode, int slideshowMonitorId, int rows, int columns, int interval, string slideshowCode)
            : this()
        {
            this.viewMode = viewMode;
            this.slideshowMonitorId = slideshowMonitorId;
            this.interval = interval;

            this.slideshowCode = slideshowCode;

            PhotoListControl.Rows = rows;
            PhotoListControl.Columns = columns;
        }

        private void EventPhotosView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            UpdateNewPhotos(false);
        }

        /// <summary>
        /// Updates all the photos for the EventPhotosView.
        /// This functionality will wait for a period of time while retrying.
        /// </summary>
        /// <param name="resetCurrentPage">Should we reset current page to the first page?</param>
        private void UpdateNewPhotos(bool resetCurrentPage)
        {
            var navigator = this.GetViewNavigator<OrderViewState>();

            if (navigator != null)
            {
                // The lock covers only queuing the work item, not the background loop itself, so
                // two refreshes can still run at the same time.
                lock (this)
                {
                    ThreadPool.QueueUserWorkItem(state =>
                                                     {
                                                         // Up to five attempts one second apart: each attempt
                                                         // pushes the current list to the control, and
                                                         // retrying stops early once every photo has its tiny
                                                         // image on disk. At worst about five seconds pass
                                                         // and the control is refreshed five times.
                                                         for (int i = 0; i < 5; i++)
                                                         {
                                                             // A new unit of work on each attempt so each query
                                                             // sees freshly imported photos.
                                                             var uow = new UnitOfWork();
                                                             var context = new EventPhotoContext(uow);

                                                             ICollection<OrderableEventPhoto> photos = context.GetSlideshowPhotos(slideshowCode);

                                                             bool allFilesExists = photos.All(photo =>
                                                                                         {
                                                                                             var imageFile = photo.TinyImageFile;
                                                                                             return imageFile != null && imageFile.Exists;
                                                                                         });

                                                             // The control may only be touched on the UI thread;
                                                             // the call is queued without waiting, so the loop
                                                             // may sleep before the control updates.
                                                             Dispatcher.BeginInvoke(new Action(() =>
                                                                                                   {
                                                                                                       try
                                                                                                       {
                                                                                                           // Add photos to control.
                                                                                                           PhotoListControl.AddPhotos(photos.ToList());

                                                                                                           if (resetCurrentPage)
                                                                                                           {
                                                                                                               PhotoListControl.ChangePageTo(0);
                                                                                                           }
                                                                                                           else
                                                                                                           {
                                                                                                               // Changing to the current page redraws it with the
                                                                                                               // new list while keeping the visitor's position.
                                                                                                               PhotoListControl.ChangePageTo(PhotoListControl.CurrentPage);
                                                                                                           }
                                                                                                       }
                                                                                                       catch (Exception)
                                                                                                       {
                                                                                                       }
                                                                                                   }));

                                                             if (allFilesExists)
                                                             {
                                                                 break;
                                                             }
                                                             // Waits for thumbnails still being written by the
                                                             // import before querying again.
                                                             Thread.Sleep(1000);
                                                         }
                                                     });
                }
            }
        }

        private void UpdateSlideshow()
        {
            try
            {
                if (viewMode == EventPhotosViewMode.Slideshow)
                {
                    // The page is derived from the wall clock, not a counter, so every monitor
                    // computes the same schedule with no coordination.
                    TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
                    var slideDelay = TimeSpan.FromSeconds(interval);
                    var slideDelayInSeconds = (int) slideDelay.TotalSeconds;

                    // Prevent division by zero.
                    if (slideDelayInSeconds > 0)
                    {
                        // The monitor id offsets the page so neighbouring screens show different
                        // pages at the same moment. Example: interval 10, 12:00:35 gives 43235/10
                        // = 4323; monitor 2 gets 4325, and with 6 pages shows page 4325 % 6 = 5
                        // while monitor 0 shows 3.
                        int page = ((int) timeOfDay.TotalSeconds)/slideDelayInSeconds + slideshowMonitorId;
                        // No pages means nothing to show, and it also avoids a modulo by zero.
                        if (PhotoListControl.PageCount > 0)
                        {
                            int pageThatThisScreenShouldDisplay = page%PhotoListControl.PageCount;

                            // The page is only changed when the slot moves on, so frequent
                            // notifications do not redraw the same page.
                            if (lastSlideshowPage != pageThatThisScreenShouldDisplay)
                            {
                                lastSlideshowPage = pageThatThisScreenShouldDisplay;
                                PhotoListControl.ChangePageTo(pageThatThisScreenShouldDisplay);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
            var navigator = this.GetViewNavigator<OrderViewState>();

            if (navigator != null)
            {
                // The data is loaded on the first load only; the handlers, which unloading removes,
                // are attached on every load.
                if (!isDataLoaded) // We want to load the data only once.
                {
                    UpdateNewPhotos(true);
                }

                DiLandApp.Core.SlideshowUpdateNotified += WhenSlideshowUpdateNotified;
                DiLandApp.Core.OutputProfileLocalSynchronizer.NewFilesImported += WhenOutputProfileLocalSynchronizerNewFilesImported;
                // The same handler serves both import sources, and both reload without
                // resetting the page.
                DiLandApp.Core.NewFilesImported += WhenOutputProfileLocalSynchronizerNewFilesImported;

                isDataLoaded = true;
            }
        }

        private void WhenOutputProfileLocalSynchronizerNewFilesImported(object sender, EventArgs e)
        {
            UpdateNewPhotos(false);
        }

        private void WhenSlideshowUpdateNotified(object sender, EventArgs e)
        {
            UpdateSlideshow();
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            DiLandApp.Core.SlideshowUpdateNotified -= WhenSlideshowUpdateNotified;
            DiLandApp.Core.OutputProfileLocalSynchronizer.NewFilesImported -= WhenOutputProfileLocalSynchronizerNewFilesImported;
            DiLandApp.Core.NewFilesImported -= WhenOutputProfileLocalSynchronizerNewFilesImported;
        }
    }
}
