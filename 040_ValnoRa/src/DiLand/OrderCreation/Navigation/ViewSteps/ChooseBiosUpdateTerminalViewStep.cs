/*
 * Lets the operator pick a terminal model for a BIOS update from two fixed options. Choosing
 * records the current software version in local settings, so the step hides for that version
 * afterwards. For DT-T6mini it stages Update.bat in the shared view state when the installed BIOS
 * version differs from Version.txt. The reboot step later reads that staged file to decide whether
 * it shows.
 */
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ChooseBiosUpdateTerminalViewStep : SelectOptionViewStep
    {
        /// <summary>
        /// When true, Display shows the step without checking the stored version or
        /// SupportsBiosUpdate.
        /// </summary>
        private readonly bool force;

        public ChooseBiosUpdateTerminalViewStep(bool force = false)
        {
            Title = "S_Views_BiosUpdate_Title";
            this.force = force;
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("DT-T6mini") { Icon = GetImageHelper.GetImage("Icons", "DT-T6mini.png") }, "DT-T6mini"));
            add(new Option(new ButtonContentContext("DS-Tmini") { Icon = GetImageHelper.GetImage("Icons", "DS-Tmini.png") }, "DS-Tmini"));
        }

        protected override bool Display()
        {
            if (this.force)
                return true; // Quando viene forzato, l'operatore ha chiesto di vedere il bios anche se non sussistono le condizioni standard.

            // The step hides once SelectOption has stored this application version, with the
            // comparison ignoring case.
            if (string.Equals(DiLandApp.Core.LocalSettings.BiosUpdateSoftwareVersion, DiLandApp.Core.Version, StringComparison.OrdinalIgnoreCase))
                return false;

            return DiLandApp.Core.SystemSettings.SupportsBiosUpdate;
        }

        protected override void SelectOption(object argument)
        {
            // The version is saved before the terminal is examined, so choosing DS-Tmini, which
            // stages nothing, still marks this version as handled.
            DiLandApp.Core.LocalSettings.BiosUpdateSoftwareVersion = DiLandApp.Core.Version;
            DiLandApp.Core.LocalSettings.Save();

            string terminal = argument as string;

            switch (terminal)
            {
                case "DT-T6mini":

                    var dtT6mini = DiLandApp.Core.FileSystemEntries.BIOSUpdatesDirectory.GetChildDirectory("DT-T6mini", false);
                    if (dtT6mini.Exists)
                    {
                        String biosVersion = Base.Utils.CommonUtils.GetBIOS()["SMBIOSBIOSVersion"];
                        // The trimmed installed BIOS version is compared with the trimmed text of
                        // Version.txt, read with an empty-string default. A match means no update
                        // is staged.
                        if (!String.Equals(biosVersion.Trim(), dtT6mini.GetChildFile("Version.txt").ReadAllTextOrDefault(string.Empty).Trim()))
                        {
                            var updateBatchFile = dtT6mini.GetChildFile("Update.bat");
                            if (updateBatchFile.Exists)
                            {
                                // This is set only when the batch file exists. Otherwise
                                // BiosUpdateBatchFile keeps whatever value it had.
                                ViewNavigator.ViewState.BiosUpdateBatchFile = updateBatchFile;
                            }
                        }
                    }

                    break;
            }

            // The flow advances whether or not anything was staged.
            ViewNavigator.ActivateNextView();
        }
    }
}
