/*
 * Defines a calendar product that is stored in its parent's table, keeps its page count and
 * orientation as custom properties, and fills calendar frames on its pages. When default items are
 * applied to a composition, each month-tagged XAML frame that carries JSON gets a generated
 * calendar laid over it. The month advances by one per filled frame, starting from the order
 * line's month and year. Page size swaps the output channel's maximum width and height when the
 * channel and the product orientation disagree. Duplex flip mode also follows the orientation.
 */
namespace ValnoRa.DiLand.Library.Domain.Products
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.ZenmeNix.Flexy;
    using Newtonsoft.Json;
    using ValnoRa.ZenmeNix.Flexy.Calendars;

    #region Calendars

    [CreableType("S_Config_Products_DalvoVikPsdCalendar_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DalvoVikPsdCalendarProduct : CompositionProduct
    {
        #region Protected Constructors and Destructors

        /// <summary>
        /// Creates a new object in its default initial state.
        /// Use this constructor to create an information object of this type in code.
        /// </summary>
        /// <param name="session">Session to work on</param>
        public DalvoVikPsdCalendarProduct( Session session ) : base( session )
        {
        }

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public override bool IsDynamicCalendar
        {
            get { return true; }
        }

        /// <summary>
        /// Marked non-persistent because the value lives in the custom property store rather than
        /// in a column of its own.
        /// </summary>
        [Exportable]
        [NonPersistent()]
        [DomainField( "S_Config_Products_DalvoVikCalendar_NumberOfPages", DomainFieldType.Integer )]
        public int NumberOfPages
        {
            get
            {
                // Passes 0 as the fallback for when no value has been stored yet.
                return this.GetCustomPropertyValue<int>( "NumberOfPages", 0 );
            }

            set
            {
                this.SetCustomPropertyValue<int>( "NumberOfPages", value );
            }
        }

        [Exportable]
        [NonPersistent()]
        [DomainField( "S_Config_Products_Orientation", DomainFieldType.ProductOrientation )]
        public ProductOrientation Orientation
        {
            get
            {
                // Horizontal is only the fallback; new objects are set to vertical in
                // AfterConstruction.
                return this.GetCustomPropertyValue<ProductOrientation>( "Orientation", ProductOrientation.Horizontally );
            }

            set
            {
                this.SetCustomPropertyValue<ProductOrientation>( "Orientation", value );
            }
        }

        public override bool SupportsIDPhotoCardGraphicThemes
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsMargins
        {
            get
            {
                return false;
            }
        }
        public override bool SupportsDalvoVikDefaultLayouts
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsPricesPerOrderLine
        {
            get
            {
                return true;
            }
        }
        public override bool SupportsPricesPerPage
        {
            get
            {
                return false;
            }
        }
        public override bool SupportsSortPages
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Public Methods and Operators

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // XPO runs AfterConstruction only for newly created objects, so a freshly created
            // product starts vertical while loaded ones keep their stored value.
            this.Orientation = ProductOrientation.Vertically;
        }

        public override bool CanChangeCropOrientation()
        {
            return true;
        }

        public override bool CanChangeFitOrFill()
        {
            return false;
        }

        public override int ConvertCurrentFlexyPageToSpread( int currentFlexyPage )
        {
            // One flexy page maps one-to-one to one spread.
            return currentFlexyPage;
        }

        public override string GetCustomFields()
        {
            // Names only Orientation as a custom field.
            return "Orientation";
        }

        public override Size GetDefaultCropSize( Size originalSize )
        {
            return originalSize;
        }

        public override DuplexPrintingFlipMode GetDuplexPrintingFlipMode( OrderLine orderLine )
        {
            // Horizontal products flip on the short edge; vertical products flip on the long edge.
            if( this.Orientation == ProductOrientation.Horizontally )
                return DuplexPrintingFlipMode.OnShortEdge;
            else
                return DuplexPrintingFlipMode.OnLongEdge;
        }

        public override Size GetPageSize( OrderLine orderLine, int pagePosition )
        {
            return this.GetDalvoVikPageSize( pagePosition );
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Minimum and maximum are both 1, so each order line has exactly one page whatever
            // NumberOfPages holds.
            int numberOfPages = 1;
            return new Range<int>( numberOfPages, numberOfPages );
        }

        #endregion

        #region Protected Methods

        protected override void ApplyDefaultItemsOnComposition( OrderLine orderLine, FlexyComposition composition )
        {
            // Local copies are advanced as frames are filled, so the order line's own month and
            // year stay unchanged.
            int month = orderLine.CalendarMonth;
            int year = orderLine.CalendarYear;
            foreach( var page in composition.Pages )
            {
                // ToList takes a snapshot, so the loop never walks the items it adds to
                // page.Items. Ordering by frame name decides which frame receives which month.
                foreach( var xaml in ( from x in page.Items.OfType<FlexyXaml>()
                                       where x.Tag == "FlexyMonth"
                                       orderby x.IDPhotoCardGraphicFrameName
                                       select x ).ToList() )
                {
                    // Frames without JSON are skipped and do not use up a month.
                    if( !xaml.Json.IsNullOrEmpty() )
                    {
                        var jsonData = JsonConvert.DeserializeObject<IDPhotoCardGraphicInfoFrameProperties>( xaml.Json );
                        // The style read from the frame's JSON selects the calendar's look, built
                        // for the frame's own width and height.
                        var calendar = CalendarHelper.GetPsdCalendar( year, month, orderLine.CalendarRegion, orderLine.ProductCulture, xaml.Width, xaml.Height, jsonData.Style );
                        calendar.Width = xaml.Width;
                        calendar.Height = xaml.Height;
                        // The Viewbox stretches the calendar to fill the frame.
                        Viewbox box = new Viewbox() { Child = calendar, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
                        // The new item copies the frame's position, size and angle and ignores hit
                        // testing; the original frame stays on the page beneath it.
                        FlexyXaml calendarPage = new FlexyXaml( page, null ) { X = xaml.X, Y = xaml.Y, Width = xaml.Width, Height = xaml.Height, Xaml = XamlWriter.Save( box ), IsHitTestVisible = false, Angle = xaml.Angle};
                        page.Items.Add( calendarPage );
                        // Example: starting at month 11, three filled frames get months 11 and 12
                        // of the start year and month 1 of the next year.
                        month += 1;
                        if( month == 13 )
                        {
                            month = 1;
                            year += 1;
                        }
                    }
                }
            }
        }

        protected override PresentationCategory GetDefaultAutoCategory( PresentationCategory root )
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory( SpecialPresentationCategory.Calendars );
        }

        /// <summary>
        /// WallCalendars and DesktopCalendars get their own icons; any other category falls back to
        /// the generic calendar icon.
        /// </summary>
        protected override string GetDefaultIconName()
        {
            if( this.SpecialPresentationCategory == SpecialPresentationCategory.WallCalendars )
                return "WallCalendars.png";
            else if( this.SpecialPresentationCategory == SpecialPresentationCategory.DesktopCalendars )
                return "DesktopCalendars.png";

            return "Calendars.png";
        }

        protected override Size GetDalvoVikPageSize( int pagePosition, OrderLine orderLine = null )
        {
            bool currentProductChannelIsVertical = DefaultOutputProfileChannel.IsVertical();
            bool orientationIsVertical = this.Orientation == ProductOrientation.Vertically;
            // Example: a channel 3000 wide and 2000 high that is not vertical, used by a vertical
            // product, yields a page 2000 wide and 3000 high.
            if( currentProductChannelIsVertical != orientationIsVertical )
                return new Size( DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth );
            return new Size( DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight );
        }

        protected override string GetDalvoVikWizardName()
        {
            return "PhotoFlexyCalendarWizard";
        }

        protected override object GetTemplateCompositionModeInternal( TemplateCompositionModeStep step )
        {
            // Returns a new GadgetPagesView whatever the step is.
            return new GadgetPagesView();
        }

        #endregion
    }

    #endregion

}
