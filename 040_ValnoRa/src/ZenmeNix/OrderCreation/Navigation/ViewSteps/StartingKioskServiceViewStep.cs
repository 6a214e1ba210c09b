using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.Library.Jobs;
using ValnoRa.ZenmeNix.OrderCreation.Views;
using ValnoRa.ZenmeNix.WindowsApp;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using System;
using System.Windows.Interop;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Prepares the kiosk when the service starts: it resets state, restarts the controllers, loads
    /// settings and restores files.
    /// </summary>
    internal class StartingKioskServiceViewStep : ExecuteRelayJobViewStep
    {
        public override void PassThrough()
        {
            // The cursor is hidden only for non-demo instances where ShowCursor is off; otherwise
            // it is left as it is.
            base.PassThrough();

            var isDemoInstance = ZenmeNixApp.Core.LicensedFeatures.Demo;
            var showCursor = ZenmeNixApp.Core.Settings.ShowCursor;
            if (!isDemoInstance && !showCursor)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
            }

        }

        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;
            // Reset comes first, because every property set below would otherwise be lost.
            viewState.Reset();
            viewState.SupportsTimeout = ZenmeNixApp.Core.SupportsTimeoutInNormalFlow();
            // The control panel is offered only when there is a task for it.
            viewState.SupportsControlPanel = viewState.ControlPanelViewTask != null;
            viewState.IsControlPanelOpened = false;
            viewState.VerifyOutputProfileVolume = true;
            viewState.AfterFinalMessageViewTask = viewState.NormalFlowViewTask;
            // When timeouts are supported, an exception sends the flow back into the normal flow.
            if (ZenmeNixApp.Core.SupportsTimeoutInNormalFlow())
            {
                viewState.ExceptionViewTask = viewState.NormalFlowViewTask;
            }

            ZenmeNixApp.Core.OrderUploader.Start();
            RestartShutdownControllerWithUpdatedDateTime();

            if (ZenmeNixApp.Core.SupportsDiscLockingInNormalFlow)
            {
                ZenmeNixApp.Core.DiscLock();
            }

            // The language is applied before content that uses translations is loaded.
            ViewUtils.ChangeLanguage(View, ZenmeNixApp.Core.Settings.Language, ViewNavigator.ViewState);

            UpdateProcessRenderMode();

            Logger.Info("RefreshOutputProfiles");
            DomainHelper.RefreshOutputProfiles();
            Logger.Info("RefreshOutputProfiles DONE");
            Logger.Info("VerifyOutputProfileChannels");
            OutputProfileMonitor.VerifyOutputProfileChannels();
            Logger.Info("VerifyOutputProfileChannels DONE");

            ZenmeNixApp.Core.EnqueueUpdateEventsCache();
            ZenmeNixApp.Core.CreateAndStartWiFi();
            ImportFilesToRestore();

            // Cached translations are cleared after the language changes so the new language is
            // used.
            DomainObject.ResetCachedTranslations();
            OrderLine.DefaultIndexPrintLogoFile = ZenmeNixApp.Core.GetLogoFile();

            if (ZenmeNixApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                // A short-lived XPO session builds the per-channel subfolders for each monitoring
                // folder; the inverted inches flag is passed on.
                using (var session = new DevExpress.Xpo.Session())
                {
                    new DevExpress.Xpo.XPCollection<OrderMonitoringFolder>(session).ForEach(x => x.CreateSubfoldersByChannels(!DomainHelper.ShowNameInInches));
                }
            }

            if (ZenmeNixApp.Core.SystemSettings.IsAlviVik)
            {
                DomainHelper.GetInternationalPassportPhotosOrCache(true, ZenmeNixApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
            }

            // The passport status download is only enqueued and runs in the background.
            ZenmeNixApp.Core.DefaultJobProcessor.Enqueue(new DownloadOnlinePassportStatusJob(ZenmeNixApp.Core.FileSystemEntries.OnlinePassportsStatusFile.FullName));

            ZenmeNixApp.Core.LoadUnusableGraphics();
        }

        /// <summary>
        /// Moves files from FilesToBackup onto the FileSystemEntries property named after the file
        /// plus "File"; files with no match are left in place.
        /// </summary>
        private void ImportFilesToRestore()
        {
            try
            {
                var directory = ZenmeNixRepository.Current.Directory.GetChildDirectory("FilesToBackup", false);
                if (directory.Exists)
                {
                    foreach (var file in directory.GetFiles("*"))
                    {
                        var property = ZenmeNixApp.Core.FileSystemEntries.GetType().GetProperty(file.NameWithoutExtension + "File");
                        if (property != null)
                        {
                            // The cast yields null if the property is not a FileInfoEx; the catch
                            // below only logs such a failure.
                            var destionationFile = property.GetValue(ZenmeNixApp.Core.FileSystemEntries, null) as Base.IO.FileInfoEx;
                            file.CopyTo(destionationFile.FullName, true);
                            file.SafeDelete();
                        }
                    }

                    // Any error only gets logged, so a bad restore never blocks the service start.
                    directory.SafeDelete();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Both controllers are stopped first; each restarts only if a date is configured, so
        /// clearing the setting disables it.
        /// </summary>
        private void RestartShutdownControllerWithUpdatedDateTime()
        {
            ZenmeNixApp.Core.ShutdownController.Stop();
            ZenmeNixApp.Core.RestartController.Stop();
            var shutDownDateTime = ZenmeNixApp.Core.GetShutdownDateTime();
            if (shutDownDateTime != null)
            {
                ZenmeNixApp.Core.ShutdownController.ShutdownDateTime = shutDownDateTime;
                ZenmeNixApp.Core.ShutdownController.Start();
            }

            var restartDateTime = ZenmeNixApp.Core.GetRestartDateTime();
            if (restartDateTime != null)
            {
                ZenmeNixApp.Core.RestartController.ShutdownDateTime = restartDateTime;
                ZenmeNixApp.Core.RestartController.Start();
            }
        }

        /// <summary>
        /// Hardware acceleration off forces software rendering for the whole process; the value is
        /// written only when it changes.
        /// </summary>
        private void UpdateProcessRenderMode()
        {
            var value = ZenmeNixApp.Core.Settings.EnableHardwareAcceleration ? RenderMode.Default : RenderMode.SoftwareOnly;
            if (RenderOptions.ProcessRenderMode != value)
            {
                RenderOptions.ProcessRenderMode = value;
            }
        }
    }
}
