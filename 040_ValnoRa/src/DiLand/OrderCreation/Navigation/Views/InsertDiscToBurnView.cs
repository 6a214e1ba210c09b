/*
 * Shows the step that asks the user to insert a disc to burn, with a numbered prompt and a picture
 * that suits the configured disc reader. Loading the view marks the order so the disc is closed at
 * the end, and ejects the tray. Confirm hands the disc checks to a thread-pool thread, which sends
 * UI work back through the Dispatcher. If the disc is present, writable and has room, the volume
 * folder for the current disc becomes the pending burn job and the next view opens. Otherwise the
 * tray is ejected and a localized message is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.Services.Burning;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class InsertDiscToBurnView : OrderViewBase, IConfirmable
    {
        /// <summary>
        /// Set on the UI thread only after a burn job is prepared, and read under the lock, so a
        /// further confirmation after success does nothing.
        /// </summary>
        private bool confirmed;
        /// <summary>
        /// Makes overlapping confirm requests run their disc checks one at a time instead of in
        /// parallel.
        /// </summary>
        private object asyncConfirmSyncObject = new object();

        private TextBlock messageTextBlock;
        private Image image;

        static InsertDiscToBurnView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InsertDiscToBurnView), new FrameworkPropertyMetadata(typeof(InsertDiscToBurnView)));
        }

        public InsertDiscToBurnView()
            : base(null)
        {
        }

        /// <summary>
        /// Returning false stops the navigator from moving on at once; AsyncConfirm later calls
        /// ActivateNextView itself when the checks pass.
        /// </summary>
        public bool Confirm()
        {
            ThreadPool.QueueUserWorkItem(state => AsyncConfirm());
            return false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The casts throw if a part has another type, and both fields are used by OnLoaded.
            this.messageTextBlock = (TextBlock)GetTemplateChild("PART_MessageTextBlock");
            this.image = (Image)GetTemplateChild("PART_Image");
        }

        protected override void OnAfterLoaded()
        {
            base.OnAfterLoaded();
            this.ViewNavigator.ViewState.SafeCloseDiscAtEnd = true;

            DiLandApp.Core.DiscEject();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // CurrentDisc is zero-based: index 0 gives the plain prompt, while index 1 gives the
            // prompt numbered 2.
            int currentDiscNumber = this.ViewNavigator.ViewState.CurrentDisc + 1;
            if (currentDiscNumber > 1)
            {
                this.messageTextBlock.Text = LocManager.GetString("S_Views_InsertDiscToBurn_InsertTheDiscN", currentDiscNumber.ToString());
            }
            else
            {
                this.messageTextBlock.Text = LocManager.GetString("S_Views_InsertDiscToBurn_InsertTheDisc");
            }

            // Classic and HorizontalSlotInWithTray share the same disc picture, and each slot-in
            // model has its own.
            BitmapSource image = null;

            if (DiLandApp.Core.Settings.DiscReaderModel == DiscReaderModel.Classic)
                image = GetImageHelper.GetImage("Backgrounds", "Disc.png", false);
            else if (DiLandApp.Core.Settings.DiscReaderModel == DiscReaderModel.VerticalSlotIn)
                image = GetImageHelper.GetImage("Backgrounds", "SlotInVerticalDisc.png", false);
            else if (DiLandApp.Core.Settings.DiscReaderModel == DiscReaderModel.HorizontalSlotIn)
                image = GetImageHelper.GetImage("Backgrounds", "SlotInHorizontalDisc.png", false);
            else if (DiLandApp.Core.Settings.DiscReaderModel == DiscReaderModel.HorizontalSlotInWithTray)
                image = GetImageHelper.GetImage("Backgrounds", "Disc.png", false);

            this.image.Source = image;
            // Caps the control at the bitmap's own size so the picture is not scaled up.
            this.image.MaxWidth = image.Width;
            this.image.MaxHeight = image.Height;
        }

        private void AsyncConfirm()
        {
            lock (this.asyncConfirmSyncObject)
            {
                if (!this.confirmed)
                {
                    // Invoke blocks until the wait display is shown, before the slower disc work
                    // starts.
                    this.Dispatcher.Invoke((Action)(() => this.FindAncestor<IOrderView>().DisplayWait()));

                    DiLandApp.Core.DiscSafeClose();
                    Thread.Sleep(250); // bisogna dare tempo alla finestra per compare in primo piano

                    string errorMessage = null;
                    // The checks run in order, and the first one that fails chooses the message
                    // resource key.
                    Burner burner = DiLandApp.Core.GetBurner();
                    if (!burner.IsDiscInserted())
                    {
                        errorMessage = "S_Views_InsertDiscToBurn_DiscIsNotInserted";
                    }
                    else if (!burner.IsDiscWriteable())
                    {
                        errorMessage = "S_Views_InsertDiscToBurn_DiscIsNotWriteable";
                    }
                    else
                    {
                        OrderViewState viewState = this.ViewNavigator.ViewState;

                        // Each subfolder of the burn directory is one disc's volume, picked by
                        // CurrentDisc in the order GetDirectories returns them; index 0 takes the
                        // first folder.
                        List<DirectoryInfoEx> volumes = viewState.Order.BurnDirectory.GetDirectories().ToList();
                        DirectoryInfoEx volumeToBurn = volumes[viewState.CurrentDisc];

                        double volumeLength = volumeToBurn.GetLength(FileSystemLengthUnit.MegaBytes);
                        double freeSpace = burner.GetFreeSpaceInMegaBytes();
                        // Both sizes are in megabytes; for example, a 700.5 MB volume fails on a
                        // disc with 700 MB free.
                        if (volumeLength > freeSpace)
                        {
                            errorMessage = "S_Views_InsertDiscToBurn_FreeSpaceError";
                        }
                        else
                        {
                            BurnJob burnJob = burner.CreateBurnJob(volumeToBurn.Name, DiLandApp.Core.Settings.VerifyBurnOperations);
                            // The folder's contents are added rather than the folder itself, so
                            // the disc root holds what the volume folder holds.
                            foreach (DirectoryInfoEx dir in volumeToBurn.GetDirectories())
                            {
                                burnJob.AddFileOrDirectory(dir.FullName);
                            }
                            foreach (FileInfoEx file in volumeToBurn.GetFiles())
                            {
                                burnJob.AddFileOrDirectory(file.FullName);
                            }
                            // The job is only stored here for later use; it is not started.
                            viewState.PendingBurnJob = burnJob;
                        }
                    }

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // On failure the tray is ejected and confirmed stays false, so the user
                        // can change the disc and confirm again.
                        if (!String.IsNullOrEmpty(errorMessage))
                        {
                            DiLandApp.Core.DiscEject();
                            this.FindAncestor<IOrderView>().HideWait();
                            ViewUtils.DisplayMessage(this, errorMessage);
                        }
                        else
                        {
                            this.confirmed = true;
                            this.ViewNavigator.ActivateNextView();
                        }
                    }));
                }
            }
        }
    }
}
