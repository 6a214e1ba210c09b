/*
 * Runs the job that prepares the order's passport photo files for emailing, identified only by the
 * order's Oid, while showing a preparing-files message.
 */
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PrepareSendPassportPhotosViaEmailViewStep : ExecuteJobViewStep
    {
        protected override Job GetJob()
        {
            var orderOid = ViewNavigator.ViewState.Order.Oid;
            return new PrepareSendPassportPhotosViaEmailJob(orderOid);
        }

        protected override string GetMessage()
        {
            return "S_Messages_PreparingFiles";
        }
    }
}
