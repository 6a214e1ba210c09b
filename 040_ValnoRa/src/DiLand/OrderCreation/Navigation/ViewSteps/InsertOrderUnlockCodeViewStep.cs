/*
 * Takes a typed barcode and looks up the order, first as an unlock barcode and then as a search
 * barcode. A found order goes to the enclosing order view for verification, and the second
 * argument tells the view which kind of barcode matched. Nothing happens when no order view
 * encloses the input or the value is empty.
 */
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Classe usata per ottenere in input il barcode di sblocco di uno specifico ordine 
    /// e verificare il numero di foto contenute su quell'ordine
    /// </summary>
    internal class InsertOrderUnlockCodeViewStep : InputValueViewStep
    {
        public InsertOrderUnlockCodeViewStep()
        {
            Title = "S_Views_InsertOrderUnlockCode_Header";
        }

        protected override string GetHeader()
        {
            return "S_Views_InsertOrderUnlockCode_Header";
        }

        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            OrderView orderView = WindowsUtils.FindAncestor<OrderView>(owner);
            if (orderView != null)
            {
                if (value.HasContent())
                {
                    var uow = new DevExpress.Xpo.UnitOfWork();

                    // Verifico che l'ordine cercato dall'utente esista nel database
                    Order order = DomainHelper.GetOrderByUnlockBarcode(uow, value);

                    if (order != null)
                    {
                        orderView.VerifyAndProcessOrder(order, true);
                    }
                    else
                    {
                        // This lookup runs only when no order has this value as unlock barcode,
                        // and a match here is processed with false instead of true.
                        order = DomainHelper.GetOrderBySearchBarcode(uow, value);

                        if (order != null)
                        {
                            orderView.VerifyAndProcessOrder(order, false);
                        }
                        else
                        {
                            ViewUtils.ShowMessage(owner, "S_Texts_CannotFindOrderUsingBarcode");
                        }
                    }
                }
            }
            // Returns false whatever the lookup result, including after a message was shown.
            return false;
        }
    }
}
