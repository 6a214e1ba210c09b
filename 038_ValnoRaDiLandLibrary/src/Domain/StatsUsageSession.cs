/*
 * Records one usage session with its start and finish times, the reason it ended and its usage
 * type, on top of the inherited registration time and upload flag.
 */
using System;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
	public class StatsUsageSession : StatsBase {
		public StatsUsageSession(Session session)
			: base(session) { }

		#region Properties

		[Stats]
		public DateTime FinishedOn {
			get { return GetPropertyValue<DateTime>("FinishedOn"); }
			set { SetPropertyValue("FinishedOn", value); }
		}

		[Stats]
		public DateTime StartedOn {
			get { return GetPropertyValue<DateTime>("StartedOn"); }
			set { SetPropertyValue("StartedOn", value); }
		}

		/// <summary>
		/// Free text; no fixed set of values is enforced here.
		/// </summary>
		[Stats]
		public string TerminationReason {
			get { return (string)(GetPropertyValue("TerminationReason")); }
			set { SetPropertyValue("TerminationReason", value); }
		}

		[Stats]
		public UsageType UsageType {
			get { return GetPropertyValue<UsageType>("UsageType"); }
			set { SetPropertyValue("UsageType", value); }
		}

		#endregion

		#region Plui

		#endregion
	}
}
