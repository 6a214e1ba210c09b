/*
 * Option step that lists the photographer participations of the current event, sorted by
 * photographer name. Choosing one stores it as the participation in ImportEventPhotosParams and
 * advances to the next view. The step is displayed only when the event supports event
 * photographers.
 */
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEventPhotographerViewStep : SelectOptionViewStep
    {
        public SelectEventPhotographerViewStep()
        {
            this.Title = "S_Views_SelectEventPhotographer_Title";
        }

        protected override bool SupportsNullArgument
        {
            // Returning true lets a null argument reach SelectOption, where the as cast stores a
            // null participation.
            get { return true; }
        }

        protected override void AddOptions(System.Action<Option> add)
        {
            Event @event = this.ViewNavigator.ViewState.Event;
            // Sorting uses Photographer.Name, while the button label uses PhotographerName.
            foreach (EventPartecipation partecipation in @event.Partecipations.OrderBy(x => x.Photographer.Name))
            {
                ButtonContentContext buttonContentContext = new ButtonContentContext(partecipation.PhotographerName);
                add(new Option(buttonContentContext, partecipation));
            }
        }

        protected override bool Display()
        {
            return this.ViewNavigator.ViewState.Event.SupportsEventPhotographers;
        }

        protected override void SelectOption(object argument)
        {
            this.ViewNavigator.ViewState.ImportEventPhotosParams.Partecipation = argument as EventPartecipation;
            this.ViewNavigator.ActivateNextView();
        }

    }
}
