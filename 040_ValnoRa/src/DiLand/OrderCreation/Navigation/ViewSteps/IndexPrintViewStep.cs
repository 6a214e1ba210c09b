/*
 * Asks whether the order includes index prints and stores the boolean choice on the order. Display
 * scans the order summary lines. A product with AutoIndexPrint shows the step and drops the No
 * option. Otherwise the step appears when index prints are enabled and some product yields at
 * least one index print for its quantity. AlviVik systems skip it, and an exception is logged and
 * hides it. Display sets isOptional, which AddOptions reads, so it must run first.
 */
using System;

using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class IndexPrintViewStep : SelectOptionViewStep
    {
        private bool isOptional = true;

        public IndexPrintViewStep()
        {
            this.Title = "S_Views_IndexPrint_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("S_Views_IndexPrint_Yes_Title") { Icon = GetImageHelper.GetImage("Icons", "IndexPrintYes.png") }, true));
            if (this.isOptional)
            {
                add(new Option(new ButtonContentContext("S_Views_IndexPrint_No_Title") { Icon = GetImageHelper.GetImage("Icons", "IndexPrintNo.png") }, false));
            }
        }

        protected override bool Display()
        {
            try
            {
                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    return false;
                }

                bool ret = false;
                // Reset on every Display so a mandatory result from an earlier evaluation does not
                // remove the No option this time.
                this.isOptional = true;

                Settings settings = Settings.GetSettings(null);

                OrderSummaryResult summary = OrderSummaryHelper.GetOrderSummary(ViewNavigator.ViewState, false);
                foreach (OrderSummaryResultLine line in summary.Lines)
                {
                    if (line.Product != null)
                    {
                        if ((line.Product).AutoIndexPrint)
                        {
                            this.isOptional = false;
                            ret = true;
                        }
                        
                        // Example: AutoIndexPrint false, IndexPrintEnabled true,
                        // GetNoOfIndexPrints(quantity) gives 2, so ret becomes true but isOptional
                        // stays true and No is still offered.
                        if (settings.IndexPrintEnabled && (line.Product).GetNoOfIndexPrints(line.Quantity) > 0)
                        {
                            ret = true;
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
                return false;
            }
        }

        protected override void SelectOption(object argument)
        {
            // The argument is the true or false value attached to the Yes or No option in
            // AddOptions.
            ViewNavigator.ViewState.Order.IncludeIndexPrints = Convert.ToBoolean(argument);
            ViewNavigator.ActivateNextView();
        }
    }
}
