/*
 * Ixrevex output profile, stored in its parent's table. It supplies the jobs and channel type for
 * this output and turns off borders, enlarging and reducing. All order lines may share an
 * envelope, and products can't be created by hand.
 */
using System;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;
using Org.Mentalis.Files;
using ValnoRa.DiLand.Library.Components;
using System.IO;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixrevex
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	[CreableType("Ixrevex")]
	public class IxrevexOutputProfile : MinilabOutputProfile
	{
		public IxrevexOutputProfile(Session session) : base(session) { }

		public override bool CanManuallyCreateProducts
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Kept as a custom property rather than a column. The download job appends it to the
		/// catalog URL as the code parameter.
		/// </summary>
		[NonPersistent]
		[Exportable(Overwrite = false)]
		[DomainField("Codice rivenditore", DomainFieldType.String)]
		public string ShopCode
		{
			get { return GetCustomPropertyValue<string>("ShopCode", null); }
			set { SetCustomPropertyValue("ShopCode", value); }
		}



		public override void AfterConstruction()
		{
			base.AfterConstruction();
			this.Name = "Ixrevex";
			// Default destination is a "Ixrevex" folder at the root of the drive holding the system
			// folder.
			this.Destination = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Ixrevex");
		}

		public override bool ApplyWhiteBorders()
		{
			return false;
		}

		public override bool CanEnlarge()
		{
			return false;
		}

		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
		{
			return true;
		}

		public override bool CanReduce()
		{
			return false;
		}


		public override string GetCustomFields()
		{
			// Comma-separated names of the properties held as custom fields.
			return "ShopCode,Destination";
		}

		/// <summary>
		/// Passes the Oid, not the object, so the job reloads the profile in its own Session.
		/// </summary>
		public override Job GetDownloadUpdatesFromServerJob()
		{
			return new DownloadIxrevexUpdatesFromServerJob(Oid);
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof(IxrevexOutputProfileChannel);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			return new IxrevexProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
		}

		public override Job GetUpdateProductsJob(bool forceRegeneration)
		{
			return new UpdateIxrevexProductsJob(LocalDirectory, forceRegeneration);
		}




	}
}
