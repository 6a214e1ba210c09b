namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ValnoRa.DiLand.OrderCreation.Controls;
    using ValnoRa.DiLand.Library.Domain;
    using System.Windows;
    using ValnoRa.DiLand.Library.Controls;
    using ValnoRa.DiLand.Library.Helpers;

    /// <summary>
    /// A container of media items.
    /// </summary>
    public class OrderPageMediaGroup : MediaGroup
    {
        private readonly OrderLine orderLine;

        #region Constructor

        /// <summary>
        /// Instantiates a new OrderPageMediaGroup.
        /// </summary>
        /// <param name="parent">The instance's parent (actually this is here just to pass the parameter forward).</param>
        /// <param name="orderLine">The containing orderLine.</param>
        public OrderPageMediaGroup(MediaGroup parent, OrderLine orderLine)
            : base(parent)
        {
            this.orderLine = orderLine;
        }
        #endregion

        #region Overriden Properties

        /// <summary>
        /// Overriden from <see cref="MediaGroup" />.<para />
        /// Returns an empty string since there is no need for name in this group.
        /// </summary>
        public override string Name
        {
            get { return ""; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the used control for this type of items, that is a ShellFolderControl.
        /// </summary>
        /// <returns>A new ShellFolderControl.</returns>
        public override FrameworkElement CreateControl()
        {
            // Every call returns a new control instance; nothing is shared between callers.
            return new ShellFolderControl();
        }
        

        /// <summary>
        /// Enumerates the pages of the order line as items, ordered by their position.
        /// </summary>
        protected override IEnumerable<MediaItem> EnumItems()
        {
            // IMPORTANT:  Whatever future implimentation we choose, the pages should return in order, by position.
            List<OrderPage> unsortedPages = new List<OrderPage>(orderLine.Pages);
            // Sorting a copy keeps the order line's page collection untouched. The subtraction
            // comparer gives ascending Position; pages with equal positions may come out in any
            // order, since List.Sort is not stable.
            unsortedPages.Sort((a, b) => (a.Position - b.Position));
            
            foreach (OrderPage orderPage in unsortedPages) 
            {
                // A new item is built on every enumeration, so nothing cached on an earlier item
                // carries over to a fresh listing.
                var item = new OrderPageItem(orderPage, this);
                item.Position = orderPage.Position;
                yield return item;
            }
        }

        #endregion
    }
}
