/*
 * A notification step for a completed operation whose message is the key
 * S_Messages_OperationCompleted.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    
    internal class OperationCompletedViewStep : NotificationViewStep
    {
        #region Methods (1) 

        // Protected Methods (1) 

        protected override string GetMessage()
        {
            return "S_Messages_OperationCompleted";
        }

        #endregion Methods 
    }
}
