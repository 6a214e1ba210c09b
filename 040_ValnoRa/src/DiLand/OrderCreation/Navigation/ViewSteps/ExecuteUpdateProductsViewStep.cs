/*
 * For every output profile found in a new Session, gets that profile's update-products job and
 * runs it synchronously, one after another.
 */
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ExecuteUpdateProductsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // All profiles are read through this one Session, and it is disposed once the loop
            // ends.
            using (Session session = new Session())
            {
                foreach (OutputProfile outputProfile in DomainHelper.GetOutputProfiles(session))
                {
                    Job job = outputProfile.GetUpdateProductsJob(false);
                    // A profile with no update job returns null and is skipped.
                    if (job != null)
                    {
                        job.Execute();
                    }
                }
            }
        }
    }
}
