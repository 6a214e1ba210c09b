/*
 * Builds calendar pages as WPF element trees from two XML style catalogs that are loaded once,
 * when the type is first used. A page style names a XAML template file whose named Border slots
 * each receive one month control. CalendarBuilder builds each month as a grid or a linear layout,
 * according to the style's Type attribute, and the month style element is passed through to shape
 * it. The finished page is measured and arranged at a fixed size so its actual sizes and
 * transforms can be read at once, which GetLayoutArea relies on. Other methods list style ids from
 * the catalog, filtered by page size, orientation, months per page, paper media type and an
 * AddedOn cutoff.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ValnoRa.Base;
    using ValnoRa.Base.Utils;
    using System.Windows.Media;
    using System.Windows.Markup;
    using ValnoRa.Base.IO;





    public static class CalendarHelper {

        /// <summary>
        /// Main style catalog, queried by every method here except GetPsdCalendar.
        /// </summary>
        private static readonly XElement configuration;
        /// <summary>
        /// Separate catalog read only by GetPsdCalendar.
        /// </summary>
        private static readonly XElement psdConfiguration;
        /// <summary>
        /// Directory that holds the main catalog; the Template paths in Style elements are resolved
        /// against it.
        /// </summary>
        private static readonly DirectoryInfoEx rootDir;


        /// <summary>
        /// Runs once, on first use of the type. If a catalog is missing or malformed the load
        /// throws, and the runtime then reports a TypeInitializationException on this and every
        /// later access to the class.
        /// </summary>
        static CalendarHelper()
        {
            string configurationFile = ResourceProviderUtils.GetFile(string.Format("Calendars/{0}", "CalendarStyles.xml"));
            rootDir = new FileInfoEx(configurationFile).Parent;

            configuration = XElement.Load(configurationFile);

            psdConfiguration = XElement.Load(ResourceProviderUtils.GetFile(string.Format("Calendars/{0}", "CalendarStyles_PSD.xml")));
        }


        public static Grid GetCalendar(
            bool isPreview,
            int startYear, int startMonth,
            string region, string culture,
            double pageWidth, double pageHeight,
            string calendarStyleId, string calendarMonthStyleId
        )
        {
            XElement styleElement = configuration.Descendants("Style").FirstOrDefault(x => x.Attribute("Id").Value == calendarStyleId);
            // A style without a Type attribute is treated as a grid layout; only the exact value
            // Linear selects the linear builder.
            string gridType = styleElement.GetAttributeValueOrDefault("Type", "Grid");



            XElement monthStyleElement = configuration.Descendants("MonthStyle").FirstOrDefault(x => x.Attribute("Id").Value == calendarMonthStyleId);


            Grid result = GetTemplateByCalendarStyleId(calendarStyleId, calendarMonthStyleId);
            // Set as the template's DataContext so its XAML can bind to half the page width and
            // height.
            var model = new CalendarModel { HalfHeight = pageHeight / 2, HalfWidth = pageWidth / 2 };
            result.DataContext = model;

            DateTime monthBeginning = new DateTime(startYear, startMonth, 1);
            // The loop below advances one month before reaching slot M0, so this starts one month
            // early. For example, a start of 2024-03 puts slot M0 on March 2024 and slot M1 on
            // April 2024.
            monthBeginning = monthBeginning.AddMonths(-1);


            // Counts which of the slots M0 to M23 the template actually defines; FindName returns
            // null for absent names, so those are not counted. More than one slot tells the grid
            // builder that this is a multi-month page.
            int monthsPerPage = 0;
            for (int i = 0; i < 24; i++) {
                if ((Border)result.FindName("M" + i.ToString()) != null) {
                    monthsPerPage++;
                }
            }

            // The month advances on every iteration, even when the slot is missing, so slot Mi
            // always shows the start month plus i months. A template with only M0 and M2 therefore
            // shows the first and third months and skips the second. AddMonths rolls the year
            // over, so a December start puts M1 in January of the next year.
            for (int i = 0; i < 24; i++) {
                monthBeginning = monthBeginning.AddMonths(1);

                Border monthBorder = (Border)result.FindName("M" + i.ToString());
                if (monthBorder != null) {

                    Grid grid = new Grid();
                    if (gridType == "Linear") {
                        grid.Children.Add(
                            new Viewbox {
                                Child = CalendarBuilder.GetLinearMonthControl(
                                    monthBeginning.Year, monthBeginning.Month,
                                    region, culture,
                                    monthStyleElement
                                )
                            }
                        );
                    }
                    else {
                        // The last argument is true for portrait pages, where the width is less
                        // than the height.
                        grid.Children.Add(
                            new Viewbox {
                                Child = CalendarBuilder.GetGridMonthControl(
                                    isPreview,
                                    monthBeginning.Year, monthBeginning.Month,
                                    region, culture,
                                    monthStyleElement,
                                    monthsPerPage>1,  
                                    pageWidth<pageHeight
                                )
                            }
                        );                        
                    }
                    // Each month sits in a Viewbox inside a fresh Grid, so the month control
                    // scales to whatever size the template gives its slot.
                    monthBorder.Child = grid;
                }
            }




            // The template is fixed at the page size and then wrapped in a stretching Viewbox, so
            // its content scales uniformly if the outer page is resized.
            result.Width = pageWidth;
            result.Height = pageHeight;
            var viewbox = new Viewbox {
                Child = result,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            var virtualPage = new Grid();
            virtualPage.Width = pageWidth;
            virtualPage.Height = pageHeight;
            virtualPage.Children.Add(viewbox);
            // Measure, Arrange and UpdateLayout lay the tree out without showing it on screen.
            // After this, ActualWidth, ActualHeight and TransformToAncestor return real values for
            // callers such as GetLayoutArea.
            virtualPage.Measure(new Size(pageWidth, pageHeight));
            virtualPage.Arrange(new Rect(0, 0, pageWidth, pageHeight));
            virtualPage.UpdateLayout();


            return virtualPage;
        }
        /// <summary>
        /// Renders a single month for a style picker. The multi-month flag and isPreview are both
        /// passed to the grid builder as false.
        /// </summary>
        public static Grid GetCalendarMonthStylePreview(int year, int month, string region, string culture, string calendarStyleId, string calendarMonthStyleId, bool isVertical)
        {
            XElement styleElement = configuration.Descendants("Style").FirstOrDefault(x => x.Attribute("Id").Value == calendarStyleId);
            string gridType = styleElement.GetAttributeValueOrDefault("Type", "Grid");

            XElement monthStyleElement = configuration.Descendants("MonthStyle").FirstOrDefault(x => x.Attribute("Id").Value == calendarMonthStyleId);
            FrameworkElement monthControl;
            if (gridType == "Linear") {
                monthControl = CalendarBuilder.GetLinearMonthControl(year, month, region, culture, monthStyleElement);
            }
            else {
                monthControl = CalendarBuilder.GetGridMonthControl(false, year, month, region, culture, monthStyleElement, false, isVertical);
            }

            var viewbox = new Viewbox {
                Child = monthControl,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };


            return new Grid { Children = { viewbox } };
        }
        /// <summary>
        /// Returns the ids of month styles usable with a page style: the DefaultLinearMonthStyles
        /// list for Linear styles, otherwise DefaultGridMonthStyles, after the AddedOn filter. An
        /// unknown calendarStyleId yields an empty list, not the grid defaults.
        /// </summary>
        public static ICollection<string> GetCalendarMonthStyles(string calendarStyleId)
        {
            var result = new List<string>();

            XElement styleElement = configuration.Descendants("Style").FirstOrDefault(x => x.Attribute("Id").Value == calendarStyleId);
            string rulesetName = "DefaultGridMonthStyles";
            if (styleElement != null) {
                string gridType = styleElement.GetAttributeValueOrDefault("Type", "Grid");
                if (gridType == "Linear") {
                    rulesetName = "DefaultLinearMonthStyles";
                }
                List<XElement> validStylesLists = FilterByUpdatesExpirationDate(
                    configuration.Descendants(rulesetName).Descendants("MonthStyle")
                );

                foreach (XElement style in validStylesLists) {
                    string Id = style.Attribute("Id").Value;
                    result.Add(Id);
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the Style ids under every Rule that passes all the filters below; width and
        /// height are in device-independent units. Ids are not deduplicated, so a style listed
        /// under two matching rules appears twice.
        /// </summary>
        public static ICollection<string> GetCalendarStyles(double width, double height, int monthsPerPage, PaperMediaType requiredPaperMediaType)
        {
            var result = new List<string>();

            List<XElement> validRules = FilterByUpdatesExpirationDate(configuration.Descendants("Rule"));

            foreach (XElement rule in validRules) {
                PaperMediaType paperMediaType = rule.GetAttributeValueOrDefault<PaperMediaType>("PaperMediaType", PaperMediaType.Normal);
                if (paperMediaType == requiredPaperMediaType) {
                    // Size bounds are given in whole inches in the catalog and become WPF units at
                    // 96 per inch, so MinWidth 8 becomes 768. A bound that is absent or zero
                    // imposes no limit.
                    double minWidth = rule.GetAttributeValueOrDefault<int>("MinWidth", 0) * 96;
                    double maxWidth = rule.GetAttributeValueOrDefault<int>("MaxWidth", 0) * 96;
                    double minHeight = rule.GetAttributeValueOrDefault<int>("MinHeight", 0) * 96;
                    double maxHeight = rule.GetAttributeValueOrDefault<int>("MaxHeight", 0) * 96;

                    if (minWidth > 0 && minWidth > width) {
                        continue;
                    }
                    if (maxWidth > 0 && maxWidth < width) {
                        continue;
                    }
                    if (minHeight > 0 && minHeight > height) {
                        continue;
                    }
                    if (maxHeight > 0 && maxHeight < height) {
                        continue;
                    }

                    // Ratios are written as a:b, and an absent attribute gives 0, which turns the
                    // check off. Both tests use the short side over the long side, so a 600 by 800
                    // page has a ratio of 0.75 whichever way it is oriented.
                    double minRatio = GetRatio(rule.GetAttributeValueOrDefault("MinRatio", (string)null));
                    double maxRatio = GetRatio(rule.GetAttributeValueOrDefault("MaxRatio", (string)null));

                    if (minRatio > 0 && (Math.Min(width, height) / Math.Max(width, height)) > minRatio) {
                        continue;
                    }
                    if (maxRatio > 0 && (Math.Min(width, height) / Math.Max(width, height)) < maxRatio) {
                        continue;
                    }

                    // A rule without MonthsPerPage defaults to the requested count, so it always
                    // passes this check.
                    if (rule.GetAttributeValueOrDefault<int>("MonthsPerPage", monthsPerPage) != monthsPerPage) {
                        continue;
                    }

                    if (rule.GetAttributeValueOrDefault("Orientation", "Vertical") == "Vertical" && height < width) {
                        continue;
                    }
                    if (rule.GetAttributeValueOrDefault("Orientation", "Horizontal") == "Horizontal" && width < height) {
                        continue;
                    }

                    foreach (XElement style in rule.Descendants("Style")) {
                        string Id = style.Attribute("Id").Value;
                        result.Add(Id);
                    }
                }
            }
            return result;
        }
        public static Rect GetLayoutArea(
           int startYear, int startMonth,
           string region, string culture,
           double pageWidth, double pageHeight,
           string calendarStyleId, string calendarMonthStyleId
        )
        {
            // Builds a preview page only to measure it; the laid-out tree is what makes the Layout
            // element's actual size and position available.
            Grid calendar = GetCalendar(
                true,
                startYear, startMonth,
                region, culture,
                pageWidth, pageHeight,
                calendarStyleId, calendarMonthStyleId
            );

            // The template must contain a Border named Layout. Its top-left corner is mapped into
            // page coordinates and combined with its laid-out size.
            Border layout = (Border)LogicalTreeHelper.FindLogicalNode(calendar, "Layout");
            GeneralTransform transform = layout.TransformToAncestor(calendar);
            Point point = transform.Transform(new Point(0, 0));

            return new Rect(point.X, point.Y, layout.ActualWidth, layout.ActualHeight);
        }
        /// <summary>
        /// Builds one grid month from the separate catalog at the given size. If the requested id
        /// is not found it falls back to the month style with Id Default. The multi-month flag is
        /// always true, and the element is laid out before it is returned, as in GetCalendar.
        /// </summary>
        public static Grid GetPsdCalendar(
            int startYear, int startMonth,
            string region, string culture,
            double width, double height,
            string calendarMonthStyleId
        )
        {
            XElement monthStyleElement = psdConfiguration.Descendants("MonthStyle")
                                                            .FirstOrDefault(x => x.Attribute("Id").Value == calendarMonthStyleId);
            if (monthStyleElement == null) {
                monthStyleElement = psdConfiguration.Descendants("MonthStyle")
                                                    .FirstOrDefault(x => x.Attribute("Id").Value == "Default");
            }

            Grid element = new Grid { Width = width, Height = height };

            element.Children.Add(
                new Viewbox {
                    Child = CalendarBuilder.GetGridMonthControl(
                        false,
                        startYear, startMonth,
                        region, culture,
                        monthStyleElement,
                        true,
                        width<height
                    )
                }
            );

            element.Measure(new Size(width, height));
            element.Arrange(new Rect(0, 0, width, height));
            element.UpdateLayout();

            return element;
        }
        /// <summary>
        /// Parses the XAML template named by the style's Template attribute, resolved relative to
        /// the catalog directory. The parser context maps the default and x prefixes to the WPF
        /// presentation and XAML namespaces, so template files can use them without declaring them.
        /// The root element must be a Grid for the cast to succeed.
        /// </summary>
        public static Grid GetTemplateByCalendarStyleId(string calendarStyleId, string calendarMonthStyleId)
        {
            XElement styleElement = configuration.Descendants("Style").Where(x => x.Attribute("Id").Value == calendarStyleId).FirstOrDefault();
            XElement monthStyleElement = configuration.Descendants("MonthStyle").Where(x => x.Attribute("Id").Value == calendarMonthStyleId).FirstOrDefault();

            ParserContext context = new ParserContext();
            context.XmlnsDictionary[""] = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            context.XmlnsDictionary["x"] = "http://schemas.microsoft.com/winfx/2006/xaml";
            string xaml = File.ReadAllText(rootDir.GetChildFile(styleElement.Attribute("Template").Value).FullName);
            Grid result = (Grid)XamlReader.Parse(xaml, context);

            return result;
        }




        /// <summary>
        /// Keeps elements that have no AddedOn attribute. Otherwise AddedOn is a yyyy-MM month,
        /// parsed as the first day of that month and moved on by one month. An entry added in month
        /// M is kept only if DomainFeatures.UpdatesExpirationDate falls after the first day of
        /// month M+1. A value in any other format makes ParseExact throw.
        /// </summary>
        private static List<XElement> FilterByUpdatesExpirationDate(IEnumerable<XElement> source)
        {
            return source.Where(
                        (XElement element) => {
                            string addedOnStr = element.GetAttributeValueOrDefault("AddedOn", string.Empty);
                            if (StringUtils.IsNullOrEmpty(addedOnStr)) {
                                return true;
                            }

                            DateTime addedOn = DateTime.ParseExact(addedOnStr, "yyyy-MM", CultureInfo.InvariantCulture).AddMonths(1);
                            return addedOn < DomainFeatures.UpdatesExpirationDate;
                        }
                    ).ToList();
        }
        /// <summary>
        /// Turns a:b into a divided by b, so 2:3 gives about 0.667, and null gives 0, which callers
        /// read as no limit. Parsing uses the current culture.
        /// </summary>
        private static double GetRatio(string ratioStr)
        {
            if (ratioStr == null) {
                return 0;
            }
            string[] split = ratioStr.Split(':');
            return double.Parse(split[0]) / double.Parse(split[1]);
        }




        /// <summary>
        /// Binding source for the page template; GetCalendar sets it as the template's DataContext.
        /// </summary>
        public class CalendarModel {

            public double HalfHeight { get; set; }
            public double HalfWidth { get; set; }

        }



    }
}
