/*
 * Offers three property-editing actions for an event: frame presentations, tag presentations, and
 * default products and frames for horizontal and vertical photos. Each action opens a dialog. The
 * first two edit a presentation category in the event's unit of work. The third copies the
 * dialog's four selections back onto the event only in the dialog's callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    public class EventController : DomainObjectController<Event>
    {
        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner,
            DomainObject obj)
        {
            var result = new List<EditObjectPropertiesAction>();
            var locManager = NavigationUtils.GetViewNavigator<OrderViewState>(owner).ViewState.LocManager;

            // The cast throws if the object is not an Event, and every delegate below captures
            // this reference.
            var ev = (Event) obj;
            result.Add(new EditObjectPropertiesAction("S_Config_Products_Frames", delegate
            {
                // The frame category is created lazily in the event's session, so the editor
                // always receives a category to edit.
                if (ev.FramePresentationCategory == null)
                {
                    ev.FramePresentationCategory = new PresentationCategory(ev.Session);
                }
                var view = new EditPresentationCategoryView(new ProductFramePresentationController(ev.FramePresentationCategory),
                                                            ev.UnitOfWork);
                ViewUtils.OpenDialog(owner, "S_Config_Products_Frames", view, delegate { });
            }));

            result.Add(new EditObjectPropertiesAction("Tag", delegate
            {
                var view = new EditPresentationCategoryView(
                    new EventTagPresentationController(ev.GetDefaultTagFamily().TagPresentationCategory), ev.UnitOfWork);
                ViewUtils.OpenDialog(owner, "Tag", view, delegate { });
            }));

            result.Add(new EditObjectPropertiesAction("default", delegate
            {
                var control = new SelectHorizontalAndVerticalProductsAndFramesControl(ev);
                // The defaults are written only inside this callback, so the event keeps its old
                // values until the dialog's callback runs.
                ViewUtils.OpenDialog(owner, "S_Config_Products_DefaultProductsAndFrames", control, delegate
                {
                    ev.DefaultProductForHorizontalPhotos = control.ProductForHorizontalPhotos;
                    ev.DefaultFrameForHorizontalPhotos = control.FrameForHorizontalPhotos;
                    ev.DefaultProductForVerticalPhotos = control.ProductForVerticalPhotos;
                    ev.DefaultFrameForVerticalPhotos = control.FrameForVerticalPhotos;
                });
            }));

			return result;
        }

        protected override void AddActions(Action<DomainObjectControllerAction> add)
        {
            base.AddActions(add);

           
        }
    }
}
