using System;
using System.Collections;
using ValnoRa.DiLand;

namespace ValnoRa.DiLand.OutputProfiles.Lab
{
    /// <summary>
    /// Classe descrittore del profilo.
    /// </summary>
    public class LabOutputProfileDescriptor : OutputProfileDescriptor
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
                return "528184e4-ed9d-4929-a7f2-12745f7df9de";
            }
        }

        /// <summary>
        /// Nome del profilo.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Lab";
            }
        }

        /// <summary>
        /// Elenco delle proprietà personalizzate.
        /// </summary>
        /// <returns>Elenco delle proprietà personalizzate.</returns>
        public override ProfilePropertyInfo[] GetCustomProperties()
        {
            // DefaultDisplayFill is required and starts from the shared default value.
            return new ProfilePropertyInfo[] 
            {
                new ProfilePropertyInfo("DefaultDisplayFill", "Disegna il ritaglio di default", DefaultValues.DefaultDisplayFill, true, ProfilePropertyType.Boolean)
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
            // The profile reads its own settings from the table passed in, using the defaults for
            // missing keys.
            return new LabOutputProfile(name, customProperties);
        }
    }
}
