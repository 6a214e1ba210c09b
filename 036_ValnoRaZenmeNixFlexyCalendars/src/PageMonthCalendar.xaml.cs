/*
 * Draws one month as a 7×7 grid. The first row holds the weekday headers; six week rows follow
 * with the days before the month, the month's own days, and the days after it. A caller sets Year,
 * Month, the brushes and optionally a HolidayProvider (LoadDefault fills these from Culture and
 * Region), then calls Render. Render clears grid G and passes each cell in reading order to
 * AddCell with a running index. AddCell turns the index into row and column, swaps them for
 * Vertical orientation, and picks brushes by cell type and holiday state. The properties raise no
 * events, so changes appear only after the next Render.
 */
using System.Windows.Controls;
using System;
using System.Windows.Media;
using System.Windows;
using System.Globalization;
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.Base.SL;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    public partial class PageMonthCalendar : UserControl
    {
        /// <summary>
        /// Header is the weekday row, Day a date in the month, Empty a date before or after it.
        /// </summary>
        private enum CalendarCellType
        {
            Empty,
            Header,
            Day
        }

        /// <summary>
        /// Each cell's Grid also holds a transparent "##" text. The Viewbox therefore scales
        /// against at least two characters, so one-digit and two-digit days come out the same size.
        /// </summary>
        private class CalendarCell : UserControl
        {
            public CalendarCell(CalendarCellType type, DateTime? date)
            {
                Date = date;
                Type = type;
                IsHoliday = false;
                DayControl = new TextBlock();
                var container = new Grid() { Margin = new Thickness(3, 0, 3, 0) };
                container.Children.Add(DayControl);
                container.Children.Add(new TextBlock { Text = "##", Foreground = Compatibility.Brushes.Transparent });
                DayViewboxControl = new Viewbox();
                DayViewboxControl.Stretch = Stretch.None;
                DayViewboxControl.Child = container;
                BackgroundControl = new Border() { Child = DayViewboxControl };
                Content = BackgroundControl;
            }
            public DateTime? Date { get; private set; }
            public TextBlock DayControl { get; private set; }
            public Viewbox DayViewboxControl { get; private set; }
            public Border BackgroundControl { get; private set; }
            /// <summary>
            /// Set by AddCell from the provider before colors are chosen; Empty cells never set it.
            /// </summary>
            public bool IsHoliday { get; set; }
            public CalendarCellType Type { get; private set; }
        }

        /// <summary>
        /// Used in LoadDefault as the number of weekday captions to build.
        /// </summary>
        private const int GridRowCount = 7;

        /// <summary>
        /// When null, no cell is marked as a holiday and only working and external brushes are
        /// used.
        /// </summary>
        private HolidayProvider holidayProvider;
        /// <summary>
        /// Mirrors the in-row index: the column in Horizontal mode, the row index used as column in
        /// Vertical mode.
        /// </summary>
        private bool isRightToLeft;

        #region Ctor

        /// <summary>
        /// Year and Month stay 0, so Render draws nothing until both are set. Days outside the
        /// month get a transparent foreground, which hides their numbers.
        /// </summary>
        public PageMonthCalendar()
        {
            InitializeComponent();
            DayFontSize = 12;
            HeaderFontSize = 12;
            FirstDayOfWeek = DayOfWeek.Monday;
            Orientation = CalendarOrientation.Horizontal;
            DayHolidayForeground = HeaderHolidayForeground = Compatibility.Brushes.Red;
            DayWorkingForeground = HeaderWorkingForeground = Compatibility.Brushes.Black;
            ExternalDayForeground = Compatibility.Brushes.Transparent;
            DayHorizontalAlignment = HorizontalAlignment.Center;
            DayVerticalAlignment = VerticalAlignment.Center;
            HeaderHorizontalAlignment = HorizontalAlignment.Center;
            HeaderVerticalAlignment = VerticalAlignment.Center;
        }

        #endregion

        #region Properties

        public Thickness CellMargin { get; set; }

        public Thickness CellPadding { get; set; }

        public string Culture { get; set; }

        public double DayFontSize { get; set; }

        public Brush DayHolidayBackground { get; set; }

        public Brush DayHolidayForeground { get; set; }

        public HorizontalAlignment DayHorizontalAlignment { get; set; }

        public VerticalAlignment DayVerticalAlignment { get; set; }

        public Brush DayWorkingBackground { get; set; }

        public Brush DayWorkingForeground { get; set; }

        public Brush ExternalDayBackground { get; set; }

        public Brush ExternalDayForeground { get; set; }

        public DayOfWeek FirstDayOfWeek { get; set; }

        /// <summary>
        /// When set, the text for each weekday key replaces the single-letter header text.
        /// </summary>
        public Dictionary<DayOfWeek, string> HeaderCaptions { get; set; }

        public double HeaderFontSize { get; set; }

        public Brush HeaderHolidayBackground { get; set; }

        public Brush HeaderHolidayForeground { get; set; }

        public HorizontalAlignment HeaderHorizontalAlignment { get; set; }

        /// <summary>
        /// A positive value fixes the header row (Horizontal) or header column (Vertical) to that
        /// many pixels; otherwise it stays star-sized.
        /// </summary>
        public double? HeaderSize { get; set; }

        public VerticalAlignment HeaderVerticalAlignment { get; set; }

        public Brush HeaderWorkingBackground { get; set; }

        public Brush HeaderWorkingForeground { get; set; }

        /// <summary>
        /// Replacing it takes effect on the next Render.
        /// </summary>
        public HolidayProvider HolidayProvider
        {
            get { return holidayProvider; }
            set { holidayProvider = value; }
        }

        /// <summary>
        /// Month 1–12; 0 makes Render return at once.
        /// </summary>
        public int Month { get; set; }

        public CalendarOrientation Orientation { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// Write-only; replaces whatever the T panel holds, and null just clears it.
        /// </summary>
        public UIElement TitleControl
        {
            set
            {
                T.Children.Clear();
                if (value != null)
                    T.Children.Add(value);
            }
        }

        public int Year { get; set; }

        #endregion

        #region Load

        /// <summary>
        /// Culture must name a valid culture and Region selects the holiday set. This method only
        /// configures the control, so Render must still be called afterwards.
        /// </summary>
        public void LoadDefault()
        {
            var regionCulture = new CultureInfo(Culture);
            // left to right writing
            isRightToLeft = false;

            var text = new TextBlock
            {
                Text = (new DateTime(Year, Month, 1)).ToString("MMMM", regionCulture).ToTitleCase() + " " + Year,
                Foreground = Compatibility.Brushes.Black
            };

            var headerCaptions = new Dictionary<DayOfWeek, string>();
            // 1 Jan 2000 plus the next six days covers each weekday once, so no key is added
            // twice.
            var today = new DateTime(2000, 1, 1); // Empty date, just to derterime a range of numbers that representing days
            for (int i = 0; i < GridRowCount; i++)
            {
                // Keeps the first two letters of each title-cased day name; a name shorter than
                // two characters would throw.
                headerCaptions.Add(today.DayOfWeek, today.ToString("dddd", regionCulture).ToTitleCase().Substring(0, 2));
                today = today.AddDays(1);
            }

            HeaderCaptions = headerCaptions;

            FontFamily = new FontFamily("Swis721 Lt BT");

            // The title takes 12% of the control's Height.
            var viewbox = new Viewbox
            {
                Stretch = Stretch.Uniform,
                Child = text,
                Height = Height * 0.12
            };

            TitleControl = viewbox;
            // Loads holidays for the current Year only; a later Year change keeps this provider
            // until LoadDefault runs again.
            HolidayProvider = HolidayProvider.GetInstance(Culture, Region, Year, Year);
            HeaderWorkingForeground = Compatibility.Brushes.White;
            HeaderHolidayBackground = HeaderWorkingBackground = Compatibility.Brushes.Black;
            Orientation = CalendarOrientation.Horizontal;

            text.FontWeight = FontWeights.Bold;
            text.TextAlignment = TextAlignment.Left;
        }

        #endregion

        #region Event Handlers

        public void Render()
        {
            // Guards against an unconfigured control; the existing grid is left as it was.
            if (Year == 0 || Month == 0)
                return;

            G.Children.Clear();
            G.ColumnDefinitions.Clear();
            G.RowDefinitions.Clear();

            // In every case 7 days a week should be shown.
            int dayOfWeekSize = 7;

            // Six week rows are enough: at most 6 leading cells plus 31 days is 37, which is under
            // 42.
            int newNumberOfRows = 6;

            int rowCount = newNumberOfRows + 1;

            for (int i = 0; i < rowCount; i++)
                G.RowDefinitions.Add(new RowDefinition());

            for (int i = 0; i < dayOfWeekSize; i++)
                G.ColumnDefinitions.Add(new ColumnDefinition());

            var index = 0;
            var position = 0;
            var month = new DateTime(Year, Month, 1, 0, 0, 0, 0);
            // fdw moves the 1st back or forward to a FirstDayOfWeek. For October 2014 (starts
            // Wednesday) with Monday first, fdw = 1 − 3 = −2.
            var fdw = (int)FirstDayOfWeek - (int)month.DayOfWeek;

            #region LastMonth header

            // Seven header dates starting from FirstDayOfWeek; only their weekday is used. In the
            // October 2014 example they run from 29 Sep to 5 Oct.
            while (position != 7)
                AddCell(index++, new CalendarCell(CalendarCellType.Header, month.AddDays(
                fdw + position++)));

            #endregion

            #region LastMonth days

            // Tests month+7, +6, … backwards until FirstDayOfWeek is reached, giving (weekday of
            // the 1st − FirstDayOfWeek + 7) % 7 cells. In October 2014 the tests on 8 and 7 Oct
            // fail and 6 Oct stops, which adds cells for 29 and 30 Sep.
            while (month.AddDays(position-- ) .DayOfWeek != FirstDayOfWeek)
                AddCell(index++, new CalendarCell(CalendarCellType.Empty, month.AddDays(
                fdw + (7 - position) - 1)));

            #endregion

            #region Current month

            position = 0;
            // position restarts at the 1st so each cell's date is month + offset.
            while (position < DateTime.DaysInMonth(Year, Month))
                AddCell(index++, new CalendarCell(CalendarCellType.Day, month.AddDays(position++)));

            #endregion

            #region NextMonth

            // Fills up to 49 cells with Empty cells dated from the day after the month ends,
            // numbered 1, 2, … of the next month.
            while (index < (rowCount) * dayOfWeekSize)
                AddCell(index++, new CalendarCell(CalendarCellType.Empty, month.AddDays(position++)));

            #endregion

            // Header size
            if (G.RowDefinitions.Count > 0 && G.ColumnDefinitions.Count > 0)
            {
                // Row 0 and column 0 get one star each, like the other rows and columns; a
                // positive HeaderSize overrides the side that holds the headers.
                G.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                G.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                if (HeaderSize != null && HeaderSize > 0)
                {
                    var theSize = new GridLength(HeaderSize.Value, GridUnitType.Pixel);
                    if (Orientation == CalendarOrientation.Horizontal)
                        G.RowDefinitions[0].Height = theSize;
                    else
                        G.ColumnDefinitions[0].Width = theSize;
                }
            }
        }

        /// <summary>
        /// count is the position in reading order. Index 9 maps to row 1, column 2; in Vertical
        /// mode that becomes column 1, row 2, so the headers form the first column.
        /// </summary>
        private void AddCell(int count, CalendarCell cell)
        {
            int y;
            int x;

            if (cell.Date != null)
            {
                if (cell.Type == CalendarCellType.Header)
                {
                    // Uses the current thread culture, not Culture; HeaderCaptions can overwrite
                    // this text further down.
                    cell.DayControl.Text = cell.Date.Value.ToString("dddd")
                        .Substring(0, 1).ToUpper();
                    if (holidayProvider != null)
                        cell.IsHoliday = (holidayProvider.IsHoliday(cell.Date.Value.DayOfWeek));
                }
                else if (cell.Type == CalendarCellType.Day)
                {
                    cell.DayControl.Text = cell.Date.Value.Day.ToString();
                    // Day cells are checked by full date, header cells only by weekday.
                    if (holidayProvider != null)
                        cell.IsHoliday = holidayProvider.IsHoliday(cell.Date.Value);
                }
                else if (cell.Type == CalendarCellType.Empty)
                    cell.DayControl.Text = cell.Date.Value.Day.ToString();
            }

            y = (int)((double)count / 7);

            x = count % 7;

            #region Set Column & Row

            if (Orientation == CalendarOrientation.Horizontal)
            {
                if (isRightToLeft)
                    x = 6 - x;

                Grid.SetColumn(cell, x);
                Grid.SetRow(cell, y);
            }
            else
            {
                if (isRightToLeft)
                    y = 6 - y;

                Grid.SetColumn(cell, y);
                Grid.SetRow(cell, x);
            }

            #endregion

            cell.Margin = CellMargin;
            cell.Padding = CellPadding;
            // Uniform stretch with NaN (auto) width and height lets the text scale to whatever
            // size the grid cell gets.
            cell.DayViewboxControl.Stretch = Stretch.Uniform;

            cell.DayViewboxControl.Width = double.NaN;
            cell.DayViewboxControl.Height = double.NaN;
            cell.DayControl.TextAlignment = TextAlignment.Center;

            #region Day after day action
            if (cell.Type == CalendarCellType.Day || cell.Type == CalendarCellType.Empty)
            {
                cell.DayControl.FontSize = DayFontSize;
                cell.DayControl.HorizontalAlignment = DayHorizontalAlignment;
                cell.DayControl.VerticalAlignment = DayVerticalAlignment;
                // Empty is checked first, so days outside the month always use the external
                // brushes.
                if (cell.Type == CalendarCellType.Empty)
                {
                    cell.Background = ExternalDayBackground;
                    cell.DayControl.Foreground = ExternalDayForeground;
                }
                else if (cell.IsHoliday)
                {
                    cell.Background = DayHolidayBackground;
                    cell.DayControl.Foreground = DayHolidayForeground;
                }
                else
                {
                    cell.Background = DayWorkingBackground;
                    cell.DayControl.Foreground = DayWorkingForeground;
                }
            }
            #endregion

            #region Header day action
            else if (cell.Type == CalendarCellType.Header)
            {
                cell.DayControl.FontSize = HeaderFontSize;
                cell.DayControl.HorizontalAlignment = HeaderHorizontalAlignment;
                cell.DayControl.VerticalAlignment = HeaderVerticalAlignment;
                if (cell.IsHoliday)
                {
                    cell.DayControl.Foreground = HeaderHolidayForeground;
                    cell.Background = HeaderHolidayBackground;
                }
                else
                {
                    cell.DayControl.Foreground = HeaderWorkingForeground;
                    cell.Background = HeaderWorkingBackground;
                }
                if (HeaderCaptions != null)
                {
                    if (cell.Date != null)
                    {
                        if (HeaderCaptions.ContainsKey(cell.Date.Value.DayOfWeek))
                            cell.DayControl.Text = HeaderCaptions[cell.Date.Value.DayOfWeek];
                    }
                }
            }
            #endregion

            // The chosen brush is copied to the inner Border, which paints behind the text.
            cell.BackgroundControl.Background = cell.Background;

            G.Children.Add(cell);
        }

        #endregion
    }
}
