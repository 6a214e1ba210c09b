/*
 * Builds one multi-select list of ready-to-print output profile channels per order line, and on
 * confirm writes the picks back to the order lines and commits them. OnApplyTemplate must run
 * before OnLoaded, which fills the PART_Container panel from the view state's data. The list boxes
 * are kept in a field, each tagged with its order line, so Confirm can read them back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SelectOutputProfileChannelsView : OrderViewBase, IConfirmable
    {
        static SelectOutputProfileChannelsView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectOutputProfileChannelsView), new FrameworkPropertyMetadata(typeof(SelectOutputProfileChannelsView)));
        }

        private Panel container;        
        private ICollection<ListBox> listBoxes = new List<ListBox>();

        public SelectOutputProfileChannelsView() : base(null)
        {
        }

        public Boolean Confirm()
        {
            OrderLine orderLine;

            foreach (var listBox in listBoxes)
            {
                // With items P1 and P2 selected, the parameter becomes "P1,P2," and the channel is
                // the one of the last selected item; with nothing selected, the parameter is empty
                // and the channel keeps its previous value.
                orderLine = (OrderLine)listBox.Tag;
                orderLine.OutputProfileChannelParameter = String.Empty;
                foreach (ReadyToPrintOutputProfileChannel item in listBox.SelectedItems)
                {
                    orderLine.OutputProfileChannel = item.Channel;
                    orderLine.OutputProfileChannelParameter += item.Parameter + ",";
                }                
            }
            // A single commit covers the changes made to every order line.
            this.ViewState.UnitOfWork.CommitChanges();
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.container = (Panel)this.GetTemplateChild("PART_Container");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The container's negative half margin offsets the half margin given to each headed
            // list below.
            this.container.Margin = (Thickness)this.FindResource("NegativeHalfMargin");
            var orderLinesReadyToPrintOutputProfileChannelData = this.ViewNavigator.ViewState.ReadyToPrintOutputProfileChannelData;
            foreach (var pair in orderLinesReadyToPrintOutputProfileChannelData)
            {                
                var orderLine = pair.Key;
                var readyToPrintOutputProfileChannels = pair.Value;

                var listBox = new ListBox { DisplayMemberPath = "Name", SelectionMode = SelectionMode.Multiple, Tag = orderLine };
                listBox.ItemsSource = readyToPrintOutputProfileChannels;
                foreach (var item in readyToPrintOutputProfileChannels)
                {
                    // Channels flagged as default start out selected.
                    if (item.IsDefault)
                    {
                        listBox.SelectedItems.Add(item);
                    }
                }
                this.listBoxes.Add(listBox);

                var contentControl = new HeaderedContentControl
                {
                    Header = orderLine.Product.Name,
                    Content = listBox,
                    Margin = (Thickness)this.FindResource("HalfMargin")
                };
                this.container.Children.Add(contentControl);
            }
        }
    }
}
