/*
 * Builds the opening steps of a new order: service type selection, paper media selection, then a
 * product selection step only when settings call for it. The decision reads app settings and the
 * stored Settings record through a short-lived UnitOfWork. Whatever the settings, the flow
 * continues with NewtOrderWithoutPrintProductViewTask.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class NewOrderViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectKioskServiceTypeViewStep());
            add(new SelectPaperMediaTypeViewStep());
     
            // The UnitOfWork serves only this settings lookup and is disposed before the method
            // returns.
            using (var uow = new UnitOfWork())
            {
                var showProductSelection = false;

                if (DiLandApp.Core.SelectPrintProductsBeforePhotos)
                    showProductSelection = true;

                // Museum kiosk mode takes its own default category, and any other mode uses
                // DefaultProductPresentationCategory. Only one GetSettings call runs.
                var presentationCategory = DiLandApp.Core.Settings.KioskMode == KioskMode.Museum
                    ? Settings.GetSettings(uow).MuseumModeDefaultPresentationCategory
                    : Settings.GetSettings(uow).DefaultProductPresentationCategory;

                if (!presentationCategory.ContainsOnlyPrintProducts)
                    showProductSelection = true;

                // Any one of three conditions turns selection on, and none turns it off. Example:
                // the flag is off and the category holds only print products, but the mode is
                // CategorySelect and the category has subcategories, so the step is added.
                if (DiLandApp.Core.Settings.PrintProductSelectionMode == PrintProductSelectionMode.CategorySelect ||
                    DiLandApp.Core.Settings.PrintProductSelectionMode == PrintProductSelectionMode.EasyPrintSelect)
                {
                    if (presentationCategory.ContainsCategories)
                        showProductSelection = true;
                }

                if (showProductSelection)
                    add(new SelectProductViewStep(SelectProductMode.SkipPrintsProduct, DiLandApp.Core.Settings.CanSelectLanguage));
            }
        
        }
        
        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new NewtOrderWithoutPrintProductViewTask();
        }

    }
}
