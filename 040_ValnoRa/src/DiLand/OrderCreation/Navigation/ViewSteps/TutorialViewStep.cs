/*
 * Shows the tutorial view whenever the tutorial file exists.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class TutorialViewStep : OrderViewStep
    {
        public TutorialViewStep()
        {
        }

        protected override bool Display()
        {
            return DiLandApp.Core.FileSystemEntries.TutorialFile.Exists;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new TutorialView();
        }
    }
}
