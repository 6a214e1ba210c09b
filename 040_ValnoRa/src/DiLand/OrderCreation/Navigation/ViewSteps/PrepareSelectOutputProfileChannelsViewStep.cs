/*
 * Collects, for each order line, the ready-to-print output channels its product offers for the
 * line's image count, and stores them in the shared view state when the user has a real choice.
 * SelectOutputProfileChannelsViewStep shows only when that data is not empty. Lines skipped for
 * lacking a product or default channel get nothing. Other lines without a real choice get their
 * default channel and default parameters here. Changes are committed at the end.
 */
using System.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class PrepareSelectOutputProfileChannelsViewStep : ExecuteRelayJobViewStep {
        protected override void OnExecute() {
            var viewState = ViewNavigator.ViewState;

            var rtpochannels = viewState.ReadyToPrintOutputProfileChannelData;
            // Cleared first, so lines from an earlier run never stay in the choice list.
            rtpochannels.Clear();

            foreach( var orderLine in viewState.Order.Lines ) {
                if( orderLine.Product == null )
                    continue;

                var channel = orderLine.Product.DefaultOutputProfileChannel;
                if( channel == null )
                    continue;

                // The line's total image count is the quantity used when asking the product for
                // channels.
                var quantity = orderLine.CountTotalImages();
                var rtpochannelList = orderLine.Product.GetReadyToPrintOutputProfileChannels(quantity, orderLine.PaperType).ToList();
                Logger.Info("-");
                foreach (var ch in rtpochannelList) {
                    Logger.Info("Channel", LogParams.Add("IsDefault", ch.IsDefault).And("Name", ch.Name).And("PrinterName", ch.PrinterName).And("Parameter", ch.Parameter));
                }

                // Only a channel that supports the query and has more than one option leaves the
                // choice to the user; one or zero options fall back to the default.
                if( channel.SupportsGetReadyToPrintOutputProfileChannels && rtpochannelList.Count > 1)
                    rtpochannels.Add(orderLine, rtpochannelList);
                else {
                    //Preselect default channel, if only one is available, that is actually supported in the hardware
                    orderLine.OutputProfileChannel = channel;
                    foreach (var ch2 in rtpochannelList) {
                        if (ch2 != null && ch2.IsDefault) {
                            // Parameters of default entries are appended to the existing value,
                            // each followed by a comma: a null value with defaults "A" and "B"
                            // becomes "A,B,".
                            orderLine.OutputProfileChannelParameter = orderLine.OutputProfileChannelParameter + ch2.Parameter + ",";
                        }
                    }
                }
            }

            viewState.UnitOfWork.CommitChanges();
        }
    }
}
