using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Text;
using ValnoRa.Base.Types;
using ValnoRa.Base.UI;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Workers;

using ValnoRa.ZenmeNix.Interfaces;
using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.Library.Domain.ZenmeNixCommon;
using ValnoRa.ZenmeNix.Library.Domain.Locations;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles.Epson;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles.Primera;
using ValnoRa.ZenmeNix.Library.Jobs;
using ValnoRa.ZenmeNix.WindowsApp.ScheduledTasks;
using KSS.Interface;

using ValnoRa.ZenmeNix.Library.Database.Xpo;
using ValnoRa.ZenmeNix.Library.Encryption;
using ValnoRa.ZenmeNix.Library.Helpers;
using ValnoRa.ZenmeNix.Library.Jobs.SynchronizeWithRemoteInstanceAndPartner.RetryOptions;
using ValnoRa.ZenmeNix.Library.SnapLab;
using ValnoRa.ZenmeNix.Barcode.Reader;
using ValnoRa.ZenmeNix.WindowsApp.Windows;

using ValnoRa.ZenmeNix.WindowsApp.SplashScreens;
using ValnoRa.ZenmeNix.Library.Domain.ZenmeNixCommon.EmailSettings;
using ValnoRa.Base.Encryption;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Library.AutomaticaSystems;

namespace ValnoRa.ZenmeNix.WindowsApp
{
    public abstract partial class ZenmeNixAppCoreBase : AppCoreBase 
    {
        #region nested classes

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
        /// Handler for the print queue's printing notification; it only triggers a refresh of the
        /// printer registry.
        /// </summary>
        private void WhenPrinterQueuePrinting(object sender, EventArgs e)
        {
            RefreshPrinterQueuePrinterRegistry();
        }

        #endregion Event handlers

        #endregion EasyPrintQueue

        #region CreateInitAppSplashScreen

        /// <summary>
        /// The image name comes from SystemSettings.SplashScreen and is looked up under /Images/
        /// among this assembly's resources. The image must be built into the assembly; a file
        /// copied next to the executable is not found.
        /// </summary>
        private SplashScreen CreateCustomInitAppSplashScreen()
        {
            return new SplashScreen(Assembly.GetExecutingAssembly(), @"/Images/" + this.SystemSettings.SplashScreen);
        }

        /// <summary>
        /// Fallback splash screen with a fixed image name. It is static because it reads no
        /// settings.
        /// </summary>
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
        /// Wakes the synchronizer with false. The JustOnce variants below pass true to the same
        /// synchronizer.
        /// </summary>
        private void WakeUpLocalUsersSynchronizer()
        {
            OutputProfileLocalSynchronizer.WakeUp(false);
        }

        private void WakeUpLocalUsersSynchronizerJustOnce()
        {
            OutputProfileLocalSynchronizer.WakeUp(true);
        }

        /// <summary>
        /// Does nothing unless WakeUpEmailPhotoSourceDownloader is set.
        /// </summary>
        private void WakeUpStartupEmailPhotoSourceDownloader()
        {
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
            IList<IxvonoPrinter> ixvonoPrinters = IxvonoHelper.GetPrinters(IxvonoPrinterType.Main);
            int[] remainingPrints = ixvonoPrinters.Select(x => x.RemainingPrints).ToArray();
            AutomaticaSystemsInterface.UpdateRemainingPrints(remainingPrints);
        }

        #endregion AppWorkers

        #region Toolbar buttons callbacks

        /// <summary>
        /// Makes exactly the same call as WakeUpLocalUsersSynchronizerJustOnce, so both buttons
        /// wake the same synchronizer.
        /// </summary>
        private void WakeUpProductsSynchronizerJustOnce()
        {
            OutputProfileLocalSynchronizer.WakeUp(true);
        }

        #endregion Toolbar buttons callbacks

        /// <summary>
        /// Both jobs go to the low-priority processor: the repository purge first, then the photo
        /// reload.
        /// </summary>
        private void EnqueueLowPriorityStartupTasks()
        {
            // Purge repository
            LowPriorityJobProcessor.Enqueue(
                new PurgeMultiVersionRepositoryDirectoriesJob(ZenmeNixRepository.Current)
                );

            LowPriorityJobProcessor.Enqueue(
                new RelayJob(PhotoLoader.ReloadAllPhotos));
        }
    }
}
