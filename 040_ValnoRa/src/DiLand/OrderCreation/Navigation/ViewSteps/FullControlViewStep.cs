namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// A step whose content drives the navigation itself: the shell shows no button bar.
    /// </summary>
    public abstract class FullControlViewStep : OrderViewStep
    {
        protected FullControlViewStep()
        {
            this.DisplayButtonBar = false;
        }
    }
}
