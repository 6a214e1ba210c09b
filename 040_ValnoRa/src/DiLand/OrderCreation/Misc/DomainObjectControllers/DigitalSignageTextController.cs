/*
 * Lists and edits the texts of one digital signage resource, taken from its Texts collection, and
 * shows each text by its Text property.
 */
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class DigitalSignageTextController : AggregatedDomainObjectController<DigitalSignageText, DigitalSignageResource>
	{
		private readonly DigitalSignageResource resource;

		public DigitalSignageTextController(DigitalSignageResource resource) :
			base(resource, parent => parent.Texts)
		{
			this.resource = resource;
		}

		public override string GetDisplayMemberPath()
		{
			return "Text";
		}
	}
}
