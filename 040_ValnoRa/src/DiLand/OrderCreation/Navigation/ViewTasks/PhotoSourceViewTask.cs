/*
 * Wraps caller-supplied photo source steps between two bookends. A step that updates previous
 * photo source sessions comes first, and the steps that preload and begin the session come last.
 * The class has no access modifier, so it is internal to its assembly.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    class PhotoSourceViewTask : OrderViewTask
    {
        private readonly IEnumerable<OrderViewStep> viewSteps;

        public PhotoSourceViewTask(IEnumerable<OrderViewStep> viewSteps)
        {
            this.viewSteps = viewSteps;
        }

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new UpdatePreviousPhotoSourceSessionsViewStep());

            // The supplied sequence is enumerated each time AddViewSteps runs, and its steps keep
            // their own order.
            foreach (OrderViewStep viewStep in viewSteps)
            {
                add(viewStep);
            }

            add(new PreloadPhotoSourceSessionViewStep());
            add(new BeginPhotoSourceSessionViewStep());
        }

        public override ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ViewStepPosition.RelativeStep;
        }
    }
}
