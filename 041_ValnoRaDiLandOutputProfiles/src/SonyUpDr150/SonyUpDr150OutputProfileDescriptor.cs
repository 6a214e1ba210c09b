/*
 * Describes the UP-DR150/200 output profile to the host: a fixed id and display name, two
 * profile-level properties (printer id 1 to 4 and the even-copies flag), one per-product PaperSize
 * choice whose four values match the keys SonyUpDr150OutputProfile compares against, and a factory
 * that builds that profile from a name and property set.
 */
using System;
using System.Collections;
using ValnoRa.Common;
using ValnoRa.DiLand;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	/// <summary>
	/// Summary description for SonyUpDr150OutputProfileDescriptor.
	/// </summary>
	public class SonyUpDr150OutputProfileDescriptor:OutputProfileDescriptor
	{
		#region OutputProfileDescriptor Membri di

		public override string UniqueId 
		{
			get{return "54e8718a-172a-464f-bab3-e9a993df2d75";}
		}

		public override string Name
		{
			get{return "Sony UP-DR150/200";}
		}
		
		public override ProfilePropertyInfo[] GetCustomProperties() 
		{
			return new ProfilePropertyInfo[]
				{
					new ProfilePropertyInfo("PrinterId","Id stampante","1",true,ProfilePropertyType.ChoiceCombo,new string[]{"1","2","3","4"}),
					new ProfilePropertyInfo("EvenCopies","Richiedi stampe pari per spreco ribbon",false,true,ProfilePropertyType.Boolean)
				};
		}
		public override ProfilePropertyInfo[] GetProductCustomProperties()
		{
			return new ProfilePropertyInfo[]{
				new ProfilePropertyInfo("PaperSize","Formato",string.Empty,true,ProfilePropertyType.ChoiceCombo,
					new string[]{"3.5x5","4x6","5x7","6x8"})
			};
		}
		public override OutputProfile CreateOutputProfile(string name,Hashtable customProperties)
		{
			return  new SonyUpDr150OutputProfile(name,customProperties);
		}

		/// <summary>
		/// False; ExportOrder prepares each order line itself as it converts it.
		/// </summary>
		public override bool PrepareAllLinesBeforeProcess()
		{
			return false;
		}

		#endregion OutputProfileDescriptor Membri di

		
	}
}
