/*
 * Order view step shown only when PrepareSelectOutputProfileChannelsViewStep left at least one
 * line with several channels in the shared ReadyToPrintOutputProfileChannelData.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class SelectOutputProfileChannelsViewStep : OrderViewStep {
        public SelectOutputProfileChannelsViewStep() {
            Title = "S_Views_SelectOutputProfileChannels_Title";
        }

        protected override bool Display() {
            var rtpoc = ViewNavigator.ViewState.ReadyToPrintOutputProfileChannelData;
            return rtpoc.Count > 0;
        }

        protected override FrameworkElement GetOrderContent() {
            return new SelectOutputProfileChannelsView();
        }
    }
}
