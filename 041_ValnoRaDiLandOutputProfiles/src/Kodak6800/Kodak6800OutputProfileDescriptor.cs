using System;
using System.Collections;
using ValnoRa.DiLand;

namespace ValnoRa.DiLand.OutputProfiles.Kodak6800
{
    /// <summary>
    /// Classe descrittore del profilo.
    /// </summary>
    public class Kodak6800OutputProfileDescriptor : OutputProfileDescriptor
    {
        /// <summary>
        /// Identificativo univoco del profilo.
        /// </summary>
        public override string UniqueId
        {
            get
            {
                // The profile is identified by this fixed value, so changing it detaches profiles
                // already configured with it.
                return "2c1ee0cb-47a6-44b6-b0be-60fe76bac259";
            }
        }

        /// <summary>
        /// Nome del profilo.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Kodak Photo Printer 6800";
            }
        }

        /// <summary>
        /// Elenco delle proprietà personalizzate.
        /// </summary>
        /// <returns>Elenco delle proprietà personalizzate.</returns>
        public override ProfilePropertyInfo[] GetCustomProperties()
        {
            // PrinterName is required and shown as a combo; it starts empty, so it has no usable
            // default.
            return new ProfilePropertyInfo[] 
            {
                new ProfilePropertyInfo("PrinterName", "Nome della stampante", String.Empty, true, ProfilePropertyType.Combo)
            };
        }

        /// <summary>
        /// Elenco delle proprietà personalizzate a livello di prodotto.
        /// </summary>
        /// <returns>Elenco delle proprietà personalizzate a livello di prodotto.</returns>
        public override ProfilePropertyInfo[] GetProductCustomProperties()
        {
            // Per-product properties are optional; PaperSize starts empty and EvenMode starts at
            // 0.
            return new ProfilePropertyInfo[] 
            {
                new ProfilePropertyInfo("PaperSize", "Formato", String.Empty, false, ProfilePropertyType.String),
                new ProfilePropertyInfo("EvenMode", "Pagine dispari", 0, false, ProfilePropertyType.Integer)
            };
        }

        /// <summary>
        /// Crea un'istanza del profilo di esportazione.
        /// </summary>
        /// <param name="name">Nome.</param>
        /// <param name="customProperties">Proprietà personalizzate.</param>
        /// <returns>Istanza del profilo di esportazione.</returns>
        public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties)
        {
            return new ValnoRa.DiLand.OutputProfiles.Kodak6800.Kodak6800OutputProfile(name, customProperties);
        }

        /// <summary>
        /// Indica se il descrittore è di una stampante presente tra i dispositivi windows.
        /// </summary>
        /// <returns>true se il descrittore è di una stampante presente tra i dispositivi windows.</returns>
        public override bool IsWindowsPrinter()
        {
            // Returning true marks this profile as driving a printer that Windows has installed.
            return true;
        }

        /// <summary>
        /// Returning false means order lines are not all prepared before processing starts.
        /// </summary>
        public override bool PrepareAllLinesBeforeProcess()
        {
            return false;
        }
    }
}
