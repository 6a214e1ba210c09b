/*
 * Names a list of view steps for one view-state type.
 */
using ValnoRa.Base.Collections;

namespace ValnoRa.Base.WindowsApp.Navigation
{
	internal class ViewStepList<TViewState> : IterableList<ViewStep<TViewState>>
	{

	}
}
