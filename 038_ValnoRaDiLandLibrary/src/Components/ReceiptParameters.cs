/*
 * Holds the text and switches printed on a receipt: shop lines, title, description lines, message,
 * footers, and flags for EAN codes, QR code, GS1 DataMatrix, file names and A4 order envelopes.
 * The Serializable attribute lets it be persisted or passed around as a single object.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;
using Rebex.Net;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Parametri che vengono stampati sullo scontrino
    /// </summary>
    [Serializable]
    public class ReceiptParameters
    {
        /// <summary>
        /// Every member is an auto-property with no initializer or validation, so strings start as
        /// null and flags as false until they are set.
        /// </summary>
        public string DescriptionLine1 { get; set; }
        public string DescriptionLine2 { get; set; }
        public Boolean EanCodes { get; set; }
        public String Footer { get; set; }
        public String Footer2 { get; set; }
        public Boolean GS1DataMatrix { get; set; }
        public String GS1DataMatrix91 { get; set; }
        public String Message { get; set; }
        public Boolean PrintFileNames { get; set; }
        public Boolean PrintOrderEnvelopeA4 { get; set; }
        public Boolean QRCode { get; set; }
        public String Shop1 { get; set; }
        public String Shop2 { get; set; }
        public String Shop3 { get; set; }
        public String Shop4 { get; set; }
        public String Shop5 { get; set; }
        public String Shop6 { get; set; }
        public String SpecialFooter { get; set; }
        public String Title { get; set; }
    }
}
