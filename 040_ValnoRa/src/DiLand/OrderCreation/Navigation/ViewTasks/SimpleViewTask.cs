/*
 * Wraps a fixed set of steps given at construction. It copies the params array into its own list,
 * so later changes to the caller's array do not alter it, and replays the steps in order through
 * the add callback.
 */
#region

using System.Collections.Generic;
using ValnoRa.Base.WindowsApp.Navigation;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class SimpleViewTask : OrderViewTask
    {
        private readonly ViewStepPosition nextPosition;
        private readonly List<ViewStep<OrderViewState>> viewSteps;

        public SimpleViewTask(ViewStepPosition nextPosition, params ViewStep<OrderViewState>[] viewSteps)
        {
            this.nextPosition = nextPosition;
            this.viewSteps = new List<ViewStep<OrderViewState>>(viewSteps);
        }

        public SimpleViewTask(params ViewStep<OrderViewState>[] viewSteps)
            : this(ViewStepPosition.Normal, viewSteps)
        {
        }

        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            foreach (var viewStep in viewSteps)
            {
                add(viewStep);
            }
        }

        /// <summary>
        /// Reports the stored position, which is Normal when the shorter constructor is used.
        /// </summary>
        public override ViewStepPosition GetPreviousViewTaskPosition()
        {
            return nextPosition;
        }
    }
}
