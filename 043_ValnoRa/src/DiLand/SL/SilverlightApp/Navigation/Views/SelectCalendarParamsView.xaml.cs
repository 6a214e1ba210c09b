/*
 * Lets the user pick a product language, a calendar region and a starting month from three
 * single-selection lists. The lists are filled on Loaded and preselect values from the current
 * composition order item in the navigator's view state, with fallbacks when those values are
 * empty. ConfirmView writes the chosen values back to that order item. CalendarCulture and
 * CalendarStartingMonth are the list item types; DisplayName is the member each list shows.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;

    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.SL.SilverlightApp.Navigation;
    using ValnoRa.DiLand.SL.SilverlightApp.Domain;

    public partial class SelectCalendarParamsView
    {
        public SelectCalendarParamsView()
        {
            this.InitializeComponent();
            this.Loaded += this.WhenLoaded;
        }

        /// <summary>
        /// Each list is read on its own, and a list with no selection leaves its field unchanged.
        /// Returns true even when there is no navigator and nothing is written.
        /// </summary>
        public bool ConfirmView()
        {
            var viewNavigator = this.GetNavigator();
            if (viewNavigator != null)
            {
                var orderViewState = viewNavigator.ViewState;
                var compositionOrderItem = orderViewState.CurrentCompositionOrderItem;
                var selectedCultureInfo = this.CultureListBox.SelectedItem as CalendarCulture;
                if (selectedCultureInfo != null) { compositionOrderItem.ProductCulture = selectedCultureInfo.Culture; }
                var selectedRegionInfo = this.RegionListBox.SelectedItem as CalendarCulture;
                // Choosing the "None" region stores an empty string, not null. On the next load
                // LoadRegions keeps that empty name, no region matches it, and index 0 ("None") is
                // selected again.
                if (selectedRegionInfo != null) { compositionOrderItem.CalendarRegion = selectedRegionInfo.Culture; }
                var selectedStartingMonth = this.StartingMonthListBox.SelectedItem as CalendarStartingMonth;
                if (selectedStartingMonth != null)
                {
                    compositionOrderItem.CalendarMonth = selectedStartingMonth.Month;
                    compositionOrderItem.CalendarYear = selectedStartingMonth.Year;
                }
            }

            return true;
        }

        private void LoadCultures()
        {
            var navigator = this.GetNavigator();

            // The order of precedence is the item's ProductCulture, then the view-state Language,
            // then "en".
            var languageCode = navigator.ViewState.CurrentCompositionOrderItem.ProductCulture ?? navigator.ViewState.Language ?? "en";
            var initialCulture = new CultureInfo(languageCode);

            var cultureList = new List<CalendarCulture>();
            // This list also records codes already seen. Each code is appended once added, so
            // cultures that share a two-letter code give one item. For example, "en-GB" and
            // "en-US" give one item built from "en-GB", which comes first in Name order.
            var cultureCodeList = new List<string>() { "iv", "hi" }; // Add unwanted countries here. "iv" is invariant and "hi" is hindi.
            object selectedItem = null;
            var cultures = Utils.GetProductCultures().ToList();
            foreach (var culture in cultures.OrderBy(x => x.Name).ToList())
            {
                if (cultureCodeList.Contains(culture.TwoLetterISOLanguageName) == false)
                {
                    var x = culture.NativeName;
                    var cultureItem = new CalendarCulture(culture.TwoLetterISOLanguageName, x);
                    cultureList.Add(cultureItem);
                    cultureCodeList.Add(culture.TwoLetterISOLanguageName);
                    // The match uses the two-letter code, so a stored "de-AT" selects the "de"
                    // item.
                    if ((selectedItem == null) && (string.Equals(culture.TwoLetterISOLanguageName, initialCulture.TwoLetterISOLanguageName)))
                    {
                        selectedItem = cultureItem;
                    }
                }
            }

            this.CultureListBox.SelectionMode = SelectionMode.Single;
            this.CultureListBox.DisplayMemberPath = "DisplayName";
            // The list is re-sorted by display name after building. selectedItem is one of the
            // same objects, so the selection still resolves.
            this.CultureListBox.ItemsSource = cultureList.OrderBy(x => x.DisplayName).ToList();
            if (selectedItem != null)
            {
                this.CultureListBox.SelectedItem = selectedItem;
            }
            else
            {
                this.CultureListBox.SelectedIndex = 0;
            }

            this.CultureListBox.ScrollIntoView(selectedItem);
        }

        private void LoadRegions()
        {
            var navigator = this.GetNavigator();
            var compositionOrderItem = navigator.ViewState.CurrentCompositionOrderItem;

            // Get default region info.
            var regionName = compositionOrderItem.CalendarRegion;
            // Only null falls back to the current region; an empty string from "None" is kept.
            if (regionName == null) { regionName = RegionInfo.CurrentRegion.Name; }

            Utils.GetSelectLanguageInfos();

            var cultures = new List<CalendarCulture>();
            object selectedItem = null;
            var regions = Utils.GetCalendarRegions();
            foreach (var region in regions.OrderBy(x => x.Name))
            {
                var x = region.NativeName;
                // A native name that differs from the English one gets the English name appended,
                // e.g. "Deutschland (Germany)".
                if (region.NativeName.Equals(region.EnglishName) == false) { x += " (" + region.EnglishName + ")"; }
                var regionItem = new CalendarCulture(region.Name, x);
                cultures.Add(regionItem);
                if ((selectedItem == null) && (string.Equals(region.Name, regionName)))
                {
                    selectedItem = regionItem;
                }
            }

            cultures = cultures.OrderBy(x => x.DisplayName).ToList();

            // "None" is inserted after sorting so it stays first, and the index-0 fallback selects
            // it.
            cultures.Insert(0, new CalendarCulture(string.Empty, LocManager.GetString("S_Views_SelectCalendarParams_Region_None")));

            this.RegionListBox.SelectionMode = SelectionMode.Single;
            this.RegionListBox.DisplayMemberPath = "DisplayName";
            this.RegionListBox.ItemsSource = cultures;
            if (selectedItem != null)
            {
                this.RegionListBox.SelectedItem = selectedItem;
            }
            else
            {
                this.RegionListBox.SelectedIndex = 0;
            }

            this.RegionListBox.ScrollIntoView(selectedItem);
        }

        private void LoadStartingMonths()
        {
            var navigator = this.GetNavigator();
            var compositionOrderItem = navigator.ViewState.CurrentCompositionOrderItem;

            // Set starting month and year if order item info is empty.
            var now = DateTime.Now;
            // Zero means unset. The month defaults to January. The year becomes next year from
            // June on, and this year through May.
            if (compositionOrderItem.CalendarMonth == 0) { compositionOrderItem.CalendarMonth = 1; }
            if (compositionOrderItem.CalendarYear == 0)
            {
                compositionOrderItem.CalendarYear = (now.Month > 5) ? now.Year + 1 : now.Year;
            }

            // Language falls back to "en", as in LoadCultures.
            var cultureInfo = new CultureInfo(navigator.ViewState.Language ?? "en");

            // Calculate current year and month.
            var initialDate = DateTime.Today;
            var currentYear = initialDate.Year;
            if (initialDate.Month >= 9) { currentYear++; }

            // Select item.
            object selectedItem = null;
            // The list starts at January of the current year and covers 48 months, January of year
            // Y through December of Y+3. This range includes the default year.
            initialDate = new DateTime(initialDate.Year, 1, 1);

            var orderCalendarMonthInfo = new List<CalendarStartingMonth>();
            for (var i = 0; i < 48; i++)
            {
                // Month names use the view-state language, not the product culture chosen above.
                var monthName = cultureInfo.DateTimeFormat.GetMonthName(initialDate.Month) + " " + initialDate.Year;
                var startingMonthItem = new CalendarStartingMonth(initialDate.Month, initialDate.Year, monthName);
                orderCalendarMonthInfo.Add(startingMonthItem);
                if ((initialDate.Month == compositionOrderItem.CalendarMonth) && (initialDate.Year == compositionOrderItem.CalendarYear))
                {
                    selectedItem = startingMonthItem;
                }

                initialDate = initialDate.AddMonths(1);
            }

            this.StartingMonthListBox.SelectionMode = SelectionMode.Single;
            this.StartingMonthListBox.DisplayMemberPath = "DisplayName";
            this.StartingMonthListBox.ItemsSource = orderCalendarMonthInfo;
            // This is null, leaving nothing selected, when the stored month and year fall outside
            // the 48-month range.
            this.StartingMonthListBox.SelectedItem = selectedItem;
            this.StartingMonthListBox.ScrollIntoView(selectedItem);
        }

        /// <summary>
        /// The three loads are independent. LoadStartingMonths also writes default month and year
        /// values into the order item.
        /// </summary>
        private void WhenLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LoadCultures();
            this.LoadRegions();
            this.LoadStartingMonths();
        }
    }

    /// <summary>
    /// Culture holds a two-letter language code or a region name, or an empty string for the "None"
    /// region.
    /// </summary>
    public class CalendarCulture
    {
        public CalendarCulture(string culture, string displayName)
        {
            this.Culture = culture;
            this.DisplayName = displayName;
        }

        public string Culture { get; private set; }

        public string DisplayName { get; private set; }
    }

    /// <summary>
    /// Month is 1 to 12, as produced by LoadStartingMonths.
    /// </summary>
    public class CalendarStartingMonth
    {
        public CalendarStartingMonth(int month, int year, string displayName)
        {
            this.Month = month;
            this.Year = year;
            this.DisplayName = displayName;
        }

        public string DisplayName { get; private set; }

        public int Month { get; private set; }

        public int Year { get; private set; }
    }
}
