/*
 * Builds the menu of ways to release a Solnovex order: barcode, password and order code, each
 * gated by app settings. Every option carries the view task to start, and selecting one starts
 * that task on the navigator. The order-code option also needs visible SumUp parameters and a
 * SumUp client id in the stored settings.
 */
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class SelectSolnovexOrderReleaseModeViewStep : SelectOptionViewStep
    {
        public SelectSolnovexOrderReleaseModeViewStep()
        {
            this.Title = "S_Views_SelectSolnovexOrderReleaseMode_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            if (DiLandApp.Core.Settings.SolnovexSupportsBarcode)
            {
                add(new Option("ReleaseSolnovexOrderUsingBarcodeButtonStyle",
                                new ReleaseSolnovexOrderUsingBarcodeViewTask()));
            }

            if (DiLandApp.Core.Settings.SolnovexSupportsPassword)
            {
                // Password and order code share ReleaseSolnovexOrderUsingInputValueViewStep and
                // differ only in header key; that step treats any input as an unlock barcode or a
                // Solnovex barcode.
                add(new Option("ReleaseSolnovexOrderUsingPasswordButtonStyle",
                                new SimpleViewTask(ViewStepPosition.Previous, new ReleaseSolnovexOrderUsingInputValueViewStep("S_Views_ReleaseSolnovexOrderUsingPassword_Title"))));
            }

            if (DiLandApp.Core.Settings.SumUpParametersVisible
                && DiLandApp.Core.Settings.SolnovexSupportsOrderCode)
            {
                // Non c'è il settings sumup, il bottone non si può vedere, sarebbe uno spreco di soldi sparsndo richieste di keyed-in
                Settings settings = Settings.GetSettings(null);
                // Without a SumUp client id, the order-code option is not added, even when both
                // settings flags are on.
                bool hasSumupSettings = settings.SumUpClientId.HasContent();

                if(hasSumupSettings)
                {
                    add(new Option("ReleaseSolnovexOrderUsingOrderCodeButtonStyle",
                                    new SimpleViewTask(ViewStepPosition.Previous, new ReleaseSolnovexOrderUsingInputValueViewStep("S_Views_ReleaseSolnovexOrderUsingOrderCode_Title"))));
                }
            }
        }

        protected override void SelectOption(object argument)
        {
            // The option argument is the task itself, so selecting simply starts it.
            base.ViewNavigator.StartTask((OrderViewTask)argument, false);
        }
    }
}
