/*
 * Holds one row of the ShopsFormats table. DalvoVikReader attaches it to the workflow whose ID
 * equals FormatID. The format with RangeMin 1 supplies visibility and overrides, where a zero or
 * empty Custom value means the workflow's own value is kept.
 */
using System.Linq;
using Dev = DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    public class LanrenexShopFormat : LanrenexTableBase
    {
        #region properties mapped with db

        public string Covers { get; set; }
        public string CustomDescriptionLong { get; set; }
        public string CustomDescriptionShort { get; set; }
        public string CustomDetails { get; set; }
        public int CustomDimH { get; set; }
        public int CustomDimW { get; set; }

        public int CustomImage { get; set; }
        public int CustomPagesMax { get; set; }
        public int CustomPagesMin { get; set; }

        public double FixFee { get; set; }
        /// <summary>
        /// Compared with the workflow ID rather than a separate format key.
        /// </summary>
        public int FormatID { get; set; }

        public bool IsVisible { get; set; }

        public double PriceAddPage { get; set; }
        public string ProductID { get; set; }

        public int RangeMax { get; set; }

        /// <summary>
        /// Formats are sorted by this value, and the one equal to 1 is the one DalvoVikReader reads
        /// overrides from.
        /// </summary>
        public int RangeMin { get; set; }

        public bool ShowRedSquare { get; set; }
        public int SlideShowImage1 { get; set; }
        public int SlideShowImage2 { get; set; }
        public int SlideShowImage3 { get; set; }
        public int SlideShowImage4 { get; set; }
        public int SlideShowImage5 { get; set; }
        public double Value { get; set; }

        #endregion properties from db
    }
}
