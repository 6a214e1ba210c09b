/*
 * Reopens a saved order, found by its key, for further work. Fixed steps reset state and open
 * sessions for the order and its photo source. The order is then loaded in a short-lived XPO
 * session to pick the editing step. Only an order with exactly one line that has a product gets an
 * editor. Composition products get reduced files and then the flexible or preview editor; other
 * products get a photo editor chosen by a system setting. The order completion task follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class OpenOrderViewTask : OrderViewTask
    {
        /// <summary>
        /// Key of the order to open; it is passed to the session initialisation step and also used
        /// to load the order here.
        /// </summary>
        private readonly int orderKey;

        public OpenOrderViewTask(int orderKey)
        {
            this.orderKey = orderKey;
        }

        public override void AddViewSteps(Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> add)
        {
            // The service start step is queued only when the control panel is open.
            if (this.ViewState.IsControlPanelOpened)
            {
                add(new StartingKioskServiceViewStep());
            }

            add(new StateResettingViewStep());
            add(new DummyViewStep());
            add(new InitializeOpenOrderSessionViewStep(this.orderKey));
            add(new BeginPhotoSourceSessionViewStep());

            // The session is disposed at the end of this block; later steps receive the line's
            // Oid, not the objects loaded here.
            using (var cs = new DevExpress.Xpo.Session())
            {
                Order order = cs.GetObjectByKey<Order>(this.orderKey);

                // If no order has this key, only the fixed steps above are queued and the flow
                // goes on to completion.
                if (order != null)
                {
                    List<OrderLine> productLines = order.Lines.Where(x => x.Product != null).ToList();
                    // Lines without a product are ignored. For example, an order with two product
                    // lines, or with none, gets no loading or editing step.
                    if (productLines.Count == 1)
                    {
                        OrderLine onlyOrderLine = productLines.Single();
                        Product product = onlyOrderLine.Product;
                        add(new LoadOrderLineViewStateParamsViewStep(onlyOrderLine.Oid));

                        if (product.IsComposition)
                        {
                            add(new GenerateReducedFilesViewStep());

                            // Among composition products, only those that support Flexy get the
                            // flexible editor; the others get a preview.
                            if (product.SupportsFlexy)
                            {
                                add(new FlexyCompositionEditorViewStep());
                            }
                            else
                            {
                                add(new PreviewCompositionViewStep());
                            }
                        }
                        else
                        {
                            // The system setting, not the product, chooses between the two photo
                            // editors for non-composition products.
                            if (DiLandApp.Core.SystemSettings.IsLanrenex)
                            {
                                add(new LanrenexEditPhotosViewStep());
                            }
                            else
                            {
                                add(new EditPhotosViewStep());
                            }
                        }
                    }
                }
            }
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetNextViewTask()
        {
            return new CompleteOrderViewTask();
        }
    }
}
