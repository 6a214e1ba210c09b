using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using System.Windows;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class ReleaseSolnovexOrderUsingInputValueViewStep : InputValueViewStep
    {
        private readonly string header;

        public ReleaseSolnovexOrderUsingInputValueViewStep(string header)
        {
            this.Title = string.Empty;
            this.header = header;
            this.DisplayHeaderBar = false;
        }

        protected override string GetHeader()
        {
            return this.header;
        }

        /// <summary>
        /// Looks up the input first as an unlock barcode for a normal order, then as a Solnovex
        /// barcode. It always returns false, so the step never moves on by itself; the view's
        /// processing decides what happens next.
        /// </summary>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            OrderView view = owner.FindAncestor<OrderView>();
            // Empty input, or no OrderView ancestor, does nothing.
            if (view != null && value.HasContent())
            {
                UnitOfWork uow = new UnitOfWork();

                // Normal order
                Order order = DomainHelper.GetOrderByUnlockBarcode(uow, value);
                if (order != null)
                {
                    view.VerifyAndProcessOrder(order, true);
                }
                else
                {
                    // Solnovex order
                    order = DomainHelper.GetSolnovexOrderByBarcode(uow, value);
                    if (order != null)
                    {
                        view.VerifyAndProcessSolnovexOrder(order);            
                    }
                    else
                    {
                        ViewUtils.ShowMessage(owner, "S_Texts_CannotFindOrderUsingBarcode");
                    }
                }
            }
            return false;
        }
    }
}
