/*
 * Helpers that append recurring sequences of view steps to a task through the caller's add
 * delegate, so several view tasks can reuse the same sequences. Steps are appended in the order
 * written, so where a task calls a helper decides where those steps fall among its own. The class
 * keeps no state.
 */
using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Fornisce alcuni metodi di convenienza per facilitare l'aggiunta di alcune <see cref="ViewStep{OrderViewState}"/> tipiche.
	/// </summary>
	internal static class CommonViewSteps
	{
		internal static void AddEndUserInformationViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			// In the WithMediaCards kiosk mode the method returns before adding anything, so the
			// task gets none of the four end-user steps.
			if (DiLandApp.Core.Settings.KioskMode == KioskMode.WithMediaCards)
				return;

			add(new EndUserInformationViewStep(true, true));
			add(new TypeEmailForTicketViewStep());
			add(new OrderNotesViewStep());
			add(new SaveMarketingEndUserDetailsViewStep());
		}
		internal static void AddNewTabViewSteps(Action<ViewStep<OrderViewState>> add, String searchTitle = null)
		{
			add(new PrepareProductFramesViewStep());
			add(new StateResettingViewStep());
			add(new StartingKioskOrderViewStep());
			add(new HideProductsViewStep());
			add(new DummyViewStep());

		}
		internal static void AddRemoveDevicesViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			add(new StoppingOrderWorkersViewStep());
			add(new RemoveRemovableMediaViewStep(null, true));
			add(new RemoveWiaDeviceViewStep());
		}
		/// <summary>
		/// searchTitle goes to the parameters step unchanged; it is null when omitted, and callers
		/// pass either resource keys or literal text.
		/// </summary>
		internal static void AddSearchEventPhotosViewSteps(Action<ViewStep<OrderViewState>> add, String searchTitle = null)
		{
			add(new SearchEventPhotosParametersViewStep(searchTitle));
			add(new SearchingEventPhotosViewStep());
			add(new NoEventPhotosFoundViewStep());
		}
		internal static void AddSelectPhotoSourceCategoryGoindBackViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			add(new DisableKisMediaGoingBackViewStep());
		}
		internal static void AddSelectPrintProductViewSteps(Action<ViewStep<OrderViewState>> add, Boolean selectProduct)
		{
			// When selectProduct is false, the product selection step is skipped and the sequence
			// begins at paper type selection.
			if (selectProduct)
				add(new SelectProductViewStep(SelectProductMode.Continue, true));
			add(new SelectPaperTypeViewStep());
			add(new SelectIDPhotoCardGraphicViewStep());
			add(new SelectProductFrameViewStep());
			add(new SelectFitOrFillViewStep());
			add(new FitOrFillImagesWarningViewStep());
			add(new SetProductToSelectedPhotosViewStep());
			add(new AutoSortPhotosViewStep());
			add(new SortPhotosViewStep());
		}
	}
}
