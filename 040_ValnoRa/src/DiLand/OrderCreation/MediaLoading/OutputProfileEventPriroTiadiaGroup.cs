/*
 * Top-level group for one orderable event, with no parent and an empty name, whose children are
 * one tag group per event tag.
 */
using System.Collections.Generic;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    internal class OutputProfileEventPriroTiadiaGroup : MediaGroup
    {
        private readonly Order order;
        private readonly IOrderableEvent orderableEvent;

        public OutputProfileEventPriroTiadiaGroup(Order order, IOrderableEvent orderableEvent)
            : base(null)
        {
            this.order = order;
            this.orderableEvent = orderableEvent;
        }

        public override string Name => string.Empty;

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            foreach (IOrderableEventTag tag in this.orderableEvent.GetTags())
            {
                // Tags without photos are skipped, so no empty folder is listed; GetPhotos is
                // called again by the tag group when it enumerates.
                if (tag.GetPhotos().Count > 0)
                {
                    yield return new OutputProfileEventPhotoTagMediaGroup(order, tag, this);
                }
            }
        }
    }
}
