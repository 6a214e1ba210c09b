using System;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    /// <summary>
    /// Printing a document (ViewState.Doc2PrintProduct): the customer's source, the document, its
    /// copy into the order and its line; the order is then completed as any other.
    /// </summary>
    internal class Doc2PrintViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectPhotoSourceViewStep(true));
            CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(add);
            // One document: the order line is made from the first one.
            add(new SelectGenericFilesViewStep("S_Views_SelectDoc2PrintFiles_Title", new Range<int>(1, 1)));
            add(new CopyDoc2PrintFilesViewStep());
            add(new CreateDoc2PrintOrderLinesViewStep());
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new CompleteOrderViewTask();
        }
    }
}
