/*
 * Lists and edits the volumes of one output profile, which the base aggregated controller reads
 * from the profile's Volumes collection.
 */
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class OutputProfileVolumeController : AggregatedDomainObjectController<OutputProfileVolume, OutputProfile>
	{
		private readonly OutputProfile outputProfile;

		public OutputProfileVolumeController(OutputProfile outputProfile) :
			base(outputProfile, parent => parent.Volumes)
		{
			this.outputProfile = outputProfile;
		}
	}
}
