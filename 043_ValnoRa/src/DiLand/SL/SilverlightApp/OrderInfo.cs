/*
 * Describes a saved order for listing, serialized as a data contract; ToString shows the name and
 * directory and flags deleted orders, as in Summer (0012) DELETED.
 */
using System;
using System.Runtime.Serialization;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    [DataContract]
    public class OrderInfo
    {
        [DataMember]
        public string OrderId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime DateTime { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public ServerInterface.PaperType PaperType { get; set; }

        [DataMember]
        public string DirectoryName { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        public override string ToString()
        {
            // An order that is not deleted prints with no suffix.
            return string.Format("{0} ({1}){2}", Name, DirectoryName, IsDeleted ? " DELETED" : "");
        }
    }
}
