/*
 * Collects images that a scanner drops into its own folder. At construction, the view empties the
 * order's hot folder and records which files are already in the scanner folder. While the view is
 * loaded, a one-second DispatcherTimer copies every new, unlocked scanner file into the hot folder
 * and deletes the source. It then recounts the hot folder, which updates NumberOfReceivedPhotos,
 * the preview panel and the order timeout. Confirm accepts only when at least one file is present,
 * building a DrariNooryMediaGroup over the hot folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ReceivePhotosFromScannerView : OrderViewBase, IConfirmable
    {
        public static readonly DependencyProperty NumberOfReceivedPhotosProperty =
            DependencyProperty.Register("NumberOfReceivedPhotos", typeof(int), typeof(ReceivePhotosFromScannerView), new UIPropertyMetadata(0));
        
        /// <summary>
        /// Full paths present in the scanner folder at construction. They are excluded on every
        /// tick, so files from before this view opened are never moved; the list is not updated
        /// afterwards.
        /// </summary>
        private readonly List<string> originalFiles = new List<string>();

        private readonly DirectoryInfoEx hotFolderDirectory;
        private readonly DirectoryInfoEx scannerHotFolderDirectory;
        private readonly DispatcherTimer timer;
        
        private Panel receivedImagesPanel;
        private ReceivePhotosPreviewController receivePhotosPreviewController;

        static ReceivePhotosFromScannerView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ReceivePhotosFromScannerView), new FrameworkPropertyMetadata(typeof(ReceivePhotosFromScannerView)));
        }


        public ReceivePhotosFromScannerView(string scannerHotFolder, string hotFolder)
            : base(null)
        {
            scannerHotFolderDirectory = new DirectoryInfoEx(scannerHotFolder);
            hotFolderDirectory = new DirectoryInfoEx(hotFolder);

            // Emptied so that the count covers only files received during this view.
            hotFolderDirectory.SafeDeleteContent();

            originalFiles.AddRange(scannerHotFolderDirectory.GetFiles("*").Select(x => x.FullName));

            // A DispatcherTimer fires on the UI thread, so ticks can set the dependency property
            // directly; it runs between OnLoaded and OnUnloaded.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += WhenTimerTick;
        }
        public int NumberOfReceivedPhotos
        {
            get
            {
                return (int)GetValue(NumberOfReceivedPhotosProperty);
            }
            set
            {
                SetValue(NumberOfReceivedPhotosProperty, value);
            }
        }

        public bool Confirm()
        {
            // With zero files, a message is shown and navigation is refused by returning false.
            if (NumberOfReceivedPhotos > 0)
            {
                var mediaGroupAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(false);

                ViewState.MediaGroup = new DrariNooryMediaGroup(ViewState.Order, hotFolderDirectory.FullName, mediaGroupAcceptor)
                {
                    DefaultCommandsFileSectionName = "Scanner"
                };

                return true;
            }
            else
            {
                ViewUtils.DisplayMessage(this, "S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived");

                return false;
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            receivedImagesPanel = GetTemplateChild("PART_ReceivedImagesPanel") as Panel;

            // RefreshNumberOfReceivedPhotos calls Update on this controller, so it depends on the
            // template having been applied first.
            receivePhotosPreviewController = new ReceivePhotosPreviewController(receivedImagesPanel, hotFolderDirectory);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            RefreshNumberOfReceivedPhotos();

            timer.Start();
        }


        protected override void OnUnloaded()
        {
            
            timer.Stop();
            
            base.OnUnloaded();
        }
        private void RefreshNumberOfReceivedPhotos()
        {
            var prev = NumberOfReceivedPhotos;

            // Counts every file in the hot folder, whatever its type.
            NumberOfReceivedPhotos = hotFolderDirectory.GetFiles("*").Count;

            // The ancestor order view's timeout is restarted only when the count changes. For
            // example, going from 2 to 3 files restarts it, while an unchanged 3 lets it keep
            // running.
            if (NumberOfReceivedPhotos != prev)
            {
                var orderView = WindowsUtils.FindAncestor<IOrderView>(this);
                if (orderView != null)
                {
                    orderView.StopTimeout();
                    orderView.StartTimeout();
                }
            }

            receivePhotosPreviewController.Update();
        }
        private void WhenTimerTick(Object sender, EventArgs e)
        {
            var newFilesList = scannerHotFolderDirectory.GetFiles("*").Select(x => x.FullName);
            // A set difference on full path strings, which also drops duplicates.
            IEnumerable<String> allNew = newFilesList.Except(originalFiles);
            
            foreach (var newFile in allNew)
            {
                // A locked file is left where it is. It still lies outside originalFiles, so the
                // next tick tries it again.
                if (!FileUtils.IsFileLocked(newFile))
                {
                    File.Copy(newFile, hotFolderDirectory.GetUniqueChildFile(Path.GetFileName(newFile)).FullName, true);
                    // Removing the source after copying keeps it out of the next tick's list of
                    // new files.
                    FileUtils.SafeDeleteFile(newFile);
                }
            }


            
            RefreshNumberOfReceivedPhotos();
        }
    }
}
