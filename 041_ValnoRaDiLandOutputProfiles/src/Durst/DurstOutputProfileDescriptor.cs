/*
 * Describes the Durst profile with a fixed id and name and one editable Folder property that
 * defaults to the Durst folder. It also supplies a factory that builds a DurstOutputProfile from
 * stored properties, and GetDefaultVisible returns false.
 */
using System.Collections;
using System.Windows.Forms;
using DevExpress.Xpo;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Durst
{
	/// <summary>
	/// Summary description for DurstOutputProfileDescriptor.
	/// </summary>
	public class DurstOutputProfileDescriptor : OutputProfileDescriptor
	{
		public DurstOutputProfileDescriptor()
		{
		}

		#region Abstract implementation

		public override string UniqueId
		{ 
			get
			{
				return "ad9b354b-3143-418c-a7c7-1601a5e0e9d1";
			}
		}


		public override string Name
		{ 
			get
			{
				return "Durst";
			}
		}


		public override ProfilePropertyInfo[] GetCustomProperties()
		{
			// The key Folder must match the key the DurstOutputProfile constructor reads;
			// otherwise the profile falls back to the default folder.
			return new ProfilePropertyInfo[]{
            new ProfilePropertyInfo("Folder", "Cartella di destinazione", DefaultValues.Folder, true, ProfilePropertyType.Directory)
			};
		}


		public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties)
		{
			return new DurstOutputProfile(name, customProperties);
		}


        public override bool GetDefaultVisible()
        {
            return false;
        }

		#endregion
	}
}
