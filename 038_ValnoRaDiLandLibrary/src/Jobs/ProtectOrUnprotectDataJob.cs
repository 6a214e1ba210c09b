/*
 * Applies or removes protection on every Order and TransferOrder in the database, handling both
 * through IProtectable. The constructor flag picks the action: true calls
 * ProtectOrUnprotectByStatus on each item, and false calls Unprotect.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Jobs
{
	public class ProtectOrUnprotectDataJob : Job
	{
		#region Variables

		private readonly bool protect = true;

		#endregion

		#region Constructors

		public ProtectOrUnprotectDataJob(bool protect)
		{
			this.protect = protect;
		}

		#endregion Constructors

		#region Overrides

		protected override void OnExecute()
		{
			using (var session = new Session())
			{
				var protectables = new List<IProtectable>();
				protectables.AddRange(new XPCollection<Order>(session).ToList());
				protectables.AddRange(new XPCollection<TransferOrder>(session).ToList());
				foreach (var protectable in protectables)
				{
					// Called before each item, so the base job's status check runs once per order
					// or transfer order.
					CheckStatus(true);
					if (protect == true)
					{
						protectable.ProtectOrUnprotectByStatus();
					}
					else
					{
						protectable.Unprotect();
					}
				}
			}

		}

		#endregion	
	}
}
