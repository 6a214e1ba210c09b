/*
 * Hands a fixed message, set once at construction, to MessageViewStep by overriding GetMessage.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    internal class RelayMessageViewStep : MessageViewStep
    {
        private readonly string message;

        public RelayMessageViewStep(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Returns the stored string as given, null included.
        /// </summary>
        protected override string GetMessage()
        {
            return this.message;
        }
    }
}
