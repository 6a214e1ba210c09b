/*
 * Lets the user pick the product language, calendar region and starting month of an order, and
 * writes those picks into the OrderViewState shared through the view navigator. When the control
 * is loaded, three loaders fill one list box each. They use the view state and the product's own
 * settings, and preselect the stored or current value. Three registered commands open a chooser
 * dialog over a list's items and copy the chosen item back into that list. Confirm then reads the
 * three selections and writes each one that exists into the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using System.Globalization;
using System.Collections;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;


namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for SelectCalendarParamsView.xaml
    /// </summary>
    public partial class SelectCalendarParamsView : UserControl, IConfirmable
    {
        /// <summary>
        /// Maps the three command names registered in the constructor to the methods that open the
        /// chooser dialogs.
        /// </summary>
        private readonly CommandRegistry registry;

        public SelectCalendarParamsView()
        {
            InitializeComponent();

            // The lists are built when the control is loaded, not here. Each load rebuilds them
            // from the view state, so earlier selections are reset to what the state holds.
            Loaded += WhenLoaded;

            registry = new CommandRegistry(this);
            registry.Register("ChangeCulture", ChangeCulture);
            registry.Register("ChangeRegion", ChangeRegion);
            registry.Register("ChangeStartingMonth", ChangeStartingMonth);
        }

        /// <summary>
        /// Always returns true, so confirming never blocks navigation. If no navigator is found,
        /// nothing is written. A list with no selection leaves its state value as it was.
        /// </summary>
        public bool Confirm()
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
            {
                OrderViewState state = viewNavigator.ViewState;

                CalendarCulture calendarCultureViewModel = CultureListBox.SelectedItem as CalendarCulture;
                if (calendarCultureViewModel != null)
                {
                    // Culture holds the two-letter language code built in LoadCultures, not a full
                    // culture name.
                    state.ProductCulture = calendarCultureViewModel.Culture;
                }
                CalendarCulture calendarRegionViewModel = RegionListBox.SelectedItem as CalendarCulture;
                if (calendarRegionViewModel != null)
                {
                    // This is a region Name, or an empty string when the user picked the "none"
                    // entry that LoadRegions adds when there is more than one region.
                    state.CalendarRegion = calendarRegionViewModel.Culture;
                }
                CalendarStartingMonth calendarStartingMonth = StartingMonthListBox.SelectedItem as CalendarStartingMonth;
                if (calendarStartingMonth != null)
                {
                    // Month and year come from one item, so they are always written together.
                    state.CalendarMonth = calendarStartingMonth.Month;
                    state.CalendarYear = calendarStartingMonth.Year;
                }
            }
            return true;
        }

        /// <summary>
        /// The chooser shows the list's own items by DisplayName and starts on the current
        /// selection. The callback puts the chosen object back as the list's SelectedItem, which
        /// works because it is one of the same item instances.
        /// </summary>
        private void ChangeCulture()
        {
            ChooserProcessView chooserProcessView = new ChooserProcessView(CultureListBox.ItemsSource, "DisplayName", CultureListBox.SelectedItem, false, null);
            ViewUtils.OpenDialog(this, "", null, chooserProcessView, () => { CultureListBox.SelectedItem = chooserProcessView.SelectedItem; });
        }

        private void ChangeRegion()
        {
            ChooserProcessView chooserProcessView = new ChooserProcessView(RegionListBox.ItemsSource, "DisplayName", RegionListBox.SelectedItem, false, null);
            ViewUtils.OpenDialog(this, "", null, chooserProcessView, () => { RegionListBox.SelectedItem = chooserProcessView.SelectedItem; });
        }

        private void ChangeStartingMonth()
        {
            ChooserProcessView chooserProcessView = new ChooserProcessView(StartingMonthListBox.ItemsSource, "DisplayName", StartingMonthListBox.SelectedItem, false, null);
            ViewUtils.OpenDialog(this, "", null, chooserProcessView, () => { StartingMonthListBox.SelectedItem = chooserProcessView.SelectedItem; });
        }

        private void LoadCultures()
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            // Retrieve language and current culture
            String language = viewNavigator.ViewState.ProductCulture ?? viewNavigator.ViewState.Language;
            // Only keep the first two letters of the language
            language = language.Left(2);
            // This culture only title-cases the display names and picks which entry to preselect.
            CultureInfo currentCulture = new CultureInfo(language);

            // List of calendar cultures
            List<CalendarCulture> calendarCultures = new List<CalendarCulture>();

            // List of already added languages
            List<String> alreadyAdded = new List<string>();
            // The invariant culture reports "iv" as its two-letter language name, so seeding the
            // list keeps it out of the choices.
            alreadyAdded.Add("iv");

            // Try to find the current culture while filling the list
            object selectedCulture = null;

            // Get cultures from viewNavigator
            CultureInfo[] cultures = DomainHelper.GetProductCultures().ToList().ToArray();
            // A non-empty product setting replaces the default list entirely. Empty segments are
            // dropped, so "de-DE;fr-FR;" yields two cultures.
            if (viewNavigator.ViewState.Product.ProductCultures.HasContent())
            {
                string[] productCultures = viewNavigator.ViewState.Product.ProductCultures.Split(';');
                cultures = productCultures.Where(x => x.HasContent()).Select(x => new CultureInfo(x)).ToArray();
            }

            if (cultures.Length == 1)
            {
                // With a single culture the list is hidden, but it is still filled and selected
                // below, so Confirm still writes that culture.
                this.CultureListBoxContainer.Visibility = System.Windows.Visibility.Collapsed;
            }

            foreach (CultureInfo culture in cultures.OrderBy(x => x.Name))
            {
                // Entries are unique by two-letter language. Since cultures are visited in name
                // order, "de-AT" comes before "de-DE" and supplies the display name for "de".
                if (!alreadyAdded.Contains(culture.TwoLetterISOLanguageName))
                {
                    // Set display name
                    string displayName = currentCulture.TextInfo.ToTitleCase(culture.NativeName);
                    if (!culture.NativeName.Equals(culture.EnglishName))
                    {
                        // The name is shown as "Native (English)" only when the two names differ.
                        // Otherwise the native name stands alone.
                        displayName = currentCulture.TextInfo.ToTitleCase(culture.NativeName) + " (" + currentCulture.TextInfo.ToTitleCase(culture.EnglishName) + ")";
                    }

                    // Add culture
                    CalendarCulture calendarCulture = new CalendarCulture(culture.TwoLetterISOLanguageName, displayName);
                    calendarCultures.Add(calendarCulture);

                    // Add culture to already added list
                    alreadyAdded.Add(culture.TwoLetterISOLanguageName);

                    // Try to find the current culture while filling the list
                    if (selectedCulture == null && String.Equals(culture.TwoLetterISOLanguageName, currentCulture.TwoLetterISOLanguageName))
                    {
                        selectedCulture = calendarCulture;
                    }
                }
            }

            CultureListBox.SelectionMode = SelectionMode.Single;
            CultureListBox.DisplayMemberPath = "DisplayName";
            // The list is shown sorted by display name, not by culture name. The selection holds
            // the same object, so sorting does not lose it.
            CultureListBox.ItemsSource = calendarCultures.OrderBy(x => x.DisplayName).ToList();
            if (selectedCulture != null)
            {
                CultureListBox.SelectedItem = selectedCulture;
            }
            else
            {
                // When the current language is not among the choices, the first entry by display
                // name is selected instead.
                CultureListBox.SelectedIndex = 0;
            }
            CultureListBox.ScrollIntoView(selectedCulture);
        }

        private void LoadRegions()
        {

            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            // Retrieve region and current culture
            String region = viewNavigator.ViewState.CalendarRegion ?? RegionInfo.CurrentRegion.Name;
            // Region names are title-cased with the thread culture, unlike language names, which
            // use the product language.
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            // Set language
            String language = viewNavigator.ViewState.ProductCulture ?? viewNavigator.ViewState.Language;
            // Only keep the first two letters of the language
            language = language.Left(2);

            SelectLanguageInfo.GetSelectLanguageInfos();

            // Get all regions
            List<RegionInfoEx> regions = DomainHelper.GetCalendarRegions().OrderBy(x => x.NativeName).ToList();

            // List of culture models used by ViewModel
            List<CalendarCulture> calendarCultures = new List<CalendarCulture>();
            // Try to find the current culture while filling the list
            object selectedRegion = null;

            // Get regions from viewNavigator
            if (viewNavigator.ViewState.Product.CalendarRegions.HasContent())
            {
                string[] calendarRegions = viewNavigator.ViewState.Product.CalendarRegions.Split(';');
                IEnumerable<string> choosenRegions = calendarRegions.Where(x => x.HasContent());
                // The product filter compares two-letter region codes, while preselection below
                // compares the full region Name.
                regions = regions.Where(x => choosenRegions.Contains(x.TwoLetterISORegionName)).ToList();
            }

            if (regions.Count == 1)
            {
                // With a single region the list is hidden, and no "none" entry is added below, so
                // that region is selected and saved.
                this.RegionListBoxContainer.Visibility = System.Windows.Visibility.Collapsed;
            }

            foreach (RegionInfoEx ri in regions.OrderBy(x => x.Name))
            {
                // Set display name
                string displayName = currentCulture.TextInfo.ToTitleCase(ri.NativeName);
                if (!ri.NativeName.Equals(ri.EnglishName))
                {
                    displayName = currentCulture.TextInfo.ToTitleCase(ri.NativeName) + " (" + currentCulture.TextInfo.ToTitleCase(ri.EnglishName) + ")";
                }
                if(ri.TwoLetterISORegionName.Equals("GB"))
                {
                    // For GB and FR the English name alone is shown, without title-casing or the
                    // native name.
                    displayName = ri.EnglishName;
                }
                if (ri.TwoLetterISORegionName.Equals("FR"))
                {
                    displayName = ri.EnglishName;
                }

                // Add culture
                CalendarCulture calendarCulture = new CalendarCulture(ri.Name, displayName);
                calendarCultures.Add(calendarCulture);

                // Try to find the current culture while filling the list
                if (selectedRegion == null && String.Equals(ri.Name, region, StringComparison.OrdinalIgnoreCase))
                {
                    selectedRegion = calendarCulture;
                }
                // On an IxvonoQuickLab kiosk with no configured culture, the region matching the
                // language code wins and overrides the match on the saved or current region,
                // because it is checked after it on every pass and does not test selectedRegion ==
                // null.
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && DiLandApp.Core.Settings.CurrentCulture.IsNullOrEmpty() && String.Equals(ri.TwoLetterISORegionName, language, StringComparison.OrdinalIgnoreCase))
                {
                    selectedRegion = calendarCulture;
                }
            }

            calendarCultures = calendarCultures.OrderBy(x => x.DisplayName).ToList();
            if (regions.Count > 1)
            {
                // The "none" entry has an empty culture and is put first, after sorting, so it
                // stays at the top of the list.
                calendarCultures.Insert(0, new CalendarCulture("", viewNavigator.ViewState.LocManager.GetString("S_Views_SelectCalendarParams_Region_None")));
            }

            RegionListBox.SelectionMode = SelectionMode.Single;
            RegionListBox.DisplayMemberPath = "DisplayName";
            RegionListBox.ItemsSource = calendarCultures;
            if (selectedRegion != null)
            {
                RegionListBox.SelectedItem = selectedRegion;
            }
            else
            {
                // When nothing matched, index 0 is the "none" entry if there is more than one
                // region. A saved empty region ends up here too, since no region has an empty
                // Name.
                RegionListBox.SelectedIndex = 0;
            }
            RegionListBox.ScrollIntoView(selectedRegion);
        }

        private void LoadStartingMonths()
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            // Month names use the order's Language, not the ProductCulture chosen in the language
            // list.
            CultureInfo culture = new CultureInfo(viewNavigator.ViewState.Language.Left(2));

            DateTime currentDate = DateTime.Today;

            object selectedMonth = null;
            // The list starts in January of the current year and covers 48 months. Starting in a
            // year Y, it runs from January Y through December Y+3.
            currentDate = new DateTime(currentDate.Year, 1, 1);
            List<CalendarStartingMonth> calendarStartingMonths = new List<CalendarStartingMonth>();
            for (int i = 0; i < 48; i++)
            {
                String displayName = culture.TextInfo.ToTitleCase(culture.DateTimeFormat.GetMonthName(currentDate.Month)) + " " + currentDate.Year;
                CalendarStartingMonth calendarStartingMonth = new CalendarStartingMonth(currentDate.Month, currentDate.Year, displayName);
                calendarStartingMonths.Add(calendarStartingMonth);

                if (currentDate.Month == viewNavigator.ViewState.CalendarMonth && currentDate.Year == viewNavigator.ViewState.CalendarYear)
                {
                    // An item is preselected only when both its month and year match the stored
                    // values.
                    selectedMonth = calendarStartingMonth;
                }
                currentDate = currentDate.AddMonths(1);
            }

            StartingMonthListBox.SelectionMode = SelectionMode.Single;
            StartingMonthListBox.DisplayMemberPath = "DisplayName";
            StartingMonthListBox.ItemsSource = calendarStartingMonths;
            // Unlike the other two lists there is no fallback to the first item. If the stored
            // month is outside the 48, the selection stays null and Confirm leaves the stored
            // month and year unchanged.
            StartingMonthListBox.SelectedItem = selectedMonth;
            StartingMonthListBox.ScrollIntoView(selectedMonth);
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Each loader reads the view state on its own, so none depends on the results of
            // another.
            LoadCultures();
            LoadRegions();
            LoadStartingMonths();
        }

        /// <summary>
        /// Used for both the language list and the region list. Culture holds a two-letter language
        /// code, a region Name, or an empty string for "none".
        /// </summary>
        private class CalendarCulture
        {
            public CalendarCulture(String culture, String displayName)
            {
                Culture = culture;
                DisplayName = displayName;
            }
            public String Culture { get; private set; }
            public String DisplayName { get; private set; }
        }

        /// <summary>
        /// Month is 1 to 12 as produced by DateTime. Year is the full calendar year.
        /// </summary>
        private class CalendarStartingMonth
        {
            public CalendarStartingMonth(int month, int year, string displayName)
            {
                Month = month;
                Year = year;
                DisplayName = displayName;
            }
            public string DisplayName { get; private set; }
            public int Month { get; private set; }
            public int Year { get; private set; }
        }
    }
}
