/*
 * Describes the RTP output profile: a fixed identifier and name, the store-level and per-product
 * custom properties the profile accepts, and a factory that builds an RTPOutputProfile from a name
 * and the filled-in property values.
 */
namespace ValnoRa.DiLand.OutputProfiles.RTP {
	public class RTPOutputProfileDescriptor : OutputProfileDescriptor {
		#region OutputProfileDescriptor Members

		public override string UniqueId {
			get { return "7dab6900-ade9-431f-987a-fc124f1972e5"; }
		}

		public override string Name {
			get { return "RTP"; }
		}

		/// <summary>
		/// Seven store-level properties. The first four pass true as the fourth argument and the
		/// last three pass false. Only StartNumber is typed as an integer, so its default is 0
		/// rather than an empty string.
		/// </summary>
		public override ProfilePropertyInfo[] GetCustomProperties() {
			ProfilePropertyInfo[] properties = new ProfilePropertyInfo[7];
			properties[0] = new ProfilePropertyInfo("Name", "Nome negozio", string.Empty, true , ProfilePropertyType.String);
			properties[1] = new ProfilePropertyInfo("Number", "Codice negozio", string.Empty, true , ProfilePropertyType.String);
			properties[2] = new ProfilePropertyInfo("Zone", "Zona", string.Empty, true , ProfilePropertyType.String);
			properties[3] = new ProfilePropertyInfo("Group", "Codice azienda", string.Empty, true , ProfilePropertyType.String);
			properties[4] = new ProfilePropertyInfo("Email", "E-mail", string.Empty, false , ProfilePropertyType.String);
			properties[5] = new ProfilePropertyInfo("Suffix", "Suffisso numero di busta", string.Empty, false , ProfilePropertyType.String);
			properties[6] = new ProfilePropertyInfo("StartNumber", "Numero di partenza", 0 , false , ProfilePropertyType.Integer);
			return properties;
		}

		/// <summary>
		/// Per-product Format and Paper, both optional strings with empty defaults.
		/// </summary>
		public override ProfilePropertyInfo[] GetProductCustomProperties() {
			ProfilePropertyInfo[] properties = new ProfilePropertyInfo[2];
			properties[0] = new ProfilePropertyInfo("Format", "Formato", string.Empty, false , ProfilePropertyType.String);
			properties[1] = new ProfilePropertyInfo("Paper", "Carta", string.Empty, false , ProfilePropertyType.String);
			return properties;
		}

		/// <summary>
		/// The hashtable carries the values keyed by the property names declared above.
		/// </summary>
		public override OutputProfile CreateOutputProfile(string name, System.Collections.Hashtable customProperties) {
			return new RTPOutputProfile(name, customProperties);
		}
		#endregion
	}
}
