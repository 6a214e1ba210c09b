using System;
using System.Collections;
using ValnoRa.DiLand;

namespace ValnoRa.DiLand.OutputProfiles.Lafot
{
    /// <summary>
    /// Classe descrittore del profilo.
    /// </summary>
    public class LafotOutputProfileDescriptor : OutputProfileDescriptor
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
                return "bc4bc479-72ab-496d-b131-668db995e0cd";
            }
        }

        /// <summary>
        /// Nome del profilo.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Lafot";
            }
        }

        /// <summary>
        /// Elenco delle proprietà personalizzate.
        /// </summary>
        /// <returns>Elenco delle proprietà personalizzate.</returns>
        public override ProfilePropertyInfo[] GetCustomProperties()
        {
            return new ProfilePropertyInfo[] 
            {
                new ProfilePropertyInfo("HotFolder", "Hot folder", DefaultValues.HotFolder, true, ProfilePropertyType.Folder),
                new ProfilePropertyInfo("RotationType", "Tipo di rotazione", DefaultValues.RotationType, true, ProfilePropertyType.Integer),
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
            return new LafotOutputProfile(name, customProperties);
        }
    }
}
