/*
 * Exports the order currently held in the navigator's view state into a new dated "*.order" folder
 * on removable media or in a chosen directory. The folder receives copies of photos, cliparts,
 * backgrounds and fonts, plus a PhotoBookPlusD.xml order description. A target is picked in one of
 * two ways: a two-second timer polls the server's USB root paths and exports to the first root not
 * seen before, or the user picks a folder through selectDirManager. Both paths end in Export on
 * the UI thread, which hides the wait indicator and moves the navigator to the next view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.ZenmeNix.Flexy;
using System.Xml.Linq;
using ValnoRa.Base.Imaging;
using System.Windows.Threading;
using ValnoRa.Base.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class ExportOrderView : UserControl
    {
        /// <summary>
        /// Opens the folder picker and raises Selected or Discarded; each ChooseDir call shows the
        /// wait indicator, and both events hide it again.
        /// </summary>
        private readonly SelectDirManager selectDirManager = new SelectDirManager();
        /// <summary>
        /// Drives USB polling; each tick stops it, and it is restarted only when a poll finds no
        /// new root and the view is still loaded.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// USB roots treated as already present, so only a drive that appears after they were
        /// recorded triggers an export; read and rewritten by both the Loaded task and the timer
        /// task.
        /// </summary>
        private List<string> escludedRoots = new List<string>();

        /// <summary>
        /// Wires load and unload handlers and the picker events once, for the lifetime of the
        /// control.
        /// </summary>
        public ExportOrderView()
        {
            this.InitializeComponent();
            this.Unloaded += new RoutedEventHandler(this.ExportOrderView_Unloaded);
            this.Loaded += new RoutedEventHandler(this.ExportOrderView_Loaded);

            this.selectDirManager.Selected += new EventHandler<SelectedDirEventArgs>(this.selectDirManager_Selected);
            this.selectDirManager.Discarded += new EventHandler(this.selectDirManager_Discarded);

        }

        /// <summary>
        /// Records the currently mounted USB roots first so drives already inserted are ignored,
        /// then starts polling.
        /// </summary>
        void ExportOrderView_Loaded(object sender, RoutedEventArgs e)
        {

            // The server query runs off the UI thread under the shared print lock; the timer is
            // started only after the excluded list is filled.
            Task.Factory.StartNew(delegate
                                      {
                                          lock (DiLandApp.Core.PrintSyncObject)
                                          {
                                              escludedRoots =
                                                  new List<string>(DiLandApp.Core.Server.GetUsbRootPaths()); 
                                          }

                                          // Back on the UI thread the view may already be
                                          // unloaded, so the timer starts only if IsLoaded is
                                          // still true.
                                          Dispatcher.InvokeAsync(delegate
                                                                     {
                                                                         if (IsLoaded)
                                                                             timer.Start();
                                                                     });

                                      });
            // Removing the handler before adding it keeps a single subscription when the view is
            // loaded more than once.
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick -= new EventHandler(timer_Tick);
            timer.Tick += new EventHandler(timer_Tick);

        }

        /// <summary>
        /// Polls for a new USB root on a worker thread, then acts on the result on the UI thread
        /// through the continuation's synchronization context.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps ticks from overlapping while the poll and any export are
            // running.
            timer.Stop();

            Task.Factory.StartNew(
                () =>
                    {

                        IEnumerable<string> roots;
                        lock (DiLandApp.Core.PrintSyncObject)
                        {
                             roots = DiLandApp.Core.Server.GetUsbRootPaths();
                        }
                        // Returns the first root not in the excluded list; for example, with
                        // excluded {E:} and current roots {E:, F:} the result is F:.
                        foreach (var r in roots)
                        {
                            if (!escludedRoots.Contains(r))
                            {
                                // Shows the wait indicator synchronously on the UI thread before
                                // the worker pauses 400 ms and returns the new root.
                                DiLandApp.Core.RunSyncUI( ()=> ViewUtils.DisplayWait(this));
                                System.Threading.Thread.Sleep(400);
                                return r;
                            } 
                        }
                            // With no new root, the excluded list becomes the current set, so a
                            // drive that was removed and later reinserted counts as new on a later
                            // tick.
                            escludedRoots.Clear();
                            escludedRoots.AddRange(roots); 
                        return null;
                    }).ContinueWith(parent =>
                        {
                            var result = parent.Result;
                            // Null means nothing new was found, so polling resumes only while the
                            // view is loaded.
                            if (result == null)
                            {
                                if (IsLoaded)
                                    timer.Start();
                            }
                            else
                            {
                                try
                                {
                                    ViewUtils.DisplayWait(this);
                                    // After a USB export the timer is left stopped; any exception
                                    // from Export, including a failed file copy, is shown in a
                                    // message box, and the wait indicator is hidden either way.
                                    timer.Stop();
                                    Export(result);
                                }
                                catch (Exception err)
                                {
                                    MessageBox.Show(err.ToString());
                                }
                                finally
                                {
                                    ViewUtils.HideWait(this);
                                }
                            }

                        }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Ends the picker session and stops polling so no tick fires after the view is gone.
        /// </summary>
        void ExportOrderView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.selectDirManager.End();
            timer.Stop();

        }


        /// <summary>
        /// The picker was closed without a choice, so only the wait indicator shown by ChooseDir is
        /// removed, on the dispatcher.
        /// </summary>
        void selectDirManager_Discarded(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(() => ViewUtils.HideWait(this));
        }

        /// <summary>
        /// Runs the export on the dispatcher with the selected directory, reporting errors in a
        /// message box and always hiding the wait indicator.
        /// </summary>
        void selectDirManager_Selected(object sender, SelectedDirEventArgs e)
        {
            this.Dispatcher.InvokeAsync(delegate
            {
                try
                {
                    this.Export(e.SelectedDirectory);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    ViewUtils.HideWait(this);
                }
            });
        }

        /// <summary>
        /// Shows the wait indicator before opening the picker; Selected or Discarded hides it.
        /// </summary>
        private void ChooseDir(object sender, RoutedEventArgs e)
        {
            ViewUtils.DisplayWait(this);
            this.selectDirManager.Open("ExportOrder", null, null);
        }

        /// <summary>
        /// Writes the export folder for the navigator's current order under dir; every file copy
        /// and the XML write run synchronously, and any IO failure propagates to the caller.
        /// </summary>
        private void Export(string dir)
        {
            var navigator = ViewUtils.GetNavigator(this);
            var order = navigator.ViewState.Order;
            // Prepares the order object before its compositions and photos are read.
            order.PrepareAfterLoad();

            // The folder name is the current date as yyyy-MM-dd, the order name and the order
            // number joined by hyphens.
            var folderName = string.Format("{0}-{1}-{2}", DateTime.Today.ToString("yyyy-MM-dd"), order.Name, order.OrderNumber);
            var newFolder = new DirectoryInfoEx(dir, true).GetChildDirectory(folderName + ".order", false);
            int ctr = 1;
            // Avoids overwriting an earlier export: if "name.order" exists, "name_1.order",
            // "name_2.order" and so on are tried until a free name is found.
            while (newFolder.Exists)
            {
                newFolder =
                    new DirectoryInfoEx(dir, true).GetChildDirectory(folderName + "_" + (ctr++) + ".order", false);
            }
            // Require is called on the chosen folder before the subfolders and files below are
            // written into it.
            newFolder.Require();

            // Fonts, cliparts and backgrounds go to their own subfolders, while user photos are
            // written directly into the order folder.
            var newBackgroundFolder = newFolder.GetChildDirectory("Background", true);
            var newClipartsFolder = newFolder.GetChildDirectory("Clipart", true);
            var newFontsFolder = newFolder.GetChildDirectory("Font", true);

            // Source folder of the order's photos, holding the "-R.jpg" and "-F.jpg" variants read
            // below.
            var photosFolder = order.Directory;

            XElement lines = new XElement("Lines");

            // Each composition becomes one OrderLine element; its pages are scanned for every file
            // the composition refers to.
            foreach (var ord in order.GetCompositions())
            {
                var compoFolder = photosFolder.GetChildDirectory(ord.CompositionOrderItemId);
                
                int pageCtr = 0;
                foreach (var page in ord.Composition.Pages)
                {
                    pageCtr++;
                    
                    // Copy fonts
                    var allTextsInPage = page.Items.OfType<FlexyText>();
                    // Copies a text item's font only when a matching .ttf exists in the embedded
                    // fonts directory; other fonts are skipped without error.
                    foreach (var text in allTextsInPage)
                    {
                        var fontName = text.FontFamily.Source;
                        var srcPath =
                            DiLandRepository.Current.EmbeddedFontsDirectory.GetChildFile(fontName + ".ttf");
                        if (srcPath.Exists)
                        {
                            var dstPath = Path.Combine(newFontsFolder.FullName, fontName + ".ttf");
                            // Files shared by several pages or compositions are copied once; the
                            // existence check skips later copies.
                            if (!File.Exists(dstPath))
                                File.Copy(srcPath.FullName, dstPath, true);
                        }
                    }

                    var allImagesInPage = page.Items.OfType<FlexyImage>();

                    foreach (var image in allImagesInPage)
                    {
                        // Two files are exported for each user image: the "-R.jpg" source becomes
                        // "O_name.jpg" and the "-F.jpg" source becomes "name.jpg", with no check
                        // that either source exists.
                        if (image.ImageSource ==  FlexyImageSource.UserImage)
                        {
                            var imageFileName = Path.GetFileNameWithoutExtension(image.ImageRefId);

                            var srcPath1 = Path.Combine(photosFolder.FullName, imageFileName + "-R.jpg");
                            var dstPath1 = Path.Combine(newFolder.FullName, "O_" + imageFileName + ".jpg");
                            if (!File.Exists(dstPath1))
                                File.Copy(srcPath1, dstPath1, true);

                            srcPath1 = Path.Combine(photosFolder.FullName, imageFileName + "-F.jpg");
                            dstPath1 = Path.Combine(newFolder.FullName, imageFileName + ".jpg");
                            if (!File.Exists(dstPath1))
                                File.Copy(srcPath1, dstPath1, true);
                        }
                        else if (image.ImageSource == FlexyImageSource.Clipart)
                        {
                            // Cliparts are looked up as PNG files by the reference id's file name,
                            // without extension, in the repository's clipart directory.
                            var imageFileName = Path.GetFileNameWithoutExtension(image.ImageRefId);

                            var srcPath = Path.Combine(DiLandRepository.Current.ClipartsDirectory.FullName, imageFileName + ".png");
                            var dstPath = Path.Combine(newClipartsFolder.FullName, imageFileName + ".png");
                            if (!File.Exists(dstPath))
                                File.Copy(srcPath, dstPath, true);
                        }

                    }

                    // Page backgrounds are handled like page images; other background types add no
                    // files.
                    if (page.Background is FlexyImage)
                    {
                        var bg = page.Background as FlexyImage;
                        var imageFileName = Path.GetFileNameWithoutExtension(bg.ImageRefId);

                        // Library backgrounds are copied only if the JPG exists in the
                        // repository's backgrounds directory.
                        if (bg.ImageSource == FlexyImageSource.FlexyBackground)
                        {
                            var srcPath =
                                Path.Combine(DiLandRepository.Current.BackgroundsDirectory.FullName, imageFileName + ".jpg");
                            if (File.Exists(srcPath))
                            {
                                var dstPath = Path.Combine(newBackgroundFolder.FullName, imageFileName + ".jpg");
                                if (!File.Exists(dstPath))
                                    File.Copy(srcPath, dstPath, true);
                            }
                        }
                        else if (bg.ImageSource == FlexyImageSource.UserImage)
                        {
                            // A user photo used as background gets the same "O_" and plain-name
                            // pair of copies as a user image on a page.
                            var srcPath1 = Path.Combine(photosFolder.FullName, imageFileName + "-R.jpg");
                            var dstPath1 = Path.Combine(newFolder.FullName, "O_" + imageFileName + ".jpg");
                            if (!File.Exists(dstPath1))
                                File.Copy(srcPath1, dstPath1, true);

                            srcPath1 = Path.Combine(photosFolder.FullName, imageFileName + "-F.jpg");
                            dstPath1 = Path.Combine(newFolder.FullName, imageFileName + ".jpg");
                            if (!File.Exists(dstPath1))
                                File.Copy(srcPath1, dstPath1, true);
                        }
                    }

                    
                   
                }
                // insert in xml
                XElement imgs = new XElement("Images");
                // The Images element carries ImportStrategy="Replace" and collects one entry per
                // usable photo of this composition.
                imgs.SetAttributeConvertedValue("ImportStrategy", "Replace");

                var order1 = new XElement("OrderLine", imgs);

                order1.SetAttributeConvertedValue("Sys_Oid", ord.CompositionOrderItemId);
                order1.SetAttributeConvertedValue("Sys_Type",  "ValnoRa.ZenmeNix.Library.Domain.OrderLine");
                
                order1.SetAttributeConvertedValue("AdditionalUnitPrice", 0);
                
                order1.SetAttributeConvertedValue("CalendarMonth", ord.CalendarMonth);
                order1.SetAttributeConvertedValue("CalendarRegion", ord.CalendarRegion);
                order1.SetAttributeConvertedValue("CalendarYear", ord.CalendarYear);
                
                order1.SetAttributeConvertedValue("FixFee", 0);
                // Removes the order's directory name plus "/" from the composition XML wherever it
                // occurs, so image references no longer carry that folder prefix.
                order1.SetAttributeConvertedValue("FlexyCompositionXml", ord.CompositionAsXml.Replace(order.DirectoryName + "/", string.Empty));
                order1.SetAttributeConvertedValue("IsUsingDefaultPrintProduct", false);
                
                order1.SetAttributeConvertedValue("LanrenexFlexyGraphicID", 0);
                order1.SetAttributeConvertedValue("LanrenexFlexyThemeID", 0);
                order1.SetAttributeConvertedValue("LanrenexGraphicID", 0);
                order1.SetAttributeConvertedValue("LanrenexThemeID", 0);
                
                order1.SetAttributeConvertedValue("PaperType", ord.PaperType);
                order1.SetAttributeConvertedValue("Price", 0);
                order1.SetAttributeConvertedValue("ProductCulture", ord.ProductCulture);
                order1.SetAttributeConvertedValue("Quantity", ord.Quantity);
                order1.SetAttributeConvertedValue("QuickBookNumberOfPages", ord.NumberOfPages);
                
                order1.SetAttributeConvertedValue("SpecialType", "Normal");
                
                var sProduct = ord.Product.InternalName;
                var iProduct = ord.Product.DiLandType;


                order1.SetAttributeConvertedValue("Sys_Product_Name", sProduct);
                order1.SetAttributeConvertedValue("Sys_Product_Type", iProduct) ;
                order1.SetAttributeConvertedValue("Sys_Product_OutputProfileName", "Ixvono");
                order1.SetAttributeConvertedValue("Sys_Product_OutputProfileChannelName", ord.Product.DefaultChannelName);

                order1.SetAttributeConvertedValue("PhotoBookTitle", ord.PhotoBookTitle);

                // Only photos belonging to this composition and not marked Error are listed.
                var photos = order.Photos.Where(x => x.CompositionOrderItemId == ord.CompositionOrderItemId && !x.Error);

                foreach (var photo in photos)
                {
                    var imageFileName = 
                        Path.GetFileNameWithoutExtension(photo.FlexyImageRefId);
                    
                    var img = new XElement("OrderImageOrderLineImage");
                    img.SetAttributeConvertedValue("Sys_Oid", imageFileName);
                    img.SetAttributeConvertedValue("Sys_Type", "ValnoRa.ZenmeNix.Library.Domain.OrderImageOrderLineImage");

                    img.SetAttributeConvertedValue("FileName", imageFileName + ".jpg");
                    img.SetAttributeConvertedValue("OriginalFileName", photo.Name);
                    
                    img.SetAttributeConvertedValue("Angle", photo.Angle);
                    img.SetAttributeConvertedValue("ApplyCrop", photo.ApplyCrop);

                    img.SetAttributeConvertedValue("Commands", ImageCommandUtils.ConvertCommandsToString(photo.Commands));
                    img.SetAttributeConvertedValue("CommandsForPreview", string.Empty);

                    // The crop rectangle values are cast to int, which truncates toward zero, e.g.
                    // a width of 812.9 is written as 812.
                    img.SetAttributeConvertedValue("CropHeight", (int)photo.CropRect.Height);
                    img.SetAttributeConvertedValue("CropWidth", (int)photo.CropRect.Width);
                    img.SetAttributeConvertedValue("CropX", (int)photo.CropRect.X);
                    img.SetAttributeConvertedValue("CropY", (int)photo.CropRect.Y);
                    
                    // DateTaken uses a fixed invariant-culture pattern, so the text does not
                    // depend on the machine's regional settings.
                    img.SetAttributeConvertedValue("DateTaken", photo.DateTaken.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                    img.SetAttributeConvertedValue("FineRotationAngle", 0);
                    img.SetAttributeConvertedValue("FlexyImageRefId", imageFileName);
                    img.SetAttributeConvertedValue("Height", photo.PixelHeight);
                    
                    img.SetAttributeConvertedValue("IsDefaultCropChanged", false);
                    img.SetAttributeConvertedValue("Position", photo.Position);
                    img.SetAttributeConvertedValue("Quantity", photo.Quantity);

                    img.SetAttributeConvertedValue("Texts", string.Empty);
                    img.SetAttributeConvertedValue("Width", photo.PixelWidth);

                    imgs.Add(img);
                }
                lines.Add(order1);
             
                }

            // The root Order element wraps all OrderLine elements together with the order's id,
            // number and end-user name, which defaults to empty when null.
            var orderOut = new XElement("Order", lines);
            orderOut.SetAttributeConvertedValue("Sys_GlobalUniqueId", order.OrderId);
            orderOut.SetAttributeConvertedValue("Number", order.OrderNumber);
            orderOut.SetAttributeConvertedValue("EndUserName", order.Name ?? string.Empty);
            orderOut.SetAttributeConvertedValue("EndUserPhone", string.Empty);
            orderOut.SetAttributeConvertedValue("EndUserRoomNumber", string.Empty);


            orderOut.SetAttributeConvertedValue("Sys_SoftwareType", "MAC");
            orderOut.SetAttributeConvertedValue("Sys_SoftwareVersion", DiLandApp.Core.Version);

            orderOut.SetAttributeConvertedValue("Notes", string.Empty);

            var xd = new XDocument(orderOut);

            // The whole document is written as indented text to PhotoBookPlusD.xml inside the new
            // folder.
            File.WriteAllText(newFolder.GetChildFile("PhotoBookPlusD.xml").FullName, xd.ToString(SaveOptions.None));

            // Advances the navigator only after the XML has been written; an earlier exception
            // skips this step.
            ViewUtils.HideWait(this);
            navigator.ActivateNextView();


        }

        /// <summary>
        /// Wraps a list copy of the commands in an ImageCorrection and returns that object's string
        /// form of them.
        /// </summary>
        private string GetCommandsAsXml(ICollection<ImageCommand> commands)
        {
            var ic = new ImageCorrection();
            ic.Commands = commands.ToList();
            return ic.GetStringCommands();
        }
    }
}
