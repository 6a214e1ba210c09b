/*
 * Builds the menu of ways to release a DiLand web order. Each option is added only when its
 * settings allow it, so the menu can be empty. The barcode option starts its own view task. The
 * password and order-code options both insert a ReleaseDiLandWebOrderUsingInputValueViewStep after
 * the current step, with different header keys. Choosing an option starts its task through the
 * navigator.
 */
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class SelectDiLandWebOrderReleaseModeViewStep : SelectOptionViewStep
	{     
		public SelectDiLandWebOrderReleaseModeViewStep()
		{
			Title = "S_Views_SelectWebOrderReleaseMode_Title";
		}

		protected override void AddOptions(Action<Option> add)
		{
			if (DiLandApp.Core.Settings.DiLandWebSupportsBarcode)
			{
				add(new Option("ReleaseWebOrderUsingBarcodeButtonStyle", 
					new ReleaseDiLandWebOrderUsingBarcodeViewTask()));
			}

			if (DiLandApp.Core.Settings.DiLandWebSupportsPassword)
			{
				add(new Option("ReleaseWebOrderUsingPasswordButtonStyle",
					new SimpleViewTask(
						ViewStepPosition.AfterCurrent,
						new ReleaseDiLandWebOrderUsingInputValueViewStep("S_Views_ReleaseWebOrderUsingPassword_Title"))));
			}

			// The order-code option also needs a payment provider. SumUp counts when the settings
			// record has a client id. Stripe counts when the app settings enable it and hold a
			// private key.
			if (DiLandApp.Core.Settings.SumUpParametersVisible && DiLandApp.Core.Settings.DiLandWebSupportsOrderCode)
			{
			    // The SumUp client id is read from the Settings record, while the Stripe values
			    // come from the core app settings.
			    Settings settings = Settings.GetSettings(null);
			    AppSettings appSettings = DiLandApp.Core.Settings;
                
                bool sumUpEnabled = settings.SumUpClientId.HasContent();
                bool stripeEnabled = appSettings.StripeEnabled && appSettings.StripePrivateKey.HasContent();
			    
                if (sumUpEnabled || stripeEnabled)
			    {
                    add(new Option("ReleaseWebOrderUsingOrderCodeButtonStyle",
                        new SimpleViewTask(
                            ViewStepPosition.AfterCurrent,
                            new ReleaseDiLandWebOrderUsingInputValueViewStep("S_Views_ReleaseWebOrderUsingOrderCode_Title"))));
			    }
			}
		}

		protected override void SelectOption(object argument)
		{
			// The argument is cast to OrderViewTask, so it must be the task of one of the options
			// added above.
			ViewNavigator.StartTask((OrderViewTask)argument, false, true);
		}
	}
}
