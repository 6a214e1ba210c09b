using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain.Products;
using Elvozo;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Imaging;
using System.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	/// <summary>
	/// Lets the user choose the country, document type and photo for ID prints, then continue with
	/// the manual or biometric path.
	/// </summary>
	public class AlviVikSelectPhotosView: OrderViewBase, IConfirmable
	{
		readonly List<PassportPhotoCountry> countries;
		Image activeImage;
		Button biometricIDButton;
		ComboBox countryComboBox;
		ComboBox documentComboBox;
		FrameworkElement internationalPassportPhotoContainer;
		Button nextPhotoButton;
		List<PhotoItem> photos;
		Button prevPhotoButton;
		PassportPhotoCountry selectedCountry;
		PassportPhotoDocument selectedDocument;
		PhotoItem selectedPhoto;

		static AlviVikSelectPhotosView()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlviVikSelectPhotosView), new FrameworkPropertyMetadata(typeof(AlviVikSelectPhotosView)));
		}
		public AlviVikSelectPhotosView(): base(null)
		{
			countries = DomainHelper.GetInternationalPassportPhotosOrCache(false, DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
		}
		public string SelectedCountryName {
			get {
				if (selectedCountry != null) {
					return selectedCountry.DisplayName;
				} else {
					return string.Empty;
				}
			}
		}
		public string SelectedDocumentName {
			get {
				if (selectedDocument != null) {
					return selectedDocument.DisplayName;
				} else {
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// Fails while no document is chosen; otherwise stores that document's parameters for later
		/// steps.
		/// </summary>
		public bool Confirm()
		{
			if (selectedDocument == null) {
				return false;
			}
			var vn = ViewNavigator;
			vn.ViewState.InternationalPassportPhotosParams = selectedDocument.Props;
			return true;
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			prevPhotoButton = GetTemplateChild("PART_PrevPhotoButton") as Button;
			nextPhotoButton = GetTemplateChild("PART_NextPhotoButton") as Button;
			activeImage = GetTemplateChild("PART_ActiveImage") as Image;
			biometricIDButton = GetTemplateChild("PART_BiometricIDButton") as Button;
			internationalPassportPhotoContainer = GetTemplateChild("PART_InternationalPassportPhotoContainer") as FrameworkElement;
			countryComboBox = GetTemplateChild("PART_CountryComboBox") as ComboBox;
			if (countryComboBox != null) {
				countryComboBox.DisplayMemberPath = "DisplayName";
				countryComboBox.SelectionChanged += WhenCountryComboBoxSelectionChanged;
			}
			documentComboBox = GetTemplateChild("PART_DocumentComboBox") as ComboBox;
			if (documentComboBox != null) {
				documentComboBox.DisplayMemberPath = "DisplayName";
				documentComboBox.SelectionChanged += WhenDocumentComboBoxSelectionChanged;
			}
		}
		protected override void OnLoaded()
		{
			base.OnLoaded();

			if (ViewNavigator == null) {
				return;
			}

			var product = ViewState.Product;
			var internationalProduct = product as InternationalPassportPhotoProduct;
			internationalPassportPhotoContainer.Visibility = (product is InternationalPassportPhotoProduct) ? Visibility.Visible : Visibility.Collapsed;
			// Starts from the country flagged IsDefault; the product's default, matched by
			// EnglishName, overrides it, and an unmatched name falls back.
			var defaultCountry = countries.FirstOrDefault(x => x.IsDefault);
			if (internationalProduct != null && internationalProduct.DefaultPassportPhotoCountry.HasContent()) {
				defaultCountry = countries.FirstOrDefault(x => x.EnglishName == internationalProduct.DefaultPassportPhotoCountry) ?? defaultCountry;
			}
			// With no default, no country or document is set, so Confirm fails until the user
			// picks one.
			if (defaultCountry != null) {
				if (countryComboBox != null) {
					countryComboBox.ItemsSource = countries;
					// This can raise SelectionChanged, which calls SetCountry; the second call
					// keeps the document because it is still in the list.
					countryComboBox.SelectedItem = defaultCountry;
				}
				SetCountry(defaultCountry);
			}

			var vn = ViewNavigator;
			var vs = vn.ViewState;
			// On returning from the next view, restores the full selection that Continue stashed;
			// Except avoids adding duplicates.
			if (vs.AlviVikSelectedPhotos.Count > 0) {
				vs.SelectedPhotos.AddRange(vs.AlviVikSelectedPhotos.Except(vs.SelectedPhotos));
				vs.AlviVikSelectedPhotos.Clear();
			}

			photos = ViewNavigator.ViewState.SelectedPhotos.ToList();
			if (photos.Count > 1) {
				prevPhotoButton.Visibility = Visibility.Visible;
				nextPhotoButton.Visibility = Visibility.Visible;
			} else {
				prevPhotoButton.Visibility = Visibility.Collapsed;
				nextPhotoButton.Visibility = Visibility.Collapsed;
			}
			// First throws on an empty list, so this view needs at least one selected photo.
			selectedPhoto = photos.First();
			activeImage.Source = selectedPhoto.Reduced;

			bool isBioLicensed = DiLandApp.Core.IsBioLicensed;
			isBioLicensed = true;
			if (!isBioLicensed || !product.SupportsBio) {
				biometricIDButton.Visibility = Visibility.Collapsed;
			}
		}
		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);

			r.Register("PrevPhoto", PrevPhoto);
			r.Register("NextPhoto", NextPhoto);
			r.Register("ChangeCountry", ChangeCountry);
			r.Register("ChangeDocument", ChangeDocument);
			r.Register("ManualID", ManualID);
			r.Register("BiometricID", BiometricID);
			r.Register("RotatePhoto", RotatePhoto);
		}
		void BiometricID()
		{
			Continue(false);
		}
		void ChangeCountry()
		{
			var view = new ChooserProcessView(countries, "DisplayName", selectedCountry, false);
			ViewUtils.OpenDialog(this, "S_Views_SelectInternationalPassportPhotosParams_Country", null, view, () => {
				var country = view.SelectedItem as PassportPhotoCountry;
				SetCountry(country);
			});
		}
		void ChangeDocument()
		{
			if (selectedCountry == null) {
				return;
			}
			var availableDocuments = selectedCountry.Documents;
			var view = new ChooserProcessView(availableDocuments, "DisplayName", selectedDocument, false);
			ViewUtils.OpenDialog(this, "S_Views_SelectInternationalPassportPhotosParams_Document", null, view, () => {
				selectedDocument = view.SelectedItem as PassportPhotoDocument;
				RefreshUI();
			});
		}
		void Continue(bool manualID)
		{
			if (!Confirm()) {
				return;
			}
			var vn = ViewNavigator;
			var vs = vn.ViewState;

			vs.AlviVikManualID = manualID;
			vs.AlviVikBiometricID = !manualID;
			vs.AlviVikSelectedPhotos.Clear();
			// The full selection is stashed and SelectedPhotos narrowed to the photo shown;
			// OnLoaded reverses this when the user comes back.
			vs.AlviVikSelectedPhotos.AddRange(vs.SelectedPhotos);
			vs.SelectedPhotos.Clear();
			vs.SelectedPhotos.Add(selectedPhoto);

			var photoItems = ViewState.PhotoLoader.GetSelectedItems();
			photoItems.ForEach(x => x.Selected = false);

			vn.ActivateNextView();
		}
		void ManualID()
		{
			Continue(true);
		}
		void NextPhoto()
		{
			int i = photos.IndexOf(selectedPhoto);
			// Next and previous stop at the ends instead of wrapping.
			if (i < photos.Count - 1) {
				i++;
				selectedPhoto = photos[i];
			}
			activeImage.Source = selectedPhoto.Reduced;
		}
		void PrevPhoto()
		{
			int i = photos.IndexOf(selectedPhoto);
			if (i > 0) {
				i--;
				selectedPhoto = photos[i];
			}
			activeImage.Source = selectedPhoto.Reduced;
		}
		void RefreshUI()
		{
			OnPropertyChanged("SelectedCountryName");
			OnPropertyChanged("SelectedDocumentName");
		}
		void RotatePhoto()
		{
			this.FindAncestor<IOrderView>().DisplayWait();
			// File rotation runs on a pool thread, and UI changes go back through the Dispatcher.
			ThreadPool.QueueUserWorkItem(state1 => {
				// Steps the angle by 270, i.e. -90 degrees, e.g. 0 becomes 270, then 180.
				selectedPhoto.Angle = (selectedPhoto.Angle + 270) % 360;
				selectedPhoto.ApplyRotationOnFullFile();
				selectedPhoto.GenerateReducedFile();
				Dispatcher.Invoke(new Action(() => {
					// Clearing the source first makes the Image redraw even when Reduced returns
					// the same object.
					activeImage.Source = null;
					activeImage.Source = selectedPhoto.Reduced;
					this.FindAncestor<IOrderView>().HideWait();
				}));
			});
		}
		void SetCountry(PassportPhotoCountry country)
		{
			this.selectedCountry = country;
			// Keeps the current document when the new country also offers it; otherwise takes the
			// first one, or null if the country has none.
			if (!selectedCountry.Documents.Contains(selectedDocument)) {
				var defaultDocument = selectedCountry.Documents.FirstOrDefault();
				if (documentComboBox != null) {
					documentComboBox.ItemsSource = selectedCountry.Documents;
					documentComboBox.SelectedItem = defaultDocument;
				}
				this.selectedDocument = defaultDocument;
				RefreshUI();
			}
		}
		void WhenCountryComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var comboBox = (ComboBox)sender;
			SetCountry((PassportPhotoCountry)comboBox.SelectedItem);
		}
		void WhenDocumentComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var comboBox = (ComboBox)sender;
			selectedDocument = (PassportPhotoDocument)comboBox.SelectedItem;
			RefreshUI();
		}
	}
}
