/*
 * Lets the user choose a passport photo format: a country first, then one of that country's
 * documents. Countries are loaded from the passport photos file when the view is built. Picking a
 * country fills the document list and selects its first entry. Confirm copies the chosen
 * document's Props into the order navigator's view state.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    using DevExpress.Xpo;

    using ValnoRa.Base.Utils;
    using ValnoRa.Base.Collections;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.WindowsApp.Navigation;
    using System.Windows.Controls.Primitives;


    using ValnoRa.DiLand.Library;
    using ValnoRa.DiLand.Library.Domain;

    using ValnoRa.Base.IO;

    using ValnoRa.DiLand.WindowsApp;
    public partial class SelectInternationalPassportPhotosParamsView : UserControl, IConfirmable
    {
        public SelectInternationalPassportPhotosParamsView()
        {
			InitializeComponent();

            // Get passport photo countries.
            var countries = DomainHelper.GetInternationalPassportPhotos(
                DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName, null);

            // Initialize countries list box.
            this.CountryListBox.DisplayMemberPath = "DisplayName";
            this.CountryListBox.ItemsSource = countries;
            // The handler is attached before the initial selection is set, so that selection also
            // fills the document list.
            this.CountryListBox.SelectionChanged += this.WhenCountryListBoxSelectionChanged;

            // Initialize documents list box.
            var defaultCountry = countries.FirstOrDefault(x => x.IsDefault);
            if (defaultCountry == null)
            {
                this.CountryListBox.SelectedIndex = 0;
            }
            else
            {
                // The country flagged IsDefault is preferred, and it is scrolled into view because
                // it may sit below the visible area.
                this.CountryListBox.SelectedItem = defaultCountry;
                this.CountryListBox.ScrollIntoView(this.CountryListBox.SelectedItem);
            }
        }

        #region IConfirmable

        public bool Confirm()
        {
            var orderNavigator = this.GetViewNavigator<OrderViewState>();
            // Returns false when no order navigator is found, so confirmation stops there.
            if (orderNavigator == null)
            {
                return(false);
            }


            var document = this.DocumentListBox.SelectedItem as PassportPhotoDocument;
            // No document is selected here, for example when the chosen country has none.
            if (document == null)
            {
                return(false);
            }

            // Only the document's Props reach the view state, not the document itself.
            orderNavigator.ViewState.InternationalPassportPhotosParams = document.Props;
            return(true);
        }

        #endregion

        private void WhenCountryListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Get selected country.
            var country = this.CountryListBox.SelectedItem as PassportPhotoCountry;
            if (country == null)
            {
                // When the selection is empty, the previous document list is left in place.
                return;
            }

            // Set documents list box content.
            this.DocumentListBox.DisplayMemberPath = "DisplayName";
            this.DocumentListBox.ItemsSource       = country.Documents;
            // The first document is preselected, so the user can confirm without choosing one.
            this.DocumentListBox.SelectedIndex     = 0;
        }
    }
}
