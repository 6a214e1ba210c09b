/*
 * Records a statistics event that adds only a text description to the inherited registration time
 * and upload flag.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
	public class StatsEvent : StatsBase {
		public StatsEvent(Session session)
			: base(session) { }

		#region Properties

		[Stats]
		public string Description {
			get { return (string)(GetPropertyValue("Description")); }
			set { SetPropertyValue("Description", value); }
		}

		#endregion

		#region Plui

		#endregion
	}
}
