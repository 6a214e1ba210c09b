/*
 * Offers a local synchronization job taken from the first DiLand output profile, but only when
 * that profile's connection is available. The step is displayed only when such a job exists, and
 * exceptions raised by it are ignored.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ExecuteLocalSynchronizationViewStep : ExecuteJobViewStep
    {
        protected override bool IgnoreExceptions
        {
            get
            {
                return true;
            }
        }

        protected override bool Display()
        {
            return GetCandidateJob() != null;
        }

        protected override Job GetJob()
        {
            return GetCandidateJob();
        }

        protected override string GetMessage()
        {
            return "S_Views_ExecuteLocalSynchronization_Message";
        }

        /// <summary>
        /// Each call builds its own UnitOfWork and checks the connection again, so Display and
        /// GetJob may see different connection states.
        /// </summary>
        private Job GetCandidateJob()
        {
            UnitOfWork unitOfWork = new UnitOfWork();
            var outputProfile = DomainHelper.GetOutputProfiles(unitOfWork).OfType<DiLandOutputProfile>().FirstOrDefault();
            if (outputProfile != null && outputProfile.IsConnectionAvailable())
            {
                return outputProfile.GetLocalSynchronizationJob(false, false);
            }

            return null;
        }

    }
}
