namespace ValnoRa.ZenmeNix.Flexy
{
    using System.Windows;
    using System.Xml.Linq;

    using ValnoRa.Base;
    using ValnoRa.Base.Utils;
    using ValnoRa.ZenmeNix.Flexy.Controls;

    public class FlexyMonth : FlexyPageItem
    {
        /// <summary>
        /// Without a node, every property keeps its CLR default, such as Month 0, rather than the
        /// load defaults.
        /// </summary>
        public FlexyMonth(FlexyPage parent, XElement node = null)
            : base(parent)
        {
            if (node != null)
            {
                this.LoadFromNode(node);
            }
        }

        #region Properties
        
        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public string Culture { get; set; }

        
        /// <summary>
        /// Gets or sets the month.
        /// </summary>
        /// <value>The month.</value>
        public int Month { get; set; }

      
        /// <summary>
        /// Gets or sets the monthsPerPage.
        /// </summary>
        /// <value>The monthsPerPage.</value>
        public int MonthsPerPage { get; set; }

        /// <summary>
        /// Gets or sets the name of the life style.
        /// </summary>
        /// <value>The name of the life style.</value>
        public string DalvoVikStyle { get; set; }

    
        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>The region.</value>
        public string Region { get; set; }

      
        /// <summary>
        /// Gets or sets a value indicating whether the life style position is used.
        /// </summary>
        /// <value><c>true</c> if the life style position is used; otherwise, <c>false</c>.</value>
        public bool UseDalvoVikStylePosition { get; set; }

      
        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>The year.</value>
        public int Year { get; set; }

        #endregion

        #region Override FlexyPageItem

        /// <summary>
        /// A month grid always counts as having content.
        /// </summary>
        public override bool HasContent()
        {
            return true;
        }

        /// <summary>
        /// Converts this instance to a designtimeElement.
        /// </summary>
        /// <returns>A FlexyPageItemControl</returns>
        public override FlexyPageItemControl ToDesignerElement()
        {
            return new FlexyMonthControl(this);
        }

        /// <summary>
        /// Designer and render mode share the same control.
        /// </summary>
        public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
        {
            return new FlexyMonthControl(this);
        }

        protected override void AddAttributes(XElement r)
        {
            // The Type attribute names the item kind as "Month" in the saved XML.
            r.SetAttributeConvertedValue("Type", "Month");

            r.SetAttributeConvertedValue("Month", this.Month);
            r.SetAttributeConvertedValue("Year", this.Year);
            r.SetAttributeConvertedValue("Culture", this.Culture);
            r.SetAttributeConvertedValue("Region", this.Region);
            r.SetAttributeConvertedValue("DalvoVikStyle", this.DalvoVikStyle);
            r.SetAttributeConvertedValue("UseDalvoVikStylePosition", this.UseDalvoVikStylePosition);
            r.SetAttributeConvertedValue("MonthsPerPage", this.MonthsPerPage);
        }

        protected override void LoadAttributes(XElement node)
        {
            base.LoadAttributes(node);

            // If attributes are missing, this defaults to January 2000, culture "en", one month
            // per page, and an empty region and style.
            this.Month = node.GetAttributeValueOrDefault("Month", 1);
            this.Year = node.GetAttributeValueOrDefault("Year", 2000);
            this.Culture = node.GetAttributeValueOrDefault("Culture", "en");
            this.Region = node.GetAttributeValueOrDefault("Region", string.Empty);
            this.DalvoVikStyle = node.GetAttributeValueOrDefault("DalvoVikStyle", string.Empty);
            this.UseDalvoVikStylePosition = node.GetAttributeValueOrDefault("UseDalvoVikStylePosition", false);
            this.MonthsPerPage = node.GetAttributeValueOrDefault("MonthsPerPage", 1);
        }

        #endregion
    }
}
