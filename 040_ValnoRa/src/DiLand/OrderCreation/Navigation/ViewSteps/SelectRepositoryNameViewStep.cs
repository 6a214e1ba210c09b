/*
 * Lets the operator choose a configuration by picking one of the subdirectories of the
 * configurations directory, each shown as a button titled with its name.
 */
using System;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectRepositoryNameViewStep : SelectOptionViewStep
    {
        public SelectRepositoryNameViewStep()
        {
            Title = "S_Views_SelectRepositoryName_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            foreach (var dir in DiLandApp.Core.FileSystemEntries.ConfigurationsDirectory.GetDirectories("*"))
            {
                add(new Option(new ButtonContentContext() { Title = dir.Name }, dir));
            }
        }

        protected override bool Display()
        {
            // Shown only when there is more than one configuration to choose from and none is set
            // yet.
            return DiLandApp.Core.FileSystemEntries.ConfigurationsDirectory.GetDirectories("*").Count > 1 && StringUtils.IsNullOrEmpty(DiLandApp.Core.Settings.Configuration);
        }

        protected override void SelectOption(object argument)
        {
            var configurationDir = (global::ValnoRa.Base.IO.DirectoryInfoEx)argument;

            // Picking the current configuration again, compared case-insensitively, changes
            // nothing. A different one is saved and sets the flag that the application must
            // restart after the first execution.
            if (!String.Equals(DiLandApp.Core.Settings.Configuration, configurationDir.Name, StringComparison.OrdinalIgnoreCase))
            {
                ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution = true;

                DiLandApp.Core.Settings.Configuration = configurationDir.Name;
                DiLandApp.Core.Settings.Save();
            }

            ViewNavigator.ActivateNextView();
        }
    }
}
