/*
 * Continues a new order whose print product is not yet fixed. It runs photo source selection when
 * needed, then photo selection. After that it adds either a single step offering the default print
 * product or the shared print product selection steps, chosen by HasDefaultProduct.
 * EditPhotosViewTask follows in both cases.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.Controls;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class NewtOrderWithoutPrintProductViewTask : OrderViewTask
    {

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {

            if (!ViewState.HasPhotosLoaded)
            {
                add(new SelectPhotoSourceViewStep(false));
                CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(add);
            }

            add(new SelectPhotosViewStep(PhotoPreviewMode.Original));
            
            //check if has default print product
            var hasDefaultPrintProduct = HasDefaultProduct();

            // Example: a default print product is set but the current category does not contain
            // it, so HasDefaultProduct is false and the shared selection steps are added with
            // true.
            if (hasDefaultPrintProduct)
            {
                //default print product / change print product
                add(new SelectDefaultPrintProductOrChangeViewStep());
            }
            else
            {
                CommonViewSteps.AddSelectPrintProductViewSteps(add, true);
            }

        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new EditPhotosViewTask();
        }

        private bool HasDefaultProduct()
        {

            // Settings are loaded through the view state's UnitOfWork, so both it and
            // ViewState.Category come from the current order state.
            var settings = Settings.GetSettings(ViewState.UnitOfWork);

            // Returns true only when a default print product exists and the current category
            // contains it. A null default stops the check before ContainsProduct is called.
            if (settings.DefaultPrintProduct != null && ViewState.Category.ContainsProduct(settings.DefaultPrintProduct))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

    }
}
