/*
 * Exports the current order to a folder by running ExportPhotobookPlusDOrdersJob. The folder comes
 * either from a folder dialog opened by command, or from a dialog that opens by itself at the root
 * of a removable drive found by a check that runs once per second. Both routes end in
 * ConfirmDirectory. It stops the check, runs the job in a job window, and moves to the next view
 * on success or shows the exception message on failure. The scheduler starts in the constructor
 * and stops on unload.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ExportPhotoBookPlusDOrderView: OrderViewBase
    {
        static ExportPhotoBookPlusDOrderView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExportPhotoBookPlusDOrderView), new FrameworkPropertyMetadata(typeof(ExportPhotoBookPlusDOrderView)));
        }

        public ExportPhotoBookPlusDOrderView()
            : base(null)
        {
            // Polling starts when the view is constructed, not when it is loaded. Only OnUnloaded
            // and ConfirmDirectory stop it.
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(() => this.VerifyRemovableDevice()));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.backgroundImage = this.GetTemplateChild("PART_Image") as Image;
        }
        protected override void OnLoaded()
        {

            base.OnLoaded();

            if (this.backgroundImage != null)
            {
                var image = GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
                this.backgroundImage.Source = image;
                // Limiting the control to the image's own size keeps the background picture from
                // being stretched beyond it.
                this.backgroundImage.MaxWidth = image.Width;
                this.backgroundImage.MaxHeight = image.Height;
            }
        }
        protected override void OnUnloaded()
        {
            this.scheduler.Stop();
            base.OnUnloaded();
        }
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("SelectDirectory", () => this.SelectDirectory());
        }

        /// <summary>
        /// Inicia el JOB de exportación con la ruta seleccionada
        /// </summary>
        private void ConfirmDirectory(string directory)
        {
            // Polling is stopped before the job runs, so no drive dialog can open during or after
            // the export.
            this.scheduler.Stop();
            if (directory != null)
            {
                var generateOrderHtmlJob = new ExportPhotobookPlusDOrdersJob(new List<Order>() { ViewState.Order }, directory);
                var jobExecution = ExecuteJobWindow.ExecuteJobEx(this, generateOrderHtmlJob, false);
                // When the job neither succeeds nor throws, the view stays where it is and shows
                // no message.
                if (jobExecution.Succedeed)
                {
                    ViewNavigator.ActivateNextView();
                }
                else if (jobExecution.ThrownException != null)
                {
                    ViewUtils.ShowMessage(this, jobExecution.ThrownException.Message, MessageBoxButton.OK, result => {});
                }
            }
        }
        /// <summary>
        /// Abre el dialogo de selección de carpeta
        /// </summary>
        /// <param name="initialDirectory">Carpeta inicial del diálogo</param>
        private void SelectDirectory(string initialDirectory = null)
        {
            // This flag is never set back to true. After the first dialog of either kind, drives
            // are no longer detected automatically.
            this.isVerifyRemovableDeviceActive = false;
            // The dialog's remembered folder is used only for manual selection. A dialog opened
            // for a drive starts at that drive's root instead.
            string memoryKey = string.IsNullOrEmpty(initialDirectory) ? "ExportPhotoBookPlusDOrderDirectory" : null;
            var directory = DialogUtils.SelectDirectory(memoryKey, initialDirectory);
            if (directory != null)
            {
                this.ConfirmDirectory(directory.FullName);
            }
        }

        /// <summary>
        /// Busca un dispositivo extraíble que no sea la llave hardware y, si lo encuentra, abre el dialogo para seleccionar una carpeta dentro del dispositivo.
        /// </summary>
        private void VerifyRemovableDevice()
        {
            if (this.isVerifyRemovableDeviceActive)
            {
                // Only the first ready removable drive that is not the hardware key opens a
                // dialog. The break stops the search there.
                foreach (var drive in IOUtils.GetReadyDrives(DriveType.Removable))
                {
                    if (!HardwareKeyUtils.IsHardwareKey(drive))
                    {
                        // The dialog is marshalled to the UI thread through the Dispatcher.
                        this.Dispatcher.Invoke(new Action(() => this.SelectDirectory(drive.RootDirectory.FullName)));
                        break;
                    }
                }
            }
        }

        private readonly JobScheduler scheduler = new JobScheduler();
        private bool isVerifyRemovableDeviceActive = true;
        private Image backgroundImage;
    }
}
