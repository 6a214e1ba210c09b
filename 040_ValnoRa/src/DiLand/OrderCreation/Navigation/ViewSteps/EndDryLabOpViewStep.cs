/*
 * Shows a fixed message and, when closed, restarts the navigator's task.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class EndDryLabOpViewStep : NextOperationViewStep
  {
    protected override string GetMessage()
    {
      return "Fine ordine";
    }

    protected override void OnClose()
    {
      ViewNavigator.RestartTask();
    }

    public EndDryLabOpViewStep()
    {
    }
  }
}
