/*
 * Holds only an empty constructor and declares no base type or other members.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DryLabEditOrderViewStep
  {
    public DryLabEditOrderViewStep()
    {
    }
  }
}
