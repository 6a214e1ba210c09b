/*
 * Blocks the relay job until the view state's compose-first-flexy-page event is signalled, for at
 * most five minutes; with no event it returns at once.
 */
using System;
using System.Windows;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class EndComposeFirstFlexyPage : ExecuteRelayJobViewStep
    {

        protected override void OnExecute()
        {
            var mre = ViewNavigator.ViewState.ComposeFirstFlexyPageEvent;
            if (mre != null)
                mre.WaitOne(TimeSpan.FromMinutes(5));
        }
    }
}
