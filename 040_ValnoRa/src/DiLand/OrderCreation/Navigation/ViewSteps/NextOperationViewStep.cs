using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows a message (a localisation key) with one button per operation from
    /// GetNextOperationItems; with ShowCommonOperations a closing button that runs OnClose follows
    /// them.
    /// </summary>
    public abstract class NextOperationViewStep : OrderViewStep
    {
        /// <summary>
        /// Zero never moves on by itself.
        /// </summary>
        protected virtual TimeSpan ActivateNextViewTimeout
        {
            get { return TimeSpan.Zero; }
        }

        protected virtual bool ShowCommonOperations
        {
            get { return true; }
        }

        /// <summary>
        /// True runs a single operation at once instead of showing it.
        /// </summary>
        protected virtual bool AutoForward()
        {
            return false;
        }

        protected virtual BitmapSource GetImage()
        {
            return null;
        }

        /// <summary>
        /// A localisation key; empty shows no message.
        /// </summary>
        protected virtual string GetMessage()
        {
            return string.Empty;
        }

        protected virtual IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            return Enumerable.Empty<NextOperationItem>();
        }

        /// <summary>
        /// The operations shown are the ways on: beside them the shell offers no Next button.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (this.ShowCommonOperations || this.GetNextOperationItems().Any())
            {
                this.ForceHideActivateNextViewButton = true;
            }
        }

        protected override FrameworkElement GetOrderContent()
        {
            var operations = this.GetNextOperationItems().ToList();
            if (this.ShowCommonOperations)
            {
                operations.Add(new NextOperationItem("S_Texts_Close", this.OnClose));
            }

            TimeSpan timeout = this.ActivateNextViewTimeout;
            return new NextOperationView(this.GetImage(), this.GetMessage(), operations, timeout == TimeSpan.Zero ? (TimeSpan?)null : timeout) { AutoForward = this.AutoForward() };
        }

        protected virtual void OnClose()
        {
            this.ViewNavigator.ActivateNextView();
        }
    }
}
