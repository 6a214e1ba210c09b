/*
 * Waits for the user to pick the folder to import event photos from, either by command or by
 * inserting a removable drive. A scheduler started in the constructor checks the ready removable
 * drives every second. It opens the folder dialog at the first drive that is not a hardware key.
 * The chosen path is stored in the view state and the navigator moves on; the scheduler is stopped
 * on confirm and on unload.
 */
using System;
using System.IO;
using System.Windows;

using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp.Utils;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SelectSourceToImportEventPhotosView : OrderViewBase
    {
        static SelectSourceToImportEventPhotosView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectSourceToImportEventPhotosView), new FrameworkPropertyMetadata(typeof(SelectSourceToImportEventPhotosView)));
        }

        private readonly JobScheduler scheduler = new JobScheduler();
        private Boolean isVerifyRemovableDeviceActive = true;

        public SelectSourceToImportEventPhotosView() : base()
        {
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(this.VerifyRemovableDevice));
        }

        Image backgroundImage;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            backgroundImage = this.GetTemplateChild("PART_Image") as Image;

        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (backgroundImage != null)
            {
                var image = GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
                backgroundImage.Source = image;
                // Capping the size at the image's own dimensions keeps it from being scaled up.
                backgroundImage.MaxWidth = image.Width;
                backgroundImage.MaxHeight = image.Height;

            }
        }


        protected override void OnUnloaded()
        {
            scheduler.Stop();
            base.OnUnloaded();
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("SelectDirectory", () => this.SelectDirectory());
        }

        private void ConfirmDirectory(String directory)
        {
            scheduler.Stop();
            this.ViewNavigator.ViewState.ImportEventPhotosParams.SourceDirectory = directory;
            this.ViewNavigator.ViewState.RequiresCancelConfirmation = true;
            this.ViewNavigator.ActivateNextView();
        }

        private void SelectDirectory(String initialDirectory = null)
        {
            // Once any dialog has been opened, automatic drive detection stays off even if the
            // dialog is cancelled, so the same drive does not reopen it every second.
            isVerifyRemovableDeviceActive = false;
            // The stored default key is used only for the manual command; for a detected drive,
            // null is passed and the drive root becomes the starting folder.
            var defaultDirectoryKey = String.IsNullOrEmpty(initialDirectory) ? "DirectoryToImportEventPhotos" : null;
            var directoryName = DialogUtils.SelectDirectory(defaultDirectoryKey, initialDirectory);
            if (directoryName != null)
            {
                this.ConfirmDirectory(directoryName.FullName);
            }
        }

        private void VerifyRemovableDevice()
        {
            if (isVerifyRemovableDeviceActive)
            {
                foreach (var drive in IOUtils.GetReadyDrives(DriveType.Removable))
                {
                    if (!HardwareKeyUtils.IsHardwareKey(drive))
                    {
                        // Dispatcher.Invoke runs the dialog on the view's UI thread, whichever
                        // thread the scheduled job is called on.
                        this.Dispatcher.Invoke(new Action(() => this.SelectDirectory(drive.RootDirectory.FullName)));
                        break;

                    }
                }
            }
        }
    }
}
