/*
 * Supplies the editing behaviour for digital signage resources that are children of a
 * multi-resource presenter. The base controller reads its items through the selector passed in the
 * constructor, which returns the presenter's Children collection. For each resource, an object
 * action for editing messages is offered only when the resource's parent supports texts. That
 * action opens a dialog whose editor is built on a DigitalSignageTextController for the resource
 * and shares the resource's session. The list of creatable types offers five signage kinds.
 */
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class DigitalSignageResourceController : AggregatedDomainObjectController<DigitalSignageResource, DigitalSignageMultiResourcePresenter>
	{
		private readonly DigitalSignageMultiResourcePresenter multiResourcePresenter;

		/// <summary>
		/// The selector tells the base controller which collection of the presenter holds the
		/// resources it lists and edits.
		/// </summary>
		public DigitalSignageResourceController(DigitalSignageMultiResourcePresenter multiResourcePresenter) :
			base(multiResourcePresenter, parent => parent.Children)
		{
			this.multiResourcePresenter = multiResourcePresenter;			
		}


        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner,
			DomainObject obj)
		{
			var result = new List<EditObjectPropertiesAction>();
			// The cast throws if the object passed in is not a DigitalSignageResource, and the
			// next line assumes Parent is set.
			var resource = (DigitalSignageResource)obj;

			// When the parent does not support texts, the returned list is empty and no action is
			// shown for the resource.
			if (resource.Parent.SupportsTexts)
            {
                result.Add(new EditObjectPropertiesAction("S_Config_DigitalSignage_Messages", delegate
                                                                   {
                                                                       // Casting the resource's session to UnitOfWork means
                                                                       // the text editor works in the same unit of work as
                                                                       // the resource, so text edits join the resource's
                                                                       // pending changes.
                                                                       var view = new EditDomainObjectsView(
                                                                           new DigitalSignageTextController(resource), (UnitOfWork) resource.Session);
                                                                       ViewUtils.OpenDialog(owner, "S_Config_DigitalSignage_Messages", view,
															  null);
                                                                   }));
            }
			return result;
		}


        /// <summary>
        /// Both branches list the same five types, so the IsIxvonoQuickLab setting does not change
        /// what can be created.
        /// </summary>
        protected override ICollection<DomainObjectCreableType> GetCreableTypes()
        {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                return new List<DomainObjectCreableType>
                           {
                               DomainObjectCreableType.FromType(typeof (DigitalSignageAnimation)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageSequence)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageImage)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageRandomImage)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageMedia))
                           };
            }
            else
            {
                return new List<DomainObjectCreableType>
                           {
                               DomainObjectCreableType.FromType(typeof (DigitalSignageAnimation)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageSequence)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageImage)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageRandomImage)),
                               DomainObjectCreableType.FromType(typeof (DigitalSignageMedia))
                           };
            }
        }

	}
}
