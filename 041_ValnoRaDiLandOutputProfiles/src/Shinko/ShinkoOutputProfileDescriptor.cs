/*
 * Registers the Shinko output profile with its identifier and name. It declares a required
 * PrinterId choice of 1 to 4 and a required per-product PaperSize choice among the three codes
 * used by ShinkoOutputProfile's products. It also provides a factory that builds a
 * ShinkoOutputProfile.
 */
namespace ValnoRa.DiLand.OutputProfiles.Shinko {
	public class ShinkoOutputProfileDescriptor : OutputProfileDescriptor {

		#region OutputProfileDescriptor Members

		public override string UniqueId {
			get { return "6f7f290a-bdfb-4095-848a-0ae556f70a1f"; }
		}

		public override string Name {
			get { return "Shinko"; }
		}

		public override ProfilePropertyInfo[] GetCustomProperties() {
			ProfilePropertyInfo[] properties = new ProfilePropertyInfo[1];
			// The options are strings, but ShinkoOutputProfile reads the value back with
			// DictionaryHelper.GetInteger.
			properties[0] = new ProfilePropertyInfo("PrinterId", "Id stampante", "1", true , ProfilePropertyType.StringList, new string[] {"1","2","3","4"});
			return properties;
		}

		public override ProfilePropertyInfo[] GetProductCustomProperties() {
			ProfilePropertyInfo[] properties = new ProfilePropertyInfo[1];
			properties[0] = new ProfilePropertyInfo("PaperSize", "Formato", "4x6", true , ProfilePropertyType.StringList, new string[] {"4x6", "2L", "6x9"});
			return properties;
		}

		public override OutputProfile CreateOutputProfile(string name, System.Collections.Hashtable customProperties) {
			return new ShinkoOutputProfile(name, customProperties);
		}


		/// <summary>
		/// Returns false, because ExportOrder prepares each line itself with line.Prepare() just
		/// before printing it.
		/// </summary>
		public override bool PrepareAllLinesBeforeProcess() {
			return false;
		}


		#endregion
	}
}
