/*
 * Describes the Fuji profile with a fixed id, the name Fuji, three profile-wide properties and two
 * per-product properties, plus a factory for FujiOutputProfile. DefaultValues here is the Fuji
 * class declared beside FujiOutputProfile.
 */
using System;
using System.Collections;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Fuji
{
    /// <summary>
    /// Summary description for FujiOutputProfileDescriptor.
    /// </summary>
    public class FujiOutputProfileDescriptor : OutputProfileDescriptor
    {
        public FujiOutputProfileDescriptor()
        {
        }

        #region Abstract implementation
        public override string UniqueId
        {
            get
            {
                // non toccare questo valore, identifica univocamente il profilo nel db
                return "00027bee-7211-4b05-9b97-747d8a15acf1";
            }
        }


        public override string Name
        {
            get
            {
                return "Fuji";
            }
        }

        public override ProfilePropertyInfo[] GetCustomProperties()
        {
            // Names must match the keys the FujiOutputProfile constructor reads: DeviceName,
            // Folder and UseFujiAutoCorrection.
            return new ProfilePropertyInfo[] {
                new ProfilePropertyInfo("DeviceName", "Nome", DefaultValues.DeviceName, true, ProfilePropertyType.Text),
                new ProfilePropertyInfo("Folder", "Cartella di destinazione", DefaultValues.Folder, true, ProfilePropertyType.Directory),
                new ProfilePropertyInfo("UseFujiAutoCorrection", "Usa correzione automatica Fuji", DefaultValues.UseFujiAutoCorrection, true, ProfilePropertyType.Boolean)
			};
        }

        /// <summary>
        /// Per-product settings that FujiOutputProfile reads from each line's ProductOutputProfile.
        /// SizeName feeds the SizeName entry of condition.txt, falling back to the product code
        /// there, and Correct is one input to DSC_Cnk.
        /// </summary>
        public override ProfilePropertyInfo[] GetProductCustomProperties()
        {
            return new ProfilePropertyInfo[] {
                new ProfilePropertyInfo("SizeName", "Formato", string.Empty, false, ProfilePropertyType.Text),
                new ProfilePropertyInfo("Correct", "Correzione automatica", false, false, ProfilePropertyType.Boolean)
			};
        }


        public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties)
        {
            return new FujiOutputProfile(name, customProperties);
        }
        #endregion
    }
}
