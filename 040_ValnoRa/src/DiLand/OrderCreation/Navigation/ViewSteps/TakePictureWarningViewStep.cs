/*
 * Continue-or-cancel warning shown before taking a picture, with its own message.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class TakePictureWarningViewStep : AlviVikContinueOrCancelWarningViewStep
    {
        protected override string GetMessage()
        {
            return "S_Views_TakePictureWarning_Message";
        }
    }
}
