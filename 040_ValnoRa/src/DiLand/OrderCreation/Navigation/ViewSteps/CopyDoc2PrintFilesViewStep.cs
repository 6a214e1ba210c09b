/*
 * Copies each selected generic file that is a Doc2PrintItem and has not been copied yet. Items
 * already marked as copied are skipped, so running the step again does not copy them twice.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class CopyDoc2PrintFilesViewStep : ExecuteRelayJobViewStep
	{
		protected override void OnExecute()
		{
			OrderViewState viewState = this.ViewNavigator.ViewState;

			foreach (Doc2PrintItem file in viewState.SelectedGenericFiles.OfType<Doc2PrintItem>())
			{
                if (!file.Copied)
                {
				    file.Copy();
                }
			}
		}
	}
}
