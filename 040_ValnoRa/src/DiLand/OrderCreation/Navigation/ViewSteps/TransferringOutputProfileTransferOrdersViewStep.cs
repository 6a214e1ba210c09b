/*
 * Runs the job handed to its constructor and shows a fixed literal message, not a localization
 * key, while it runs.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// View Step che esegue il TransferJob
    /// </summary>
    internal class TransferringOutputProfileTransferOrdersViewStep : ExecuteJobViewStep
    {
        #region Fields (1) 
        private readonly Job job;
        #endregion Fields 

        #region Constructors (1) 
        public TransferringOutputProfileTransferOrdersViewStep(Job job)
        {
            this.job = job;
        }
        #endregion Constructors 

        #region Overrides (2) 
        protected override Job GetJob()
        {
            // The same job instance is returned on every call, and the step does not create or
            // reset it.
            return job;
        }

        protected override string GetMessage()
        {
            return "Spostamento degli ordini in corso...";
        }
        #endregion Overrides 
    } 
}
