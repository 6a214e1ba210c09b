/*
 * Delegates its steps to CommonViewSteps.AddSelectPrintProductViewSteps, passing the constructor's
 * selectProduct flag unchanged.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class SelectPrintProductViewTask : OrderViewTask
    {
        private readonly bool selectProduct;

        public SelectPrintProductViewTask(bool selectProduct)
        {
            this.selectProduct = selectProduct;
        }

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
           CommonViewSteps.AddSelectPrintProductViewSteps(add, selectProduct);
        }

        /// <summary>
        /// Returns RelativeStep for back navigation instead of the base behavior, as
        /// PhotoSourceViewTask also does.
        /// </summary>
        public override ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ViewStepPosition.RelativeStep;
        }

  
    }
}
