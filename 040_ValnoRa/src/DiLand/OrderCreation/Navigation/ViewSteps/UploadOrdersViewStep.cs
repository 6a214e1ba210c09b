/*
 * Supplies the first non-null upload-orders job found across the output profiles, in profile
 * order, passing a zero time span. Returns null when no profile yields one.
 */
using System;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class UploadOrdersViewStep : ExecuteJobViewStep
    {
        protected override Job GetJob()
        {
            var unitOfWork = ViewNavigator.ViewState.UnitOfWork;
            foreach (OutputProfile outputProfile in DomainHelper.GetOutputProfiles(unitOfWork))
            {
                foreach (Job job in outputProfile.GetUploadOrdersJobs(TimeSpan.Zero))
                {
                    if (job != null)
                        return job;
                }
            }
            return null;

        }
    }
}
