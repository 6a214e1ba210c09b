/*
 * Serves as the base for statistics records. Each new record is stamped with the local time and
 * marked as not uploaded. GetUploadCriteria selects the records still waiting to be uploaded.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.Library.Domain {
	[NonPersistent]
	public class StatsBase : DomainObject {
		public StatsBase(Session session)
			: base(session) { }

		#region Properties

		[Stats]
		public DateTime RegisteredOn {
			get { return GetPropertyValue<DateTime>("RegisteredOn"); }
			set { SetPropertyValue("RegisteredOn", value); }
		}

		[Stats]
		public string ReplicationId {
			// Derived from GlobalUniqueId on every read, not stored separately.
			get { return GlobalUniqueId.ToString(); }
		}

		public bool Uploaded {
			get { return GetPropertyValue<bool>("Uploaded"); }
			set { SetPropertyValue("Uploaded", value); }
		}

		#endregion

		public static CriteriaOperator GetUploadCriteria() {
			// Matches Uploaded being null as well as false, so rows whose flag was never written
			// are included too.
			return new GroupOperator(GroupOperatorType.Or, new CriteriaOperator[] { new NullOperator("Uploaded"), new BinaryOperator("Uploaded", false) });
		}

		public override void AfterConstruction() {
			base.AfterConstruction();
			RegisteredOn = DateTime.Now;
			Uploaded = false;
		}
	}
}
