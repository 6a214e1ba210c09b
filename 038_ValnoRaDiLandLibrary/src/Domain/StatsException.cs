/*
 * Records an error report whose exception text is stored in a column of unlimited size, alongside
 * the inherited registration time and upload flag.
 */
using System;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
	/// <summary>
	/// Rapporto di errore.
	/// </summary>
	public class StatsException : StatsBase {
		public StatsException(Session session)
			: base(session) { }

		#region Properties

		[Stats]
		[Size(SizeAttribute.Unlimited)]
		public string Exception {
			get { return (string)(GetPropertyValue("Exception")); }
			set { SetPropertyValue("Exception", value); }
		}

		#endregion

		#region Plui

		#endregion
	}
}
