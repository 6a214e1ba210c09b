/*
 * Offers one empty option with a null argument. Choosing it loads event photos in a fresh unit of
 * work and picks the first event having both slideshow photos and tags. If one exists, the view
 * state's media group is set to it for the current order. Navigation advances either way; with no
 * match the media group is left unchanged.
 */
using System;
using System.Linq;

using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Diagnostics.Contracts;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectFunEventViewStep : SelectOptionViewStep
    {
        public SelectFunEventViewStep()
        {
            this.Title = "S_Views_SelectEvent_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext(), null));
        }

        protected override void SelectOption(object argument)
        {
            UnitOfWork unitOfWork = new UnitOfWork();
            EventPhotoContext context = new EventPhotoContext(unitOfWork);
            context.GetSlideshowPhotos("*");
            // FirstOrDefault yields null when no event has both photos and tags, which the
            // following check handles.
            IOrderableEvent orderableEvent = context.GetEvents().Where(x => x.GetSlideshowPhotos().Count > 0 && x.GetTags().Count > 0).FirstOrDefault();
            if (orderableEvent != null)
            {
                ViewNavigator.ViewState.MediaGroup = new OutputProfileEventPriroTiadiaGroup(ViewNavigator.ViewState.Order, orderableEvent);
            }
            ViewNavigator.ActivateNextView();
        }
    }
}
