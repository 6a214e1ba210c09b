/*
 * Lets subclasses supply only an OnExecute body, which each GetJob call wraps in a new RelayJob.
 */
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal abstract class ExecuteRelayJobViewStep : ExecuteJobViewStep
	{
		protected abstract void OnExecute();

		protected override Job GetJob()
		{
			return new RelayJob(this.OnExecute);
		}
	}
}
