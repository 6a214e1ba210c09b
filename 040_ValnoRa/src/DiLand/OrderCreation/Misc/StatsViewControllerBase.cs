/*
 * Base for statistics definitions: subclasses supply the SQL skeleton and the field list, and the
 * two public methods split that list by IsAggregate.
 */
using System.Collections.Generic;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;


namespace ValnoRa.DiLand.OrderCreation.Misc {
	public abstract class StatsViewControllerBase {
		public abstract string GetQuery();

		protected abstract ICollection<StatsQueryField> GetFields();

		/// <summary>
		/// GetFields runs anew on each call, so the feature checks and captions reflect the moment
		/// of the call.
		/// </summary>
		public ICollection<StatsQueryField> GetGroupByFields() {
			return GetFields().Where(x => x.IsAggregate).ToList();
		}

		public ICollection<StatsQueryField> GetSelectFields() {
			return GetFields().Where(x => !x.IsAggregate).ToList();
		}
	}
}
