/*
 * Decides at display time whether a BIOS update should run, then runs it by starting the staged
 * batch file through cmd.exe and waiting for it to end. Display stores the batch file in the
 * shared view state and OnExecute reads it back, so Display must have returned true first. The
 * stored software version stops repeats for the same version unless the step is forced. Exceptions
 * in either phase are logged and not rethrown.
 */
using System;
using System.Diagnostics;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PerformBiosUpdateViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// This bypasses only the stored-version check. SupportsBiosUpdate, the folder and the BIOS
        /// version checks still apply.
        /// </summary>
        private readonly bool force;

        public PerformBiosUpdateViewStep(bool force = false)
        {
            this.force = force;
        }

        protected override bool Display()
        {
            try
            {
                if (!DiLandApp.Core.SystemSettings.SupportsBiosUpdate)
                    return false;

                if (!this.force)
                {
                    if (string.Equals(DiLandApp.Core.LocalSettings.BiosUpdateSoftwareVersion, DiLandApp.Core.Version, StringComparison.OrdinalIgnoreCase))
                        return false;
                }

                // DetectTerminal returns only "DT-T6mini", so the switch below takes only that
                // case.
                var terminal = DetectTerminal();

                var terminalBiosUpdatesDirectory = DiLandApp.Core.FileSystemEntries.BIOSUpdatesDirectory.GetChildDirectory(terminal, false);
                if (!terminalBiosUpdatesDirectory.Exists)
                {
                    return false;
                }

                String biosVersion = CommonUtils.GetBIOS()["SMBIOSBIOSVersion"];

                switch (terminal)
                {
                    case "DT-T6mini":

                        // A matching installed version means the terminal is already up to date,
                        // so nothing is staged.
                        if (String.Equals(biosVersion.Trim(), terminalBiosUpdatesDirectory.GetChildFile("Version.txt").ReadAllTextOrDefault(string.Empty).Trim()))
                        {
                            return false;
                        }

                        // solo se sono ad una particolare versione bios (quella del 30/05/2017 circa...)
                        if (!biosVersion.Trim().StartsWith("v1.0b2".Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }

                        var updateBatchFile = terminalBiosUpdatesDirectory.GetChildFile("Update.bat");
                        if (updateBatchFile.Exists)
                        {
                            ViewNavigator.ViewState.BiosUpdateBatchFile = updateBatchFile;
                            return true;
                        }

                        // This is reached when Update.bat is missing, and the method then falls
                        // through to return false.
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Clearing the staged file keeps RebootAfterBiosUpdateViewStep hidden after a
                // failed check.
                ViewNavigator.ViewState.BiosUpdateBatchFile = null;
            }

            return false;
        }

        protected override string GetMessage()
        {
            return "S_Views_PerformBiosUpdate_Message";
        }

        protected override void OnExecute()
        {
            try
            {
                // The version is stored before the batch starts, so even a batch that fails marks
                // this version as handled.
                DiLandApp.Core.LocalSettings.BiosUpdateSoftwareVersion = DiLandApp.Core.Version;
                DiLandApp.Core.LocalSettings.Save();

                var file = ViewNavigator.ViewState.BiosUpdateBatchFile;
                ProcessStartInfo processStartInfo;
                // The "/c" switch runs the batch and closes cmd afterwards. The quotes keep a path
                // with spaces as one argument.
                processStartInfo = new ProcessStartInfo("cmd.exe", "/c \"" + file.FullName + "\"");
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;

                // The batch runs from its own folder, so relative paths inside it resolve there.
                processStartInfo.WorkingDirectory = file.Parent.FullName;

                var process = Process.Start(processStartInfo);
                // This blocks until the batch exits, so the step finishes only after the update
                // script ends.
                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private string DetectTerminal()
        {
            // Il dispositivo oggi utilizzato per lo schermo DT è DT-T6mini 
            return "DT-T6mini";
        }
    }
}
