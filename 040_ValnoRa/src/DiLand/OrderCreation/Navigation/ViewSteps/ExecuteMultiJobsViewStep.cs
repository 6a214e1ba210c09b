/*
 * Runs a series of job steps as a single relay job step. The list comes from a factory called at
 * execution time, not at construction. Each step whose forward display condition holds runs its
 * job synchronously, in order, and the first thrown exception is rethrown, so the remaining steps
 * do not run.
 */
using ValnoRa.Base.Jobs;
using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ExecuteMultiJobsViewStep : ExecuteRelayJobViewStep
    {
        #region Campi

        private readonly Func<IEnumerable<ExecuteJobViewStep>> getViewSteps;

        #endregion

        #region Costruttori

        public ExecuteMultiJobsViewStep(Func<IEnumerable<ExecuteJobViewStep>> getViewSteps)
        {
            this.getViewSteps = getViewSteps;
        }

        #endregion
        #region Metodi

        protected override void OnExecute()
        {
            foreach (var viewStep in getViewSteps())
            {
                // The navigator is set before DisplayGoingForward so that the step's display
                // checks can reach the view state.
                viewStep.ViewNavigator = ViewNavigator;
                if (viewStep.DisplayGoingForward())
                {
                    Job job = viewStep.GetJobInternal();
                    JobExecution jobExecution = job.Execute();
                    if (jobExecution.ThrownException != null)
                        throw jobExecution.ThrownException;
                }
            }
        }

        #endregion
    }
}
