/*
 * Lets the user pick a country and one of its passport-photo documents from two linked combo
 * boxes. The parameterless constructor loads the country list. The two-argument constructor binds
 * that list, hooks the country handler, and preselects the requested country and document. When a
 * country is chosen whose documents do not include the current one, the handler replaces the
 * document list.
 */
namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.WindowsApp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public partial class SelectPassportPhotoDocumentProcessView : UserControl, IConfirmable
    {
        /// <summary>
        /// Country list loaded once in the parameterless constructor, which the other constructor
        /// chains to.
        /// </summary>
        private readonly List<PassportPhotoCountry> countries;

        public SelectPassportPhotoDocumentProcessView()
        {
            InitializeComponent();
            countries = DomainHelper.GetInternationalPassportPhotosOrCache(false, DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
        }

        public SelectPassportPhotoDocumentProcessView(string country, string document)
            : this()
        {
            CountryComboBox.DisplayMemberPath = "DisplayName";
            // The handler is hooked before the country is selected so that setting SelectedItem
            // below fires it; that is what first fills the document combo box.
            CountryComboBox.SelectionChanged += WhenCountryComboBoxSelectionChanged;

            DocumentComboBox.DisplayMemberPath = "DisplayName";

            CountryComboBox.ItemsSource = countries.ToList();

            // Fallback chain: the country whose EnglishName matches, else the one flagged
            // IsDefault, else the first; First throws if the list is empty.
            PassportPhotoCountry selectedCountry = countries.FirstOrDefault(x => x.EnglishName == country) ?? countries.FirstOrDefault(x => x.IsDefault) ?? countries.First();
            CountryComboBox.SelectedItem = selectedCountry;

            // Runs after the handler has selected the country's first document, so a document
            // whose Document property matches the argument replaces that choice.
            DocumentComboBox.SelectedItem = selectedCountry.Documents.FirstOrDefault(x => x.Props.GetProperty("Document", String.Empty) == document) ?? selectedCountry.Documents.First();
        }

        public bool Confirm()
        {
            return true;
        }

        private void WhenCountryComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PassportPhotoCountry country = CountryComboBox.SelectedItem as PassportPhotoCountry;
            PassportPhotoDocument currentDocument = DocumentComboBox.SelectedItem as PassportPhotoDocument;

            // Keeps the current document when the new country also lists it; otherwise the list
            // and selection reset to the new country's documents.
            if (!country.Documents.Contains(currentDocument))
            {
                PassportPhotoDocument firstDocument = country.Documents.FirstOrDefault();

                DocumentComboBox.ItemsSource = country.Documents;
                DocumentComboBox.SelectedItem = firstDocument;
            }
        }
    }
}
