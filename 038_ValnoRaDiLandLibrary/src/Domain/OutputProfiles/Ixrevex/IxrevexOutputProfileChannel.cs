/*
 * Channel of an Ixrevex profile that carries a Code, stored as a custom property. The process job
 * uses this Code as the last folder of each order line's output path.
 */
using ValnoRa.Base.Utils;
using DevExpress.Xpo;
using System;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixrevex
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class IxrevexOutputProfileChannel : OutputProfileChannel
	{
		public IxrevexOutputProfileChannel(Session session) : base(session) { }
		public IxrevexOutputProfileChannel(Session session, string code)
			: this(session)
		{
			Code = code;
		}
		[NonPersistent]
		[Exportable]
		[DomainField("Codice", DomainFieldType.String)]
		public string Code
		{
			get { return GetCustomPropertyValue<string>("Code", null); }
			set { SetCustomPropertyValue("Code", value); }

		}

		public override string GetCustomFields()
		{
			return "Code";
		}
	}
}
