using ValnoRa.Base.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
	// *************************************************************************
	public abstract class OrderViewTask : ViewTask<OrderViewState>
	{
        // --------------------------------------------------------------------
        protected OrderViewTask()
        {
        }
	}
}
