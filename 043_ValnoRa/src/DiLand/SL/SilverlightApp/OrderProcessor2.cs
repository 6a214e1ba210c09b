/*
 * Turns pending orders into print-ready JPEG files in their order directories. A first pass
 * renders each missing simple print and rewrites demo prints with a watermark on the dispatcher. A
 * second step, also on the dispatcher, collects preparation jobs for user images on composition
 * pages that have no output yet, and a thread-pool task runs them. Render passes on the dispatcher
 * then repeat until no prepared image is missing. The worker thread waits on events that only the
 * dispatcher callbacks set. `lock (this)` keeps simple-print rendering and image preparation from
 * running at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using System.IO;
using System.Windows.Threading;
using ValnoRa.Base.SL;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public class OrderProcessor2
    {
        /// <summary>
        /// Holds one image preparation: a source path, a destination path, the correction commands,
        /// the larger page dimension as a size limit, and a rotation angle.
        /// </summary>
        private class FlexyImagePreparationJob
        {
            public FlexyImagePreparationJob(string source, string destination, ICollection<ImageCommand> commands, int maxSize, int angle)
            {
                this.Source = source;
                this.Destination = destination;
                // ToList copies the commands into a new list, so later changes to the caller's
                // collection do not change the job.
                this.Commands = commands.ToList();
                this.Angle = angle;
                this.MaxSize = maxSize;
            }

            public int Angle { get; private set; }

            public List<ImageCommand> Commands { get; private set; }

            public string Destination { get; private set; }

            public int MaxSize { get; private set; }

            public string Source { get; private set; }
        }

        /// <summary>
        /// Drawn on every output file of a demo order; non-demo compositions pass null instead.
        /// </summary>
        public static readonly string Watermark = "Printed by" + Environment.NewLine + "photobook+"; 

        public OrderProcessor2()
        {
        }

        /// <summary>
        /// Runs synchronously and blocks the caller on events set by dispatcher callbacks. On the
        /// dispatcher thread itself, each wait would last until its timeout.
        /// </summary>
        public void Run()
        {
            this.OnInvoke();
        }

        protected void OnInvoke()
        {
            try
            {
                var settings = DiLandApp.Core;

                // The returned order identifiers name subdirectories of the orders directory and
                // are reused by every later step.
                var ordersToPrepare = settings.ProcessingOrderManager.GetOrdersToPropare();
                if (ordersToPrepare.Count == 0)
                {
                    return;
                }
                foreach (var order in ordersToPrepare)
                {
                    var file = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(order).GetChildFile("Order.xml");
                    var so = new StoredObject<Order>(file.FullName);
                    var orderDomain = so.Object;
                    // PreparePhotosAfterLoad is called before GetSimplePrints, while the
                    // composition steps below call PrepareAfterLoad instead.
                    orderDomain.PreparePhotosAfterLoad();
                    var dir = orderDomain.Directory;
                    foreach (var simple in orderDomain.GetSimplePrints())
                    {
                        // Output is named after the print Id, so a print whose JPEG already exists
                        // is skipped on later runs.
                        var thisFile = dir.GetChildFile(simple.Id + ".jpg");
                        if (!thisFile.Exists)
                        {
                            // Shares the lock with image preparation, so a simple print never
                            // renders while a user image is being prepared.
                            lock (this)
                            {

                                simple.RenderToFile(thisFile.FullName);
                                if (orderDomain.IsDemo && thisFile.Exists)
                                {
                                    System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
                                    // The demo rewrite is queued without waiting, so the worker
                                    // can move on before the watermark has been applied.
                                    dispatcher.InvokeAsync(() =>
                                    {
                                        try
                                        {
                                            var bi = ValnoRa.Base.Imaging.ImagingUtils.GetBitmapImage(thisFile.FullName);
                                            Image image = new Image()
                                            {
                                                Source = bi,
                                                Width = bi.PixelWidth,
                                                Height = bi.PixelHeight
                                            };
                                            // Overwrites the rendered file in place at quality 100
                                            // with the watermarked image, at its own pixel size.
                                            WindowsUtils.SaveToFileWithWatermark(image, 96, 96, thisFile.FullName, OrderProcessor2.Watermark, 100);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.ToString()); 
                                        }
                                    });
                                }
                            }
                        }
                    }
                }

                // Set once jobs are collected. If collection throws, the event is never set and
                // the wait below lasts the full minute.
                ManualResetEvent jobsPreparedDoneEvent = new ManualResetEvent(false);
                List<FlexyImagePreparationJob> jobs = new List<FlexyImagePreparationJob>();

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        foreach (var orderId in ordersToPrepare)
                        {
                            var file = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(orderId).GetChildFile("Order.xml");
                            var so = new StoredObject<Order>(file.FullName);
                            var orderDomain = so.Object;
                            orderDomain.PrepareAfterLoad();
                            var dir = orderDomain.Directory;
                            foreach (var compositionItem in orderDomain.GetCompositions())
                            {
                                var compositionDir = dir.GetChildDirectory(compositionItem.CompositionOrderItemId);
                                var pageIndex = 0;
                                foreach (var page in compositionItem.Composition.Pages)
                                {
                                    // For a 1800x1200 page the limit is 1800; the preparation
                                    // receives it as MaxSize.
                                    var maxSize = Math.Max(page.Width, page.Height);
                                    pageIndex++;
                                    // Pages are numbered from 1 with four digits, so the first
                                    // page is 0001.jpg. Pages already rendered queue no
                                    // preparation.
                                    var thisFile = compositionDir.GetChildFile(pageIndex.ToString("0000") + ".jpg");
                                    if (!thisFile.Exists)
                                    {
                                        foreach (var fi in page.Items.OfType<FlexyImage>())
                                        {
                                            if (fi.ImageSource == FlexyImageSource.UserImage)
                                            {
                                                // ImageRefId is a path relative to the orders
                                                // directory. The original is read from "-F.jpg", and
                                                // two outputs are made from it with the same
                                                // commands, rotation and size: "-PREP.jpg" and
                                                // "-UR.jpg".
                                                var imageRefFullPath = Path.Combine(DiLandRepository.Current.OrdersDirectory.FullName, fi.ImageRefId);
                                                var orginalPath = imageRefFullPath + "-F.jpg";
                                                var preparedPath = imageRefFullPath + "-PREP.jpg";
                                                var userResizedPath = imageRefFullPath + "-UR.jpg";
                                                // Only missing outputs are queued, so a rerun after
                                                // a partial failure prepares only what is still
                                                // absent.
                                                if (!File.Exists(preparedPath))
                                                {
                                                    jobs.Add(new FlexyImagePreparationJob(orginalPath, preparedPath, fi.Commands, maxSize, fi.Rotation));
                                                }
                                                if (!File.Exists(userResizedPath))
                                                {
                                                    jobs.Add(new FlexyImagePreparationJob(orginalPath, userResizedPath, fi.Commands, maxSize, fi.Rotation));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        jobsPreparedDoneEvent.Set();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                });
                jobsPreparedDoneEvent.WaitOne(TimeSpan.FromMinutes(1));

                // Preparation runs on the thread pool and is not awaited. The render passes below
                // detect completion by polling for the -PREP files instead. A failed job is shown
                // and the next one still runs.
                var preparation = Task.Factory.StartNew(() =>
                {
                    foreach (var job in jobs)
                    {
                        try
                        {
                            // Builds the correction from the job's commands, rotation and size
                            // limit.
                            var prep = new ImageCorrection() { Commands = job.Commands, Angle = job.Angle, MaxSize = job.MaxSize };
                            lock (this)
                            {
                                LeadtoolsImagingUtils.PrepareImage(job.Source, job.Destination, prep);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are shown on the dispatcher because the loop runs on a pool
                            // thread.
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                MessageBox.Show(ex.ToString());
                            });
                        }
                    }
                });

                ManualResetEvent allCompositionDoneEvent = new ManualResetEvent(false);
                // Each pass renders every page whose images are prepared. Passes repeat about
                // every three seconds until one finds no -PREP file missing, or one that began after
                // preparation ended still finds one missing (its job failed): the order then stays
                // for a later run.
                while (true)
                {
                    // Captured before the pass is queued. If preparation ends while a pass is
                    // running, that pass does not count as the final one, and another pass
                    // follows.
                    var preparationEnded = preparation.IsCompleted;
                    ManualResetEvent thisSessionDoneEvent = new ManualResetEvent(false);
                    // Starts true and is cleared only inside the dispatcher pass. It is read after
                    // the wait below.
                    var allDone = true;
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {


                            foreach (var orderId in ordersToPrepare)
                            {
                                var file = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(orderId).GetChildFile("Order.xml");
                                var so = new StoredObject<Order>(file.FullName);
                                var orderDomain = so.Object;
                                orderDomain.PrepareAfterLoad();
                                try
                                {
                                    var rootDir = orderDomain.Directory;
                                    foreach (var item in orderDomain.GetCompositions())
                                    {
                                        var dir = rootDir.GetChildDirectory(item.CompositionOrderItemId);
                                        var product = item.Product;
                                        // When set, this function maps the composition to output
                                        // pages. Each output page places one or more composition
                                        // pages, referenced by 1-based Index.
                                        if (product.OutPagesDependencyFunc != null)
                                        {
                                            var pageIndex = 0;
                                            // Declared per composition item and never reset. Once
                                            // one page lacks a prepared image, the pass stops at
                                            // that page.
                                            var allpageRendered = true;
                                            foreach (var page in product.OutPagesDependencyFunc.Invoke(item.Composition, product))
                                            {
                                                pageIndex++;
                                                var thisFile = dir.GetChildFile(pageIndex.ToString("0000") + ".jpg");
                                                if (!thisFile.Exists)
                                                {
                                                    foreach (var renderPage in page.RenderPageRefs)
                                                    {
                                                        // RenderPageRefs indexes are 1-based, so Index 1
                                                        // reads Pages[0].
                                                        var compositionPage = item.Composition.Pages[renderPage.Index - 1];
                                                        var images = compositionPage.Items.OfType<FlexyImage>();
                                                        foreach (var fi in images)
                                                        {
                                                            if (fi.ImageSource == FlexyImageSource.UserImage)
                                                            {
                                                                var imageRefFullPath = Path.Combine(DiLandRepository.Current.OrdersDirectory.FullName, fi.ImageRefId);
                                                                var preparedPath = imageRefFullPath + "-PREP.jpg";
                                                                if (!File.Exists(preparedPath))
                                                                {
                                                                    allDone = false;
                                                                    allpageRendered = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // An output page is rendered only when every user
                                                    // image on every referenced composition page has its
                                                    // -PREP file.
                                                    if (allpageRendered)
                                                    {
                                                        // The canvas uses the product's output size. Each
                                                        // referenced page is rendered at the product size
                                                        // minus the page margins: a Width of 2000 with
                                                        // 50-pixel left and right margins gives 1900.
                                                        var canvas = new Canvas();
                                                        canvas.Width = item.Product.OutputWidth;
                                                        canvas.Height = item.Product.OutputHeight;
                                                        canvas.Background = System.Windows.Media.Brushes.White;
                                                        canvas.VerticalAlignment = VerticalAlignment.Center;
                                                        canvas.HorizontalAlignment = HorizontalAlignment.Center;
                                                        var finalCanvas = canvas;
                                                        foreach (var renderPage in page.RenderPageRefs)
                                                        {
                                                            var compositionPage = item.Composition.Pages[renderPage.Index - 1];
                                                            var element = compositionPage.RenderToPreviewElement(new Size(item.Product.Width - page.MarginLeftPixel - page.MarginRightPixel, item.Product.Height - page.MarginTopPixel - page.MarginBottomPixel));
                                                            Canvas.SetLeft(element, renderPage.XOffset);
                                                            Canvas.SetTop(element, renderPage.YOffset);
                                                            finalCanvas.Children.Add(element);
                                                        }
                                                        // Additional elements are added after the pages, so
                                                        // they are drawn on top of them.
                                                        foreach (var e in page.AdditionalElements)
                                                        {
                                                            finalCanvas.Children.Add(e);
                                                        }
                                                        // Saved at quality 90, with the watermark only for
                                                        // demo orders.
                                                        WindowsUtils.SaveToFileWithWatermark(finalCanvas, 96, 96, thisFile.FullName, (orderDomain.IsDemo) ? Watermark : null, 90);
                                                    }
                                                }
                                                // Leaves the whole dispatcher callback, not just
                                                // this item. Later items and orders, the removal
                                                // check and the completion event are skipped for
                                                // this pass; allDone is false, so the loop polls
                                                // again.
                                                if (!allpageRendered)
                                                {
                                                    thisSessionDoneEvent.Set();
                                                    return;
                                                }
                                            }
                                            // A duplex product with an odd number of composition
                                            // pages gets one blank white page at the next index.
                                            // After five output pages, that is 0006.jpg.
                                            if (item.Product.IsDuplex && item.Composition.Pages.Count % 2 != 0)
                                            {
                                                pageIndex++;
                                                var thisFile = dir.GetChildFile(pageIndex.ToString("0000") + ".jpg");
                                                if (!thisFile.Exists)
                                                {
                                                    var canvas = new Canvas();
                                                    canvas.Width = item.Product.OutputWidth;
                                                    canvas.Height = item.Product.OutputHeight;
                                                    canvas.Background = System.Windows.Media.Brushes.White;
                                                    WindowsUtils.SaveToFileWithWatermark(canvas, 96, 96, thisFile.FullName, (orderDomain.IsDemo) ? Watermark : null, 90);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a dependency function, each composition page
                                            // becomes one output file rendered at the product's
                                            // Width and Height.
                                            var pageIndex = 0;
                                            var allpageRendered = true;
                                            foreach (var page in item.Composition.Pages)
                                            {
                                                pageIndex++;
                                                var thisFile = dir.GetChildFile(pageIndex.ToString("0000") + ".jpg");
                                                if (!thisFile.Exists)
                                                {
                                                    var images = page.Items.OfType<FlexyImage>();
                                                    foreach (var fi in images)
                                                    {
                                                        if (fi.ImageSource == FlexyImageSource.UserImage)
                                                        {
                                                            var imageRefFullPath = Path.Combine(DiLandRepository.Current.OrdersDirectory.FullName, fi.ImageRefId);
                                                            var preparedPath = imageRefFullPath + "-PREP.jpg";
                                                            if (!File.Exists(preparedPath))
                                                            {
                                                                allDone = false;
                                                                allpageRendered = false;
                                                            }
                                                        }
                                                    }
                                                    if (allpageRendered)
                                                    {
                                                        // Renders at 96 DPI and quality 90, watermarked only
                                                        // for demo orders.
                                                        page.RenderToFile(thisFile.FullName, new Size(item.Product.Width, item.Product.Height), 96, 96, 90, (orderDomain.IsDemo) ? Watermark : null);
                                                    }
                                                }
                                                // Same early exit as the dependency branch: the pass
                                                // ends here and is retried about three seconds
                                                // later.
                                                if (!allpageRendered)
                                                {
                                                    thisSessionDoneEvent.Set();
                                                    return;
                                                }
                                            }
                                            if (item.Product.IsDuplex && item.Composition.Pages.Count % 2 != 0)
                                            {
                                                pageIndex++;
                                                var thisFile = dir.GetChildFile(pageIndex.ToString("0000") + ".jpg");
                                                if (!thisFile.Exists)
                                                {
                                                    var canvas = new Canvas();
                                                    // This blank page uses the product's Width and
                                                    // Height, whereas the dependency branch uses its
                                                    // output size.
                                                    canvas.Width = item.Product.Width;
                                                    canvas.Height = item.Product.Height;
                                                    canvas.Background = System.Windows.Media.Brushes.White;
                                                    WindowsUtils.SaveToFileWithWatermark(canvas, 96, 96, thisFile.FullName, (orderDomain.IsDemo) ? Watermark : null, 90);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The error is stored on the order and saved to Order.xml, so
                                    // it persists after the pass. The order then still goes
                                    // through the removal check.
                                    MessageBox.Show(ex.ToString());
                                    orderDomain.Error = ex.ToString();
                                    orderDomain.Save();
                                }
                                // An order leaves the processing list only when the file of every
                                // one of its jobs exists. Otherwise it is picked up again on a
                                // later run.
                                if (orderDomain.GetJobs().All(x => File.Exists(x.FileName)))
                                {
                                    settings.ProcessingOrderManager.RemoveOrder(orderDomain.DirectoryName);
                                }
                            }
                            // Reached only when no pass exited early. allDone is then still true,
                            // because no page was missing a prepared image.
                            if (allDone)
                            {
                                allCompositionDoneEvent.Set();
                            }
                            // If the pass throws before this line, the event is never set and the
                            // worker waits up to ten minutes.
                            thisSessionDoneEvent.Set();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }

                    });
                    // The short sleeps around the forced collection come after each pass, before
                    // the loop decides whether to continue.
                    thisSessionDoneEvent.WaitOne(TimeSpan.FromMinutes(10));
                    Thread.Sleep(100);
                    CommonUtils.CollectGC();
                    Thread.Sleep(100);
                    // Breaks once a pass found every prepared image present. If the pass did not
                    // reach the point where it clears allDone within the wait, allDone is still
                    // true and the loop breaks as well.
                    if (allDone)
                    {
                        break;
                    }
                    // Preparation had already finished before this pass began, and images are
                    // still missing. Returning leaves those orders in the list for the next run.
                    if (preparationEnded)
                    {
                        return;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                }
                // After a complete pass the event is already set and this returns at once.
                // Otherwise it waits up to thirty minutes.
                allCompositionDoneEvent.WaitOne(TimeSpan.FromMinutes(30));
            }
            catch (Exception ex)
            {
                // Any failure on the worker thread is shown on the dispatcher and ends this run.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show(ex.ToString());
                });
            }
        }
    }
}
