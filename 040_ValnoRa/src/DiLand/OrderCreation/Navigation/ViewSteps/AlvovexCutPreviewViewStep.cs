using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class AlvovexCutPreviewViewStep : OrderViewStep
    {
        public AlvovexCutPreviewViewStep()
          : base()
        {
        }

        /// <summary>
        /// Shown only when a current order line exists and its output channel is a Alvovex one; a
        /// null line hides the step.
        /// </summary>
        protected override bool Display()
        {
            var orderLine = ViewNavigator.ViewState.GetCurrentOrderLine();

            return orderLine != null && orderLine.OutputProfileChannel is AlvovexOutputProfileChannel;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new AlvovexCutPreviewView();
        }
    }
}
