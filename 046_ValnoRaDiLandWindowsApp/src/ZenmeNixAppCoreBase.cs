/*
 * Holds startup and background helpers of the app core. It carries e-mail receipt fields,
 * refreshes the printer registry on queue activity and builds splash screens and windows. It also
 * wakes synchronizers, the photo downloader and automatic-system updates, and queues low-priority
 * jobs at startup. These methods use the core's synchronizer, job processor and settings members
 * and keep no state of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Workers;

using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Jobs;

using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.DiLand.WindowsApp.Windows;

using ValnoRa.DiLand.WindowsApp.SplashScreens;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.AutomaticaSystems;

namespace ValnoRa.DiLand.WindowsApp
{
    public abstract partial class DiLandAppCoreBase : AppCoreBase
    {
        #region nested classes

        /// <summary>
        /// Holds the address, display name, subject and body of a receipt message, with no
        /// validation.
        /// </summary>
        public class SendReceiptByEmailArgs
        {
            public string Body { get; set; }
            public string DisplayName { get; set; }
            public string Subject { get; set; }
            public string To { get; set; }
        }

        #endregion

        #region EasyPrintQueue

        #region Event handlers

        /// <summary>
        /// Re-reads the printer registry on each printing event, so that registry follows the
        /// queue's activity.
        /// </summary>
        private void WhenPrinterQueuePrinting(object sender, EventArgs e)
        {
            RefreshPrinterQueuePrinterRegistry();
        }

        #endregion Event handlers

        #endregion EasyPrintQueue

        #region CreateInitAppSplashScreen

        /// <summary>
        /// Takes the image name from SystemSettings.SplashScreen and resolves it under /Images/ as
        /// a resource of the executing assembly. The default variant below uses a fixed image
        /// instead.
        /// </summary>
        private SplashScreen CreateCustomInitAppSplashScreen()
        {
            return new SplashScreen(Assembly.GetExecutingAssembly(), @"/Images/" + this.SystemSettings.SplashScreen);
        }

        private static SplashScreen CreateDefaultInitAppSplashScreen() 
        {
            return new SplashScreen(Assembly.GetExecutingAssembly(), @"/Images/SnapLab.png");
        }

        private static Window CreateExceptionAppWindow()
        {
            return new MainWindow();
        }

        private static Window CreateQualaNexAppSplashScreenCornerWindow()
        {
            return new QualanexSplashScreenWindow();
        }

        #endregion CreateInitAppSplashScreen

        #region AppWorkers

        /// <summary>
        /// The false and true arguments choose between an ordinary and a one-time wake-up of the
        /// same local output-profile synchronizer. The toolbar callback below makes the same
        /// one-time call.
        /// </summary>
        private void WakeUpLocalUsersSynchronizer()
        {
            OutputProfileLocalSynchronizer.WakeUp(false);
        }

        private void WakeUpLocalUsersSynchronizerJustOnce()
        {
            OutputProfileLocalSynchronizer.WakeUp(true);
        }

        private void WakeUpStartupEmailPhotoSourceDownloader()
        {
            // Skips the wake-up unless WakeUpEmailPhotoSourceDownloader is set.
            if (this.WakeUpEmailPhotoSourceDownloader)
                this.EmailPhotoSourceDownloader.WakeUp();
        }

        private void WakeUpAutomaticSystemsWatchDogRefresher()
        {
            AutomaticaSystemsInterface.RefreshWatchDog();
        }

        /// <summary>
        /// Sends one count per main IXVONO printer, in the order GetPrinters returns them. With no
        /// printers, an empty array is still sent.
        /// </summary>
        private void WakeUpRemainingPrints()
        {
            IList<IxvonoPrinter> ixvonoPrinters = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
            // Two printers with 120 and 0 prints left give [120, 0].
            int[] remainingPrints = ixvonoPrinters.Select(x => x.RemainingPrints).ToArray();
            AutomaticaSystemsInterface.UpdateRemainingPrints(remainingPrints);
        }

        #endregion AppWorkers

        #region Toolbar buttons callbacks

        private void WakeUpProductsSynchronizerJustOnce()
        {
            OutputProfileLocalSynchronizer.WakeUp(true);
        }

        #endregion Toolbar buttons callbacks

        /// <summary>
        /// Enqueues the repository purge before the photo reload, which RelayJob wraps as a plain
        /// method call.
        /// </summary>
        private void EnqueueLowPriorityStartupTasks()
        {
            // Purge repository
            LowPriorityJobProcessor.Enqueue(
                new PurgeMultiVersionRepositoryDirectoriesJob(DiLandRepository.Current)
                );

            LowPriorityJobProcessor.Enqueue(
                new RelayJob(PhotoLoader.ReloadAllPhotos));
        }
    }
}
