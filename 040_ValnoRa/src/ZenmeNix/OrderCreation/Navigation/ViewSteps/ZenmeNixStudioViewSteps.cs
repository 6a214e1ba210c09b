using ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewTasks;
using ValnoRa.ZenmeNix.OrderCreation.Navigation.Views;
using System;
using System.Windows;
using ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps;
using System.Collections.Generic;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    #region ZenmeNixApplicationMainViewStep

    /// <summary>
    /// Base class for the application main screens, shown with no button bar and no header bar.
    /// </summary>
    public abstract class ZenmeNixApplicationMainViewStep : OrderViewStep
    {
        public ZenmeNixApplicationMainViewStep()
        {
            DisplayButtonBar = false;
            DisplayHeaderBar = false;
        }
    }

    #endregion ZenmeNixApplicationMainViewStep

    #region ZenmeNixDryLabMainViewStep

    public class ZenmeNixDryLabMainViewStep : ZenmeNixApplicationMainViewStep
    {
        protected override FrameworkElement GetOrderContent()
        {
            return new DryLabView(new Controls.DryLabOrdersControl());
        }
    }

    #endregion ZenmeNixDryLabMainViewStep

    #region ZenmeNixStudioMainViewStep

    public class ZenmeNixStudioMainViewStep : ZenmeNixApplicationMainViewStep
    {
        private readonly FrameworkElement headerControl;
        private readonly ICollection<Tuple<string, ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewTasks.OrderViewTask>> pages;

        /// <summary>
        /// The header control and the page list are kept as given and passed to every view this
        /// step builds.
        /// </summary>
        public ZenmeNixStudioMainViewStep(FrameworkElement headerControl, ICollection<Tuple<string, OrderViewTask>> pages)
        {
            this.headerControl = headerControl;
            this.pages = pages;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new ZenmeNixStudioMainView(headerControl, pages);
        }
    }
    #endregion

    #region ZenmeNixSureLabControllerMainViewStep

    public class ZenmeNixSureLabControllerMainViewStep : ZenmeNixApplicationMainViewStep
    {
        protected override FrameworkElement GetOrderContent()
        {
            return new SureLabControllerView();
        }
    }

    #endregion ZenmeNixSureLabControllerMainViewStep

    #region DryLabProcessedOrdersViewStep

    public class DryLabProcessedOrdersViewStep : ZenmeNixApplicationMainViewStep
    {
        protected override FrameworkElement GetOrderContent()
        {
            return new DryLabProcessedOrdersView();
        }
    }

    #endregion DryLabProcessedOrdersViewStep
}
