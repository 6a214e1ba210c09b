/*
 * Chooses the editing steps for an existing order line, whose parameters are loaded into the view
 * state first. Composition products get reduced files generated, then either a preview or the
 * Flexy editor. Other products get the Lanrenex editor or the standard one. CompleteOrderViewTask
 * follows.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class EditOrderLineViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new LoadOrderLineViewStateParamsViewStep(null));
            
            // Product is read while the list is being built, not after the load step runs, so it
            // must already be in the view state when AddViewSteps is called.
            if (base.ViewState.Product.IsComposition) 
            {
                @add(new GenerateReducedFilesViewStep(null));
                
                if (base.ViewState.DisplayPreviewCompositionView)
                {
                    @add(new PreviewCompositionViewStep());
                }
                else
                {
                    @add(new FlexyCompositionEditorViewStep());
                }
            }
            else
            {
                if (DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    @add(new LanrenexEditPhotosViewStep());
                }
                else
                {
                    @add(new EditPhotosViewStep());
                }
            }
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new CompleteOrderViewTask();
        }
    }
}
