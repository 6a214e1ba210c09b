using System.Runtime.Serialization;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// One sheet to print: a rendered file of an order item (a print or a composition page) with
    /// the media and paper it goes on.
    /// </summary>
    [DataContract]
    public class OrderJob
    {
        [DataMember]
        public bool ApplyCrop { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public bool Glossy { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool IsDemo { get; set; }

        [DataMember]
        public bool IsDuplex { get; set; }

        /// <summary>
        /// False for the back side of a duplex sheet.
        /// </summary>
        [DataMember]
        public bool IsFront { get; set; }

        /// <summary>
        /// The photo id of a print, or the composition id of a composition page.
        /// </summary>
        [DataMember]
        public string ItemId { get; set; }

        [DataMember]
        public string MediaSize { get; set; }

        [DataMember]
        public string OrderId { get; set; }

        [DataMember]
        public string ProductId { get; set; }
    }
}
