using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The images already placed in the order (all its lines, or the given ones), to edit again.
    /// </summary>
    public class OrderMediaGroup : MediaGroup
    {
        private readonly ICollection<OrderLine> lines;
        private readonly Order order;

        public OrderMediaGroup(Order order, ICollection<OrderLine> lines)
            : base(null)
        {
            this.order = order;
            this.lines = lines;
        }

        public override string Name
        {
            get { return this.order.Number.ToString(); }
        }

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            int position = 0;
            return (this.lines ?? this.order.Lines.ToList())
                .SelectMany(x => x.Images)
                .OrderBy(x => x.Position)
                .Select(x => (MediaItem)new OrderPhotoItem(x, this) { SystemPosition = 1, Position = position++, Selected = true })
                .ToList();
        }
    }
}
