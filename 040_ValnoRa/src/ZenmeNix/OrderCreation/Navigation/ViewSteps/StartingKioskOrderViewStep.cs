using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.ZenmeNix.OrderCreation.MediaLoading;
using ValnoRa.ZenmeNix.WindowsApp;
using System;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Resets the shared state at the start of each kiosk order.
    /// </summary>
    internal class StartingKioskOrderViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            ZenmeNixApp.Core.DeleteGeckoFxFolder();
            IxvonoPrinter.DropCacheOfFargoPrinters();
            DomainHelper.RefreshOutputProfiles();
            ZenmeNixApp.Core.CreateAndStartWiFi();
            Logger.Info("VerifyOutputProfileChannels");
            // The channels are checked only after the output profiles have been refreshed, so they
            // are checked against current profiles.
            OutputProfileMonitor.VerifyOutputProfileChannels();
            Logger.Info("VerifyOutputProfileChannels DONE");

            // The quantity is reset to 1 first so that a change of mode since the last order
            // leaves no stale value.
            PhotoItem.DefaultBoxQuantity = 1;
            if (ZenmeNixApp.Core.Settings.KioskMode == KioskMode.EventMode)
            {
                // Event mode never goes below 1; for example, a setting of 0 gives 1 and a setting
                // of 3 gives 3.
                PhotoItem.DefaultBoxQuantity = Math.Max(1, ZenmeNixApp.Core.Settings.EventModePhotoQuantity);
            }

            var viewState = ViewNavigator.ViewState;
            // Payment flags from the previous order must not carry over into the new one.
            viewState.PaidByCreditCard = false;
            viewState.PayWithCreditCardOnSLServer = false;
        }
    }
}
