/*
 * Describes the Windows Printer output profile to the host: a fixed id and display name, and the
 * profile-level settings that WindowsPrinterOutputProfile's constructor reads. It also lists the
 * per-product settings read during export and provides a factory that builds the profile from
 * stored values.
 */
using System;
using System.Collections;

using ValnoRa.DiLand;

namespace ValnoRa.DiLand.OutputProfiles.WindowsPrinter
{
	public class WindowsPrinterOutputProfileDescriptor : OutputProfileDescriptor
	{
        public override string UniqueId {
            get { return "38dc8a96-c662-4eab-a59d-18dff3212177"; }
        }

        public override string Name {
            get { return "Windows Printer"; }
        }

        /// <summary>
        /// These keys must match those read in the profile constructor. PrintSystem defaults to 0,
        /// which the profile treats as Auto and resolves from the printer name.
        /// </summary>
        public override ProfilePropertyInfo[] GetCustomProperties() {
            ProfilePropertyInfo[] properties = new ProfilePropertyInfo[4];
            properties[0] = new ProfilePropertyInfo("PrinterName",
                "Nome della stampante", "",
                true, ProfilePropertyType.String);
            properties[1] = new ProfilePropertyInfo("PrintSystem",
                "Modalità di stampa", 0,
                false, ProfilePropertyType.Int);
            properties[2] = new ProfilePropertyInfo("FlipHorizontal",
                "Flip orizzontale", false,
                false, ProfilePropertyType.Boolean);
            properties[3] = new ProfilePropertyInfo("FlipVertical",
                "Flip verticale", false,
                false, ProfilePropertyType.Boolean);
            return properties;
        }

        public override ProfilePropertyInfo[] GetProductCustomProperties()
        {
            // PaperSize matches the names that GetProfileProducts stores. EvenMode takes the
            // profile's mode values 0 to 3, where 0 means no padding or even request.
            ProfilePropertyInfo[] properties = new ProfilePropertyInfo[2];
            properties[0] = new ProfilePropertyInfo("PaperSize",
                "Formato", "",
                false, ProfilePropertyType.PaperSize);            
            properties[1] = new ProfilePropertyInfo("EvenMode",
                "Pagine dispari", 0,
                false, ProfilePropertyType.Int);
            return properties;
        }

        public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties) {                        
            // The stored property table is passed straight to the profile, which fills in defaults
            // for missing keys.
            return new WindowsPrinterOutputProfile(name, customProperties);
        }

        public override bool IsWindowsPrinter()
        {
            return true;
        }

        public override bool PrepareAllLinesBeforeProcess()
        {
            return false;
        }
	}
}
