/*
 * Starts composing the first page of the first order line that has a flexy composition, on a
 * background STA thread, so navigation is not blocked. Changes are committed first, and the order
 * is then reloaded by key in a separate XPO session, so page creation works on saved data outside
 * the view's unit of work. The view state's ComposeFirstFlexyPageEvent is reset before the thread
 * starts and set when the thread ends, whether composing succeeds or fails, so other code can wait
 * on it.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Linq;
using System.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class BeginComposeFirstFlexyPage : ExecuteRelayJobViewStep
    {
        #region Metodi

        protected override void OnExecute()
        {
            var otherSession = new Session();
            Int32 orderKey = ViewNavigator.ViewState.Order.Oid;
            // The key is read before the commit, and the commit must come before the load so that
            // the new session finds the saved order and its lines.
            ViewNavigator.ViewState.UnitOfWork.CommitChanges();
            var otherOrder = otherSession.GetObjectByKey<Order>(orderKey);
            if (otherOrder == null)
                return;
            // ToList takes a snapshot of the lines before pages are created from each composition.
            foreach (var orderLine in otherOrder.Lines.ToList())
            {
                if (!String.IsNullOrEmpty(orderLine.FlexyCompositionXml))
                {
                    orderLine.CreatePagesFromFlexyComposition();
                    var firstPage = orderLine.GetSortedPages().FirstOrDefault();
                    if (firstPage != null)
                    {
                        var ev = ViewNavigator.ViewState.ComposeFirstFlexyPageEvent;
                        ev.Reset();
                        var thread = new Thread(() =>
                        {
                            try
                            {
                                firstPage.Compose();
                            }
                            catch (Exception exc)
                            {
                                Logger.Error(exc);
                            }
                            finally
                            {
                                ev.Set();
                            }
                        });
                        thread.IsBackground = true;
                        // WPF requires an STA apartment for any UI objects created on this thread.
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        // Stops at the first line that yields a page; lines after it are not
                        // processed.
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
