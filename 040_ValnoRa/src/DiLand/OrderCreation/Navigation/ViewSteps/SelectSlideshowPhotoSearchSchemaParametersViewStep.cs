/*
 * Option step that lists the schemas returned by DomainHelper.GetValidSlideshows from the view
 * state's unit of work, each labelled with its FullName. Choosing one stores it as
 * SlideshowEventPhotoSearchSchema and advances. That is the schema
 * SaveSlideshowPhotoSearchSchemaParametersViewStep later overwrites.
 */
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectSlideshowPhotoSearchSchemaParametersViewStep : SelectOptionViewStep
    {
        public SelectSlideshowPhotoSearchSchemaParametersViewStep()
        {
            this.Title = "Seleziona lo slideshow da aggiornare";
        }

        protected override void AddOptions(System.Action<Option> add)
        {
            var unitOfWork = this.ViewNavigator.ViewState.UnitOfWork;
            foreach (EventPhotoSearchSchema eventPhotoSearchSchema in DomainHelper.GetValidSlideshows(unitOfWork))
                add(new Option(new ButtonContentContext(eventPhotoSearchSchema.FullName), eventPhotoSearchSchema));
        }

        protected override void SelectOption(object argument)
        {
            // The direct cast throws InvalidCastException for any argument that is not an
            // EventPhotoSearchSchema; a null argument passes the cast.
            this.ViewNavigator.ViewState.SlideshowEventPhotoSearchSchema = (EventPhotoSearchSchema)argument;
            this.ViewNavigator.ActivateNextView();
        }

    }
}
