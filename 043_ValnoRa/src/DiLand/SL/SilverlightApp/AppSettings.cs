/*
 * Holds application-wide configuration values marked for data-contract serialization. Each
 * property is also tagged with a DomainField key and field type. Save persists the current
 * instance through StoredObject to the configuration file path taken from
 * DiLandRepository.Current.
 */
using ValnoRa.DiLand.SL.SilverlightApp.Domain;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    [System.Runtime.Serialization.DataContract]
    public class AppSettings
    {
        /// <summary>
        /// Sets the defaults a new instance starts with: orders are kept for 10 days and cut
        /// helpers are off. Every other property keeps its type default until it is assigned.
        /// </summary>
        public AppSettings()
        {
            NumberOfDaysBeforeOrdersElimination = 10;
            PrintCutHelpers = false;
        }

        /// <summary>
        /// Each DomainField pairs a settings key string with a DomainFieldType that matches the
        /// kind of value the property holds, such as Boolean, Integer or ColorProfile.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_Settings_AutoRedEyeCorrectionMode", DomainFieldType.AutoRedEyeCorrectionMode)]
        public AutoRedEyeCorrectionMode AutoRedEyeCorrectionMode { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_OutputProfileChannels_CanSplitBetweenPrinters", DomainFieldType.Boolean)]
        public bool CanSplitBetweenPrinters { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_Products_PassportPhotos_PrintCutHelpers", DomainFieldType.Boolean)]
        public bool PrintCutHelpers { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_IxvonoOutputProfile_IxvonoResolution", DomainFieldType.IxvonoResolution)]
        public IxvonoResolution IxvonoResolution { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_CXColorProfile", DomainFieldType.ColorProfile)]
        public string DS40ColorProfile { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DS620ColorProfile", DomainFieldType.ColorProfile)]
        public string DS620ColorProfile { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_CXWColorProfile", DomainFieldType.ColorProfile)]
        public string DS80ColorProfile { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DS80DUPColorProfile", DomainFieldType.ColorProfile)]
        public string DS80DUPColorProfile { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_Settings_Language", DomainFieldType.Language)]
        public string Language { get; set; }
        /// <summary>
        /// A day count that defaults to 10 in the constructor; it is a plain int with no range
        /// check here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_Settings_NumberOfDaysBeforeOrdersElimination", DomainFieldType.Integer)]
        public int NumberOfDaysBeforeOrdersElimination { get; set; }
        [DomainField("S_Config_Settings_ProductNameUnitOfMeasure", DomainFieldType.ProductNameUnitOfMeasure)]
        [System.Runtime.Serialization.DataMember]
        public ProductNameUnitOfMeasure ProductNameUnitOfMeasure { get; set; }
        [System.Runtime.Serialization.DataMember]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_CYColorProfile", DomainFieldType.ColorProfile)]
        public string RX1ColorProfile { get; set; }

        /// <summary>
        /// Wraps this instance in a StoredObject and writes it to the full path of the repository's
        /// configuration file. DiLandRepository.Current and its ConfigurationFile are read on every
        /// call, so both must exist before saving.
        /// </summary>
        public void Save()
        {
            var storedObject = new StoredObject<AppSettings>(this);
            storedObject.SaveTo(DiLandRepository.Current.ConfigurationFile.FullName);
        }
    }
}
