/*
 * Draws one month as a calendar: Render fills G with 49 cells in a 7×7 layout, one row of weekday
 * headers followed by six weeks that start on FirstDayOfWeek, with days from the previous and next
 * months padding the gaps. Render builds each CalendarCell, and AddCell sets its text, holiday
 * flag, colors and grid slot from the public properties, the optional HolidayProvider and the
 * right-to-left flag. LoadDefault fills in culture-based captions, a title placed into T, the
 * holiday provider and header colors. It also sets the right-to-left flag, so it must run before
 * Render for a right-to-left culture to be mirrored. The properties are plain, so a change shows
 * only after the next Render.
 */
namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// עיבוד לוח השנה
    /// </summary>
    public partial class PageMonthCalendar : UserControl
    {
        /// <summary>
        /// One header row plus six week rows. Six weeks always fit, because at most 6 leading days
        /// plus 31 days use 37 of the 42 week cells.
        /// </summary>
        private const int GridRowCount = 7;

        #region Fields

        /// <summary>
        /// When null, AddCell leaves every IsHoliday false, so all cells get the working colors.
        /// </summary>
        private HolidayProvider holidayProvider;

        /// <summary>
        /// Set only by LoadDefault. AddCell reads it to mirror columns in horizontal layout, or the
        /// order of weeks in vertical layout.
        /// </summary>
        private bool isRightToLeft;

        #endregion

        #region Constructors

        public PageMonthCalendar()
        {
            this.InitializeComponent();
            this.DayFontSize = 12;
            this.HeaderFontSize = 12;
            this.FirstDayOfWeek = DayOfWeek.Monday;
            this.Orientation = CalendarOrientation.Horizontal;
            this.DayHolidayForeground = this.HeaderHolidayForeground = Brushes.Red;
            this.DayWorkingForeground = this.HeaderWorkingForeground = Brushes.Black;
            // With a transparent foreground, days outside the month keep their grid slots but
            // their numbers are invisible; backgrounds stay null until set.
            this.ExternalDayForeground = Brushes.Transparent;
            this.DayHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.DayVerticalAlignment = VerticalAlignment.Center;
            this.HeaderHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.HeaderVerticalAlignment = VerticalAlignment.Center;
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

        public Dictionary<DayOfWeek, string> HeaderCaptions { get; set; }

        public double HeaderFontSize { get; set; }

        public Brush HeaderHolidayBackground { get; set; }

        public Brush HeaderHolidayForeground { get; set; }

        public HorizontalAlignment HeaderHorizontalAlignment { get; set; }

        public double? HeaderSize { get; set; }

        public VerticalAlignment HeaderVerticalAlignment { get; set; }

        public Brush HeaderWorkingBackground { get; set; }

        public Brush HeaderWorkingForeground { get; set; }

        public HolidayProvider HolidayProvider
        {
            get { return this.holidayProvider; }
            set { this.holidayProvider = value; }
        }

        public int Month { get; set; }

        public CalendarOrientation Orientation { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// Write-only: replaces whatever T holds with the given element, and a null just clears T.
        /// </summary>
        public UIElement TitleControl
        {
            set
            {
                this.T.Children.Clear();
                if (value != null)
                {
                    this.T.Children.Add(value);
                }
            }
        }

        public int Year { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Culture, Year and Month must be set first, because the CultureInfo and the first day of
        /// the month are built from them. This also resets Orientation to Horizontal and sets
        /// isRightToLeft, which Render then uses.
        /// </summary>
        public void LoadDefault()
        {
            CultureInfo cultureInfo = new CultureInfo(this.Culture);
            this.isRightToLeft = cultureInfo.TextInfo.IsRightToLeft;
            TextBlock tb = new TextBlock() { Text = cultureInfo.TextInfo.ToTitleCase(new DateTime(this.Year, this.Month, 1).ToString("MMMM", cultureInfo)) + " " + this.Year, Foreground = Brushes.Black };
            Dictionary<DayOfWeek, string> dic = new Dictionary<DayOfWeek, string>();
            // 1 January 2000 was a Saturday, so seven consecutive days give each DayOfWeek exactly
            // once and Add never meets a duplicate key. Each caption is the first two characters
            // of the title-cased day name; for example, "Monday" gives "Mo".
            DateTime dt = new DateTime(2000, 1, 1);
            for (int i = 0; i < 7; i++)
            {
                dic.Add(dt.DayOfWeek, cultureInfo.TextInfo.ToTitleCase(dt.ToString("dddd", cultureInfo)).Substring(0, 2));
                dt = dt.AddDays(1);
            }

            this.HeaderCaptions = dic;
            this.FontFamily = new FontFamily("Swis721 Lt BT");
            // The title's height is 12% of this control's Height, and Uniform stretch scales the
            // text to fit it.
            Viewbox vb = new Viewbox { Stretch = System.Windows.Media.Stretch.Uniform, Child = tb, Height = this.Height * 0.12 };
            this.TitleControl = vb;
            this.HolidayProvider = ValnoRa.ZenmeNix.Flexy.Calendars.HolidayProvider.GetInstance(this.Culture, this.Region, this.Year, this.Year);
            this.HeaderWorkingForeground = Brushes.White;
            this.HeaderHolidayBackground = this.HeaderWorkingBackground = Brushes.Black;
            this.Orientation = CalendarOrientation.Horizontal;
            tb.FontWeight = FontWeights.Bold;
            tb.TextAlignment = TextAlignment.Left;
            this.Background = new SolidColorBrush(Colors.White) { Opacity = 0.5 };
        }

        public void Render()
        {
            // A zero Year or Month means nothing is drawn, and the cells already in G stay.
            if (this.Year == 0 || this.Month == 0)
            {
                return;
            }

            this.G.Children.Clear();
            this.G.ColumnDefinitions.Clear();
            this.G.RowDefinitions.Clear();
            int colCount = 7;
            int rowCount = PageMonthCalendar.GridRowCount;
            int cellCount = 0;
            int dayIndex = 0;

            for (int i = 0; i < rowCount; i++)
            {
                this.G.RowDefinitions.Add(new RowDefinition());
            }

            for (int i = 0; i < colCount; i++)
            {
                this.G.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // add days from first week in the month
            DateTime month = new DateTime(this.Year, this.Month, 1, 0, 0, 0, 0);
            // offset is the distance in days from the 1st back to the first displayed day, kept in
            // -6..0. Example: FirstDayOfWeek Monday (1) and a month starting on Wednesday (3) give
            // -2, so the first week shown starts two days before the 1st.
            int offset = (int)this.FirstDayOfWeek - (int)month.DayOfWeek;
            if (offset > 0)
            {
                offset -= 7;
            }

            while (dayIndex != 7)
            {
                // Header cells get the seven real dates of that first week, but only their
                // DayOfWeek is used. dayIndex ends at 7.
                this.AddCell(cellCount++, new CalendarCell(CalendarCellType.Header, month.AddDays(offset + dayIndex++)));
            }

            // add days from previous month
            while (month.AddDays(dayIndex--).DayOfWeek != this.FirstDayOfWeek)
            {
                // The loop test starts at the 1st plus seven days, which falls on the 1st's
                // weekday, and steps back one day per pass until it reaches FirstDayOfWeek, so
                // -offset cells are added. With offset -2: the 8th (Wed) adds the date at -2, the
                // 7th (Tue) adds the date at -1, and the 6th, a Monday, stops the loop.
                this.AddCell(cellCount++, new CalendarCell(CalendarCellType.Empty, month.AddDays(offset + (7 - dayIndex) - 1)));
            }

            // add day of month
            dayIndex = 0;
            // dayIndex is reset so each day of the month is added in order. It ends at
            // DaysInMonth, which is where the next loop continues.
            for (; dayIndex < DateTime.DaysInMonth(this.Year, this.Month); dayIndex++)
            {
                this.AddCell(cellCount++, new CalendarCell(CalendarCellType.Day, month.AddDays(dayIndex)));
            }

            // add days of next month
            while (cellCount < rowCount * colCount)
            {
                // Fills the remaining cells up to 49 with the days after the month, starting from
                // the 1st of the next month.
                this.AddCell(cellCount++, new CalendarCell(CalendarCellType.Empty, month.AddDays(dayIndex++)));
            }

            if (this.G.RowDefinitions.Count > 0 && this.G.ColumnDefinitions.Count > 0)
            {
                // Only the first row and column can differ from the equal star sizes. A positive
                // HeaderSize fixes the header strip in pixels: row 0 when horizontal, or column 0
                // when vertical, because vertical layout transposes the grid.
                this.G.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.G.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                if (this.HeaderSize != null && this.HeaderSize > 0)
                {
                    GridLength gl = new GridLength(this.HeaderSize.Value, GridUnitType.Pixel);
                    if (this.Orientation == CalendarOrientation.Horizontal)
                    {
                        this.G.RowDefinitions[0].Height = gl;
                    }
                    else
                    {
                        this.G.ColumnDefinitions[0].Width = gl;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// count is the cell's position in fill order, 0 to 48. The method sets the cell's text,
        /// holiday flag, grid slot and colors, then adds the cell to G.
        /// </summary>
        private void AddCell(int count, CalendarCell cell)
        {
            if (cell.Date != null)
            {
                if (cell.Type == CalendarCellType.Header)
                {
                    // By default the header text is the uppercase first letter of the day name in
                    // the current thread culture, not in Culture. HeaderCaptions replace it
                    // further down when they have an entry for that weekday.
                    cell.DayControl.Text = cell.Date.Value.ToString("dddd").Substring(0, 1).ToUpper();
                    if (this.holidayProvider != null)
                    {
                        // Headers are checked by weekday and days by full date. Empty cells are
                        // never checked, so their IsHoliday stays false.
                        cell.IsHoliday = this.holidayProvider.IsHoliday(cell.Date.Value.DayOfWeek);
                    }
                }
                else if (cell.Type == CalendarCellType.Day)
                {
                    cell.DayControl.Text = cell.Date.Value.Day.ToString();
                    if (this.holidayProvider != null)
                    {
                        cell.IsHoliday = this.holidayProvider.IsHoliday(cell.Date.Value);
                    }
                }
                else if (cell.Type == CalendarCellType.Empty)
                {
                    cell.DayControl.Text = cell.Date.Value.Day.ToString();
                }
            }

            // Example: count 9 gives row 1, col 2. Horizontal layout places it in column 2, or
            // column 4 when right-to-left. Vertical layout transposes it to column 1, row 2, or
            // column 5 when right-to-left, so the weeks run from right to left.
            int row = (int)(count / (float)7);
            int col = count % 7;

            if (this.Orientation == CalendarOrientation.Horizontal)
            {
                if (this.isRightToLeft)
                {
                    col = 7 - 1 - col;
                }
                Grid.SetColumn(cell, col);
                Grid.SetRow(cell, row);
            }
            else
            {
                if (this.isRightToLeft)
                {
                    row = 7 - 1 - row;
                }
                Grid.SetColumn(cell, row);
                Grid.SetRow(cell, col);
            }

            cell.Margin = this.CellMargin;
            cell.Padding = this.CellPadding;
            // Each cell's Viewbox switches from the constructor's None to Uniform with auto size,
            // so the text scales to fill the cell.
            cell.DayViewboxControl.Stretch = System.Windows.Media.Stretch.Uniform;
            cell.DayViewboxControl.Width = double.NaN;
            cell.DayViewboxControl.Height = double.NaN;
            cell.DayControl.TextAlignment = TextAlignment.Center;

            if (cell.Type == CalendarCellType.Day || cell.Type == CalendarCellType.Empty)
            {
                cell.DayControl.FontSize = this.DayFontSize;
                cell.DayControl.HorizontalAlignment = this.DayHorizontalAlignment;
                cell.DayControl.VerticalAlignment = this.DayVerticalAlignment;
                // Days outside the month take the external colors whether or not they are
                // holidays.
                if (cell.Type == CalendarCellType.Empty)
                {
                    cell.Background = this.ExternalDayBackground;
                    cell.DayControl.Foreground = this.ExternalDayForeground;
                }
                else if (cell.IsHoliday)
                {
                    cell.Background = this.DayHolidayBackground;
                    cell.DayControl.Foreground = this.DayHolidayForeground;
                }
                else
                {
                    cell.Background = this.DayWorkingBackground;
                    cell.DayControl.Foreground = this.DayWorkingForeground;
                }
            }
            else if (cell.Type == CalendarCellType.Header)
            {
                cell.DayControl.FontSize = this.HeaderFontSize;
                cell.DayControl.HorizontalAlignment = this.HeaderHorizontalAlignment;
                cell.DayControl.VerticalAlignment = this.HeaderVerticalAlignment;
                if (cell.IsHoliday)
                {
                    cell.DayControl.Foreground = this.HeaderHolidayForeground;
                    cell.Background = this.HeaderHolidayBackground;
                }
                else
                {
                    cell.DayControl.Foreground = this.HeaderWorkingForeground;
                    cell.Background = this.HeaderWorkingBackground;
                }

                // A caption replaces the text only when its weekday has a key; weekdays without
                // one keep the single letter.
                if (this.HeaderCaptions != null)
                {
                    if (cell.Date != null)
                    {
                        if (this.HeaderCaptions.ContainsKey(cell.Date.Value.DayOfWeek))
                        {
                            cell.DayControl.Text = this.HeaderCaptions[cell.Date.Value.DayOfWeek];
                        }
                    }
                }
            }

            this.G.Children.Add(cell);
        }

        #endregion

        /// <summary>
        /// A Border holding a Viewbox around a small Grid. Its text and holiday lookup are derived
        /// from Date.
        /// </summary>
        private class CalendarCell : Border
        {
            #region Constructors

            public CalendarCell(CalendarCellType type, DateTime? date)
                : base()
            {
                this.Date = date;
                this.Type = type;
                this.IsHoliday = false;
                this.DayControl = new TextBlock();
                Grid g = new Grid();
                g.Margin = new Thickness(3, 0, 3, 0);
                g.Children.Add(this.DayControl);
                // The hidden "##" still takes layout space in the same Grid cell. Single- and
                // double-digit numbers therefore get the same width and scale to the same size in
                // the Viewbox.
                g.Children.Add(new TextBlock() { Text = "##", Visibility = Visibility.Hidden });
                this.DayViewboxControl = new Viewbox();
                this.DayViewboxControl.Stretch = Stretch.None;
                this.DayViewboxControl.Child = g;
                this.Child = this.DayViewboxControl;
            }

            #endregion

            #region Properties

            public DateTime? Date { get; private set; }

            public TextBlock DayControl { get; private set; }

            public Viewbox DayViewboxControl { get; private set; }

            public bool IsHoliday { get; set; }

            public CalendarCellType Type { get; private set; }

            #endregion
        }

        #region Private Enums

        /// <summary>
        /// Empty marks days of the previous or next month, Header marks the weekday row, and Day
        /// marks the days of the shown month.
        /// </summary>
        private enum CalendarCellType
        {
            Empty,

            Header,

            Day
        }

        #endregion
    }

    /// <summary>
    /// Horizontal lays out weeks as rows with the header row on top. Vertical transposes them into
    /// columns with the header column first.
    /// </summary>
    public enum CalendarOrientation
    {
        Horizontal,

        Vertical
    }

    #region Enums

    /// <summary>
    /// The default values run from January = 0 to December = 11, one less than DateTime.Month.
    /// </summary>
    [Serializable]
    internal enum MonthOfYear
    {
        January,

        February,

        March,

        April,

        May,

        June,

        July,

        August,

        September,

        October,

        November,

        December
    }

    /// <summary>
    /// Values run from First = 0 through Fourth = 3, followed by Last = 4.
    /// </summary>
    [Serializable]
    internal enum WeekOfMonth
    {
        First,

        Second,

        Third,

        Fourth,

        Last
    }

    #endregion

}
