/*
 * First-run step that ends the kiosk setup. While the step is active it makes a double-press
 * element on the main window visible. Initialize turns the element on, and the Continue action
 * turns it off again just before moving to the next view. If the user leaves some other way, the
 * element stays visible.
 */
using System.Collections.Generic;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class FinalizeDiLandKioskFirstExecutionViewStep : NextOperationViewStep
    {
        public FinalizeDiLandKioskFirstExecutionViewStep()
        {
            Title = "S_Views_FinalizeDiLandKioskFirstExecution_Title";
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        public override void Initialize()
        {
            base.Initialize();

            // The element is shown here rather than in the constructor. The constructor runs when
            // the step is built, which can be before it is displayed.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.DoubleMousePressElementVisibility = Visibility.Visible;
        }

        protected override string GetMessage()
        {
            return "S_Views_FinalizeDiLandKioskFirstExecution_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // Continue is the only operation, because the common operations are hidden. The
            // element is collapsed first and then the navigator moves on, so the next view opens
            // without it.
            yield return new NextOperationItem("S_Texts_Continue", () =>
                                                                       {
                                                                           MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                                                                           mainWindow.DoubleMousePressElementVisibility =Visibility.Collapsed;
                                                                           ViewNavigator.ActivateNextView();
                                                                       });
        }
    }
}
