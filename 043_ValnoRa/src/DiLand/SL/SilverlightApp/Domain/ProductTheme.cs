/*
 * Groups a named set of backgrounds with a background mode, serialized as a data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    [DataContract]
    public class ProductTheme
    {
        /// <summary>
        /// A theme built in code starts with an empty, non-null background list.
        /// </summary>
        public ProductTheme()
        {
            Backgrounds = new List<ProductBackground>();
        }

        [DataMember]
        public ProductThemeBackgroundMode BackgroundMode { get; set; }

        [DataMember]
        public List<ProductBackground> Backgrounds { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
