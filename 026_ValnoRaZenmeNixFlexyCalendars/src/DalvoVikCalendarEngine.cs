/*
 * Turns a JSON style description into WPF settings for month calendar pages and an optional year
 * label. The constructor parses the JSON once and fixes two scale factors from the largest side
 * length. LoadStyle then picks a per-month section or the root object, and LoadStyleInternal
 * copies sizes, fonts, colours, alignments and holiday data onto the given PageMonthCalendar.
 * GetYearControl builds a separate year TextBlock only when a "yearparam" section exists, which is
 * also what SinglePage reports. Private helpers turn the JSON strings into doubles, brushes, font
 * styles, alignments and canvas placement.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    public class DalvoVikCalendarEngine
    {
        /// <summary>
        /// Culture used for number parsing: its NumberFormat is replaced by a fresh
        /// NumberFormatInfo whose decimal separator is '.'. ParseDouble also turns commas into dots
        /// first, so "12,5" and "12.5" both read as 12.5.
        /// </summary>
        private CultureInfo culture = new CultureInfo("it-IT") { NumberFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." } };
        private readonly bool creativo;
        private readonly JObject moreInfo;
        private readonly double scaleFont;
        private readonly double scalePosition;
        /// <summary>
        /// True when the JSON has a "yearparam" section; without it GetYearControl returns null.
        /// </summary>
        private readonly bool singlePage;

        public DalvoVikCalendarEngine(string jsonStyle, bool creativo, double maxSideLenght)
        {
            // JObject.Parse throws on malformed JSON, so no engine is created for an invalid
            // style.
            this.moreInfo = JObject.Parse(jsonStyle);
            this.singlePage = this.moreInfo["yearparam"] != null;
            this.creativo = creativo;
            // Style coordinates use a 500-unit design scale and font sizes a 5000-unit one: with
            // maxSideLenght 1000, scalePosition is 2 and scaleFont is 0.2, so a width of 250
            // becomes 500.
            this.scalePosition = maxSideLenght / 500;
            this.scaleFont = maxSideLenght / 5000;
        }

        public bool SinglePage
        {
            get
            {
                return this.singlePage;
            }
        }

        /// <summary>
        /// Returns null when "yearparam" is absent or its "drawyear" flag is false; a missing
        /// "drawyear" counts as true. Otherwise the block gets only the font and dimension settings
        /// present in that section.
        /// </summary>
        public FrameworkElement GetYearControl(int year)
        {
            var jToken = this.moreInfo["yearparam"];
            if (jToken == null)
                return null;
            if (jToken["drawyear"] != null && !jToken.Value<bool>("drawyear"))
                return null;

            var yearTextBlock = new TextBlock();
            yearTextBlock.Text = year.ToString();
            yearTextBlock.TextAlignment = TextAlignment.Justify;
            yearTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
            yearTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            var fontParameter = jToken["font"];
            if (fontParameter != null)
            {
                if (fontParameter["yearfontcolor"] != null)
                    yearTextBlock.Foreground = this.ParseBrush(fontParameter.Value<string>("yearfontcolor"));

                if (fontParameter["yearfontfamily"] != null)
                    yearTextBlock.FontFamily = new FontFamily(fontParameter.Value<string>("yearfontfamily"));

                // Unlike the year run that LoadStyleInternal adds to the month title, this block
                // honours "yearfontsize", scaled by ParseFontSize.
                if (fontParameter["yearfontsize"] != null)
                    yearTextBlock.FontSize = this.ParseFontSize(fontParameter.Value<string>("yearfontsize"));

                if (fontParameter["yearfontstyle"] != null)
                {
                    var style = this.ParseFontStyle(fontParameter.Value<string>("yearfontstyle"));
                    yearTextBlock.FontStyle = style.Item1;
                    yearTextBlock.FontWeight = style.Item2;
                }
            }
            var dimensionParameter = jToken["dimension"];
            if (dimensionParameter != null)
                this.SetDimension(dimensionParameter, yearTextBlock);

            return yearTextBlock;
        }

        public void LoadStyle(PageMonthCalendar calendar)
        {
            // The per-month section is looked up by key, e.g. "monthparam3" for March. With no
            // such key the whole root object, including any "yearparam", serves as the style.
            var monthTag = this.moreInfo["monthparam" + calendar.Month];
            if (monthTag == null)
                monthTag = this.moreInfo;

            // Creative mode gives the page a white background at alpha 128 of 255, about half
            // transparent.
            if (this.creativo)
            {
                Color color1 = Color.FromArgb(128, 255, 255, 255);
                calendar.Background = new SolidColorBrush(color1);
            }

            this.LoadStyleInternal(calendar, monthTag);
        }

        private void LoadStyleInternal(PageMonthCalendar calendar, JToken t)
        {
            // The dimension must be applied first, because the month title height below is taken
            // from calendar.Height.
            var dimensionParameter = t["dimension"];
            if (dimensionParameter != null)
                this.SetDimension(dimensionParameter, calendar);

            // ToString("MMMM") takes the month name from the current culture, which is then
            // title-cased with invariant casing rules.
            var monthTextBlock = new TextBlock() { Text = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(new DateTime(calendar.Year, calendar.Month, 1).ToString("MMMM")) };
            // The title fills 12% of the page height, so a 500-high calendar gets a 60-high
            // Viewbox. If the calendar has no explicit Height, WPF's NaN default carries over and
            // the Viewbox sizes itself.
            var monthControl = new Viewbox()
            {
                Stretch = Stretch.Uniform,
                Child = monthTextBlock,
                Height = calendar.Height * 0.12
            };

            calendar.TitleControl = monthControl;

            // Header captions are fixed two-letter strings keyed by DayOfWeek; the JSON cannot
            // change them.
            Dictionary<DayOfWeek, String> dayOfWeekNames = new Dictionary<DayOfWeek, string>() 
                {
                    {DayOfWeek.Monday,"Lu" },
                    {DayOfWeek.Tuesday,"Ma" },
                    {DayOfWeek.Wednesday,"Me" },
                    {DayOfWeek.Thursday,"Gi" },
                    {DayOfWeek.Friday,"Ve" },
                    {DayOfWeek.Saturday,"Sa" },
                    {DayOfWeek.Sunday,"Do" }
                };
            calendar.HeaderCaptions = dayOfWeekNames;
            // GetInstance adds one to its end year, so holidays of calendar.Year and of the
            // following year are both loaded.
            calendar.HolidayProvider = HolidayProvider.GetInstance("it", "it", calendar.Year, calendar.Year);

            var fontParameter = t["font"];
            if (fontParameter != null)
            {
                if (fontParameter["dayfontfamily"] != null)
                    calendar.FontFamily = new FontFamily(fontParameter.Value<string>("dayfontfamily"));

                if (fontParameter["daysofweekfontcolor"] != null)
                    calendar.HeaderWorkingForeground = calendar.HeaderHolidayForeground = this.ParseBrush(fontParameter.Value<string>("daysofweekfontcolor"));
                // HeaderSize is cleared only when a "font" section exists.
                calendar.HeaderSize = null;

                if (fontParameter["dayfontcolor"] != null)
                    calendar.DayWorkingForeground = this.ParseBrush(fontParameter.Value<string>("dayfontcolor"));

                if (fontParameter["holidayfontcolor"] != null)
                    calendar.DayHolidayForeground = this.ParseBrush(fontParameter.Value<string>("holidayfontcolor"));

                if (fontParameter["monthfontcolor"] != null)
                    monthTextBlock.Foreground = this.ParseBrush(fontParameter.Value<string>("monthfontcolor"));

                if (fontParameter["monthfontfamily"] != null)
                    monthTextBlock.FontFamily = new FontFamily(fontParameter.Value<string>("monthfontfamily"));

                if (fontParameter["monthfontstyle"] != null)
                {
                    var style = this.ParseFontStyle(fontParameter.Value<string>("monthfontstyle"));
                    monthTextBlock.FontStyle = style.Item1;
                    monthTextBlock.FontWeight = style.Item2;
                }
            }


            var layoutParameter = t["layout"];
            if (layoutParameter != null)
            {
                // Only "vertical" (trimmed, any case) selects vertical days. Any other value, or a
                // missing key, sets Horizontal whenever a "layout" section exists.
                var orientation = (layoutParameter["dayorientation"] != null && layoutParameter.Value<string>("dayorientation").Trim().ToLower() == "vertical") ?
                    CalendarOrientation.Vertical : CalendarOrientation.Horizontal;
                calendar.Orientation = orientation;

                // Any "yearposition" other than "none" (compared case-insensitively but not
                // trimmed) appends a space and the year to the title. The value itself positions
                // nothing.
                if (layoutParameter["yearposition"] != null && layoutParameter.Value<string>("yearposition").ToLower() != "none")
                {
                    var yearRun = new Run()
                    {
                        Text = " " + calendar.Year.ToString()
                    };
                    monthTextBlock.Inlines.Add(yearRun);

                    // The year run takes the year font colour, family and style but not its size;
                    // the Viewbox scales the whole title uniformly.
                    if (fontParameter != null)
                    {
                        if (fontParameter["yearfontcolor"] != null)
                            yearRun.Foreground = this.ParseBrush(fontParameter.Value<string>("yearfontcolor"));

                        if (fontParameter["yearfontfamily"] != null)
                            yearRun.FontFamily = new FontFamily(fontParameter.Value<string>("yearfontfamily"));

                        if (fontParameter["yearfontstyle"] != null)
                        {
                            var style = this.ParseFontStyle(fontParameter.Value<string>("yearfontstyle"));
                            yearRun.FontStyle = style.Item1;
                            yearRun.FontWeight = style.Item2;
                        }
                    }
                }
                // A true transparency flag wins over "daysofweekbackgroundcolor"; with neither,
                // the header backgrounds are left as they were.
                if (layoutParameter["daysofweekbackgroundtransparent"] != null && layoutParameter.Value<bool>("daysofweekbackgroundtransparent"))
                    calendar.HeaderWorkingBackground = calendar.HeaderHolidayBackground = Brushes.Transparent;
                else if (layoutParameter["daysofweekbackgroundcolor"] != null)
                    calendar.HeaderWorkingBackground = calendar.HeaderHolidayBackground = this.ParseBrush(layoutParameter.Value<string>("daysofweekbackgroundcolor"));

                calendar.HeaderVerticalAlignment = VerticalAlignment.Center;
                calendar.HeaderHorizontalAlignment = HorizontalAlignment.Center;

                // "monthposition" takes "vertical,horizontal", e.g. "top,right"; ParseAlign turns
                // it into the three alignments used below.
                if (layoutParameter["monthposition"] != null)
                {
                    var monthAlign = this.ParseAlign(layoutParameter.Value<string>("monthposition"));
                    monthControl.VerticalAlignment = monthAlign.Item1;
                    monthControl.HorizontalAlignment = monthAlign.Item2;
                    monthTextBlock.TextAlignment = monthAlign.Item3;
                }
                calendar.DayVerticalAlignment = VerticalAlignment.Center;
                calendar.DayHorizontalAlignment = HorizontalAlignment.Center;
            }
            if (fontParameter != null)
            {
                // Runs after every other setting so that the header holiday captions copy the
                // final day holiday brush, whether it came from "holidayfontcolor" or from the
                // calendar itself.
                if (fontParameter["mainholidayofweekinholidaycolor"] != null && fontParameter.Value<bool>("mainholidayofweekinholidaycolor"))
                    calendar.HeaderHolidayForeground = calendar.DayHolidayForeground;
            }
        }

        /// <summary>
        /// Parses exactly two comma-separated words, trimmed and case-insensitive: vertical (top,
        /// middle, bottom) then horizontal (left, center, right). "top, right" gives Top, Right and
        /// right-aligned text. Any other number of parts, or an unknown word, leaves
        /// Stretch/Stretch/Left for that part.
        /// </summary>
        private Tuple<VerticalAlignment, HorizontalAlignment, TextAlignment> ParseAlign(string t)
        {
            VerticalAlignment vert = VerticalAlignment.Stretch;
            HorizontalAlignment hor = HorizontalAlignment.Stretch;
            TextAlignment text = TextAlignment.Left;
            var tt = t.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (tt.Length == 2)
            {
                var p1 = tt[0].Trim().ToLower();
                if (p1 == "middle")
                    vert = VerticalAlignment.Center;
                else if (p1 == "top")
                    vert = VerticalAlignment.Top;
                else if (p1 == "bottom")
                    vert = VerticalAlignment.Bottom;


                var p2 = tt[1].Trim().ToLower();
                if (p2 == "left")
                {
                    hor = HorizontalAlignment.Left;
                    text = TextAlignment.Left;
                }
                else if (p2 == "right")
                {
                    hor = HorizontalAlignment.Right;
                    text = TextAlignment.Right;
                }
                else if (p2 == "center")
                {
                    hor = HorizontalAlignment.Center;
                    text = TextAlignment.Center;
                }

            }

            return new Tuple<VerticalAlignment, HorizontalAlignment, TextAlignment>(vert, hor, text);


        }
        /// <summary>
        /// Expects decimal "r|g|b" byte values, e.g. "255|128|0" gives an opaque orange. Empty
        /// parts are dropped; a value above 255 or fewer than three parts throws.
        /// </summary>
        private Brush ParseBrush(string t)
        {
            var s = t.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            return new SolidColorBrush(Color.FromRgb(Byte.Parse(s[0]), Byte.Parse(s[1]), Byte.Parse(s[2])));
        }

        private double ParseDouble(string t)
        {
            return Double.Parse(t.Replace(',', '.'), this.culture);
        }

        /// <summary>
        /// Scales a style size by scaleFont and by 4/3, the ratio of 96 to 72. For example, "30"
        /// with maxSideLenght 1000 gives 30 × 0.2 × 4/3 = 8.
        /// </summary>
        private double ParseFontSize(string t)
        {
            var ff = this.ParseDouble(t);

            return (ff * this.scaleFont * 4 / 3);

        }

        /// <summary>
        /// Recognises only "bold" or "italic", so the two can't be combined; null or any other text
        /// yields normal style and weight.
        /// </summary>
        private Tuple<FontStyle, FontWeight> ParseFontStyle(string t)
        {
            FontStyle f1 = FontStyles.Normal;
            FontWeight w = FontWeights.Normal;
            if (t != null)
            {
                switch (t.Trim().ToLower())
                {
                    case "bold":
                        w = FontWeights.Bold;
                        break;
                    case "italic":
                        f1 = FontStyles.Italic;
                        break;
                    default:
                        break;
                }
            }
            return new Tuple<FontStyle, FontWeight>(f1, w);
        }

        /// <summary>
        /// All four keys "width", "height", "yposition" and "xposition" are needed, and each value
        /// is multiplied by scalePosition. Canvas.Top and Canvas.Left take effect only when the
        /// element sits in a Canvas.
        /// </summary>
        private void SetDimension(JToken dimensionParam, FrameworkElement element)
        {
            element.Width = this.ParseDouble(dimensionParam.Value<string>("width")) * this.scalePosition;
            element.Height = this.ParseDouble(dimensionParam.Value<string>("height")) * this.scalePosition;
            Canvas.SetTop(element, this.ParseDouble(dimensionParam.Value<string>("yposition")) * this.scalePosition);
            Canvas.SetLeft(element, this.ParseDouble(dimensionParam.Value<string>("xposition")) * this.scalePosition);
        }


    }


}
