/*
 * Provides a next-operation view step that shows a caller-supplied message, or the base step's
 * message when none is given.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DefaultNextOperationViewStep : NextOperationViewStep
    {
        private readonly string message;
        
        public DefaultNextOperationViewStep(string message = null)
        {
            this.message = message;
        }

        protected override string GetMessage()
        {
            // Only null triggers the fallback, so the default constructor argument uses the base
            // message.
            return message ?? base.GetMessage();
        }
    }
}
