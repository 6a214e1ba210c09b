/*
 * Builds the editor buttons of a settings form. GetControlByField turns one field attribute and
 * one property name of currentObject into a PropertyButton. The button's Value is bound to that
 * property, and its visible Content is that Value passed through a converter chosen by the field
 * type. Each field type also wires a click handler. That handler is either a method of the view or
 * a small private helper object holding a list of choices. Every helper follows one sequence: seed
 * a selection control from the button's SelectedValue, give it the options, run it through
 * DiLandApp.CallProcess<ControlHost>, and write the result back only when that call returns true.
 * Option lists are built once, when the button is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.WindowsApp;
using LanleDor;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
	/// <summary>
	/// Interaction logic for EditObjectPropertiesProcessView.xaml
	/// </summary>
	public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
	{
		/// <summary>
		/// Returns one PropertyButton for the property called name on currentObject;
		/// field.FieldType selects the converter, the click handler and any binding-mode change. A
		/// field type with no case below still gets its header and both bindings, but no converter
		/// and no click handler, so its Content shows the raw Value and clicking does nothing.
		/// </summary>
		private FrameworkElement GetControlByField(DomainFieldAttribute field, string name)
		{
			// Null when currentObject is not a DomainObject; then only the localized attribute
			// header is used.
			DomainObject domainObject = (currentObject as DomainObject);

			PropertyButton result = new PropertyButton();

			// The localized attribute header is the fallback, and it is also the caption passed to
			// the selection helpers below.
			string header = locManager.GetString(field.Header);

			if (domainObject != null) {
				// A non-null translated header from the object replaces the localized one; a null
				// result keeps it, so objects without a translation still get a header.
				header = domainObject.GetTranslatedFieldHeader(name) ?? header;
			}

			result.Header = header;

			// Links the edited property to the button's Value; it is TwoWay unless a case lowers
			// the mode. valueBinding feeds the button's own Value into its Content, so the
			// converter set by each case decides what text or image is shown.
			Binding converterBinding = new Binding(name) { Source = currentObject, Mode = BindingMode.TwoWay };
			Binding valueBinding = new Binding("Value") { Source = result, Mode = BindingMode.OneWay };

			// Locals declared in any switch section share one scope across the whole switch. That
			// is why every case uses its own name (helper, helper2, helper12,
			// disabledButtonOpacity2, and so on); reusing a name from another case will not
			// compile.
			switch (field.FieldType) {
				case DomainFieldType.BooleanReadOnly:
					// OneTime reads the property once when the bindings are attached. Later
					// changes on the object do not reach the button, and nothing is written back.
					converterBinding.Mode = BindingMode.OneTime;
					result.IsEnabled = false;
					// One opacity value serves both fading styles below, so the two look equally
					// faded.
					const double disabledButtonOpacity = 0.6;
					// On this product family the whole button fades, text included; elsewhere only
					// the background is faded.
					if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
						result.Opacity = disabledButtonOpacity;
					} else {
						// FindResource throws when the key is found nowhere in the resource
						// lookup, so null here means the resource exists but is not a
						// SolidColorBrush.
						SolidColorBrush defaultButtonBackgroundBrush = FindResource("PropertyButtonBackground") as SolidColorBrush;
						if (defaultButtonBackgroundBrush != null) {
							// The new brush copies only the colour and carries the opacity itself.
							// The shared resource brush stays unchanged, and the button text keeps
							// full strength.
							SolidColorBrush disabledButtonBackgroundBrush = new SolidColorBrush(defaultButtonBackgroundBrush.Color) { Opacity = disabledButtonOpacity };
							result.Background = disabledButtonBackgroundBrush;
						} else {
							// Fallback: fades the whole control, text included, as the IXVONO print
							// tool branch does.
							result.Opacity = disabledButtonOpacity;
						}
					}
					break;
				case DomainFieldType.BooleanReadOnlyDynamic:
					// Same handling as BooleanReadOnly, except that MyBooleanConverter formats the
					// display. BooleanReadOnly sets no converter, so its Content shows the raw
					// value.
					valueBinding.Converter = new MyBooleanConverter();
					converterBinding.Mode = BindingMode.OneTime;
					result.IsEnabled = false;
					const double disabledButtonOpacity2 = 0.6;
					if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
						result.Opacity = disabledButtonOpacity2;
					} else {
						SolidColorBrush defaultButtonBackgroundBrush = FindResource("PropertyButtonBackground") as SolidColorBrush;
						if (defaultButtonBackgroundBrush != null) {
							SolidColorBrush disabledButtonBackgroundBrush = new SolidColorBrush(defaultButtonBackgroundBrush.Color) { Opacity = disabledButtonOpacity2 };
							result.Background = disabledButtonBackgroundBrush;
						} else {
							result.Opacity = disabledButtonOpacity2;
						}
					}
					break;
				case DomainFieldType.MemoryCardTypes:
					// The seven card names are stored exactly as they are displayed. The list
					// helper allows several to be picked, and the button shows the "Setup" action
					// text instead of the picked names.
					NameValueListSelectionHelper memoryCardTypesHelper = new NameValueListSelectionHelper {
						caption = header,
						values = new List<NameValue<string, string>> {
							new NameValue<string, string>("SD", "SD"),
							new NameValue<string, string>("MicroSD", "MicroSD"),
							new NameValue<string, string>("CompactFlash", "CompactFlash"),
							new NameValue<string, string>("MiniSD", "MiniSD"),
							new NameValue<string, string>("MSDuo", "MSDuo"),
							new NameValue<string, string>("xD", "xD"),
							new NameValue<string, string>("m2", "m2"),
						}
					};
					valueBinding.Converter = new MyActionConverter("Setup");
					// The helper instance is captured by the click delegate, so it and its list
					// live as long as the button does.
					result.Click += memoryCardTypesHelper.SetValue;
					break;
				case DomainFieldType.RemovableDevice:
					RemovableDeviceHelper helper = new RemovableDeviceHelper();
					// Maps the stored key to the label shown in the editor, which is a
					// localization key or a literal such as "Apple". Indexer assignment
					// overwrites, so a repeated key keeps its last label and throws nothing.
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					// Two separate option sets. Disc, WindowsPhone, FromFolder and FromPhoto
					// appear only here, while the WiFi, social, event and feature-gated sources
					// appear only in the other branch.
					if (DiLandApp.Core.SystemSettings.IsBramerenLab) {
						dictionary["MemoryCard"] = "S_PhotoSources_MemoryCard";
						dictionary["Usb"] = "S_PhotoSources_UsbDevice";
						dictionary["Disc"] = "S_PhotoSources_Disc";
						dictionary["Apple"] = "Apple";
						dictionary["Android"] = "S_PhotoSources_AndroidDevice";
						dictionary["WindowsPhone"] = "Windows Phone";
						dictionary["Bluetooth"] = "S_PhotoSources_Bluetooth";
						dictionary["Folders"] = "S_PhotoSources_FavoriteDirectorySources";
						dictionary["FromFolder"] = "S_PhotoSources_SelectDirectory";
						dictionary["FromPhoto"] = "S_PhotoSources_DragOrSelectPhotos";
					} else {
						// Museum entries are offered only while the kiosk runs in Museum mode, and
						// they are inserted before the common sources.
						if (DiLandApp.Core.Settings.KioskMode == KioskMode.Museum) {
							dictionary["MuseumModeQRCode"] = "S_Config_Settings_MuseumModeQRCodeEnabled";
							dictionary["MuseumModeUserId"] = "S_Config_Settings_MuseumModeUserIdEnabled";
						}
						dictionary["MemoryCard"] = "S_PhotoSources_MemoryCard";
						dictionary["Usb"] = "S_PhotoSources_UsbDevice";
						dictionary["Apple"] = "Apple";
						dictionary["Android"] = "S_PhotoSources_AndroidDevice";
						dictionary["AirPrint"] = "S_PhotoSources_WiFiWithAirPrint";
						dictionary["WiFi"] = "S_PhotoSources_WiFi";
						dictionary["WiFiWithAppAndroid"] = "S_PhotoSources_WiFiWithAppAndroid";
						dictionary["WiFiWithAppApple"] = "S_PhotoSources_WiFiWithAppApple";

						// The online transfer source appears only when its feature flag is on at
						// the moment the button is built.
						if (DiLandApp.Core.Features.OnlineFileTransfer) {
							dictionary["OnlineFileTransfer"] = "S_PhotoSources_OnlineFileTransfer2";
						}

						dictionary["Bluetooth"] = "S_PhotoSources_Bluetooth";
						// QR is likewise added only when its feature is enabled.
						if (DiLandApp.Core.Features.QRPhotoSource) {
							dictionary["QR"] = "S_PhotoSources_QR";
						}
						dictionary["Facebook"] = "Facebook";
						dictionary["Instagram"] = "Instagram";
						dictionary["Events"] = "S_PhotoSources_Events";
						dictionary["Folders"] = "S_PhotoSources_FavoriteDirectorySources";
						// NoImage is offered only on Welsalio systems.
						if (DiLandApp.Core.SystemSettings.IsWelsalio) {
							dictionary["NoImage"] = "S_PhotoSources_NoImage";
						}
					}
					// Swaps each pair. The label becomes the NameValue name and the dictionary key
					// becomes the stored value, so picking the USB entry shows
					// "S_PhotoSources_UsbDevice" and stores "Usb".
					helper.values = dictionary.Select(iter => new NameValue<string, string>(iter.Value, iter.Key)).ToList();
					valueBinding.Converter = new MyActionConverter("Setup");
					result.Click += helper.SetValue;
					break;
				case DomainFieldType.SocialMediaPhotoSource:
					SocialMediaPhotoSourceHelper helper2 = new SocialMediaPhotoSourceHelper();
					// Five sources are always listed. Entries behind feature flags are appended
					// after them, so the list length depends on the flags enabled when the button
					// was built.
					helper2.values = new List<NameValue<string, string>> {
						new NameValue<string, string>("Facebook", "Facebook"),
						new NameValue<string, string>("Flickr", "Flickr"),
						new NameValue<string, string>("Instagram", "Instagram"),
						new NameValue<string, string>("OneDrive", "OneDrive"),
						new NameValue<string, string>("Twitter", "Twitter"),
					};
					if (DiLandApp.Core.Features.Dropbox) {
						helper2.values.Add(new NameValue<string, string>("Dropbox", "Dropbox"));
					}
					if (DiLandApp.Core.Features.GooglePhotos) {
						helper2.values.Add(new NameValue<string, string>("Google Drive", "GoogleDrive"));
					}
					if (DiLandApp.Core.Features.GoogleDrive) {
						helper2.values.Add(new NameValue<string, string>("Google Photos", "GooglePhotos"));
					}
					valueBinding.Converter = new MyActionConverter("Setup");
					result.Click += helper2.SetValue;
					break;
				case DomainFieldType.PaymentMethodType:
					// Each display label is paired with the lowercase code that is stored, for
					// example "PayPal" is shown and "paypal" is kept. The click handler here is
					// RequestSetupPaymentMethodTypes, not SetValue.
					PaymentMethodTypeHelper helper4 = new PaymentMethodTypeHelper {
						values = new List<NameValue<string, string>> {
							new NameValue<string, string>("Afterpay/Clearpay", "afterpay_clearpay"),
							new NameValue<string, string>("GrabPay", "grabpay"),
							new NameValue<string, string>("PayPal", "paypal"),
						}
					};
					valueBinding.Converter = new MyActionConverter("Setup");
					result.Click += helper4.RequestSetupPaymentMethodTypes;
					break;
				case DomainFieldType.FontProperty:
					// The button text comes from the localized "S_Config_SetUpFont" string given
					// to MyActionConverter, not from the stored font value.
					valueBinding.Converter = new MyActionConverter(LocManager.GetString("S_Config_SetUpFont"));
					result.Click += SetFont;
					break;
				case DomainFieldType.NameValue:
					// MyStringConverter receives a single space here, as do the other free-text
					// cases below.
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetNameValue;
					break;
				case DomainFieldType.BrameRenFastPrintPlusDosProgrammType:
					// This is the shape shared by the enum-valued cases that follow:
					// MyEnumConverter renders Value, and a matching Set… method of this view
					// handles the click. A new enum field needs one more case of this form.
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetBrameRenFastPrintPlusDosProgrammType;
					break;
				case DomainFieldType.ConcurrentPrintProgrammType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetConcurrentPrintProgrammType;
					break;
				case DomainFieldType.PhotoTransferLabDosProgrammType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPhotoTransferLabDosProgrammType;
					break;
				case DomainFieldType.DuaplixStudioProgrammType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetDuaplixStudioProgrammType;
					break;
				case DomainFieldType.PhotoTransferProgrammType:
					PhotoTransferProgrammTypeHelper helper12 = new PhotoTransferProgrammTypeHelper();
					// The theme folders under SLThemesDirectory are listed once, here. A folder
					// added later appears only after the button is rebuilt. The folder name is
					// both the label and the stored value.
					helper12.names = DiLandRepository.Current.SLThemesDirectory.GetDirectories("*").Select(iter => iter.Name).Select(iter => new NameValue<string, string>(iter, iter)).ToList();
					// The converter is given the same list the helper offers, so the shown label
					// is looked up among exactly those choices.
					valueBinding.Converter = new MyNameValueConverter<string>(helper12.names);
					result.Click += helper12.SetValue;
					break;
				case DomainFieldType.TransitionType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetTransitionType;
					break;
				case DomainFieldType.VideoTransitionType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVideoTransitionType;
					break;
				case DomainFieldType.VideoTaggingMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVideoTaggingMode;
					break;
				case DomainFieldType.CalendarResolutionType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCalendarResolutionType;
					break;
				case DomainFieldType.CroppingArea:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCroppingArea;
					break;
				case DomainFieldType.AntiAliasingMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetAntiAliasingMode;
					break;
				case DomainFieldType.ImageQuality:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetImageQuality;
					break;
				case DomainFieldType.PageScaleType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPageScaleType;
					break;
				case DomainFieldType.PdfExportType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPdfExportType;
					break;
				case DomainFieldType.VideoFormat:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVideoFormat;
					break;
				case DomainFieldType.VideoBackgroundMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVideoBackgroundMode;
					break;
				case DomainFieldType.SentToPrintResult:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetSentToPrintResult;
					break;
				case DomainFieldType.OrientationType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetOrientationType;
					break;
				case DomainFieldType.SaveOrientationType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetSaveOrientationType;
					break;
				case DomainFieldType.PrintFixtureRotationType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPrintFixtureRotationType;
					break;
				case DomainFieldType.ReceiptPayData:
					// No converter is set, so the raw payment data value becomes the button
					// content.
					result.Click += SetReceiptPayData;
					break;
				case DomainFieldType.OutputProfileVividnessMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetOutputProfileVividnessMode;
					break;
				case DomainFieldType.PassportReportTemplate:
					// Labels are localization keys and values are XAML file names, so choosing the
					// two-page report stores "UKePassportReport_2P.xaml".
					NameValueSelectionHelper passportReportHelper = new NameValueSelectionHelper { caption = header };
					passportReportHelper.values = new List<NameValue<string, string>>();
					passportReportHelper.values.Add(new NameValue<string, string>("S_Config_UKePassportReport_4P", "UKePassportReport.xaml"));
					passportReportHelper.values.Add(new NameValue<string, string>("S_Config_UKePassportReport_2P", "UKePassportReport_2P.xaml"));
					valueBinding.Converter = new MyNameValueConverter<string>(passportReportHelper.values);
					result.Click += passportReportHelper.SetValue;
					break;
				case DomainFieldType.PassportPhotoType:
					NameValueSelectionHelper passportPhotoHelper = new NameValueSelectionHelper { caption = header };
					// The country list is read from PassportPhotosFile each time a button of this
					// type is built.
					List<PassportPhotoCountry> passportPhotos = DomainHelper.GetInternationalPassportPhotos(DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName, null);
					passportPhotoHelper.values = new List<NameValue<string, string>>();
					string undefinedPassportPhoto = LocManager.GetString("S_Config_Products_UndefinedOutputProfileChannel");
					// The first entry stores an empty string and shows the localized "undefined"
					// text, so an empty property value shows that entry.
					passportPhotoHelper.values.Add(new NameValue<string, string>(undefinedPassportPhoto, string.Empty));
					foreach (PassportPhotoCountry passportPhoto in passportPhotos) {
						// The English country name is both the label and the stored value.
						passportPhotoHelper.values.Add(new NameValue<string, string>(passportPhoto.EnglishName, passportPhoto.EnglishName));
					}
					valueBinding.Converter = new MyNameValueConverter<string>(passportPhotoHelper.values);
					result.Click += passportPhotoHelper.SetValue;
					break;
				case DomainFieldType.PassportCountryList:
					NameValueListSelectionHelper passportCountriesHelper = new NameValueListSelectionHelper { caption = header };
					// Same source file as above, but this case builds a multi-selection of plain
					// country names, and the button shows the "Setup" action text.
					List<string> passportCountries = DomainHelper.GetInternationalPassportCountries(DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
					passportCountriesHelper.values = new List<NameValue<string, string>>();
					foreach (string passportCountry in passportCountries) {
						passportCountriesHelper.values.Add(new NameValue<string, string>(passportCountry, passportCountry));
					}
					valueBinding.Converter = new MyActionConverter("Setup");
					result.Click += passportCountriesHelper.SetValue;
					break;
				case DomainFieldType.VideoTransitionMethod:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVideoTransitionMethod;
					break;
				case DomainFieldType.AdditionalLoyaltyFunction:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetAdditionalLoyaltyFunction;
					break;
				case DomainFieldType.EmailSoftware:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetEmailSoftware;
					break;
				case DomainFieldType.InputType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetInputType;
					break;
				case DomainFieldType.Focus:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetFocus;
					break;
				case DomainFieldType.Alignment:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetAlignment;
					break;
				case DomainFieldType.VerticalAlignment:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVerticalAlignment;
					break;
				case DomainFieldType.VerticalTextAlignment:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVerticalTextAlignment;
					break;
				case DomainFieldType.VerticalPlaceholderAlignment:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetVerticalPlaceholderAlignment;
					break;
				case DomainFieldType.OutputChannelType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetOutputChannelType;
					break;
				case DomainFieldType.ImageResultType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetImageResultType;
					break;
				case DomainFieldType.NeedFrameCutMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetNeedFrameCutMode;
					break;
				case DomainFieldType.NeedHorizontalBackgroundOrientation:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetNeedHorizontalBackgroundOrientation;
					break;
				case DomainFieldType.CalendarPhotoSourceType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCalendarPhotoSourceType;
					break;
				case DomainFieldType.PaperSurfaceType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPaperSurfaceType;
					break;
				case DomainFieldType.AndroidApplication:
					NameValueSelectionHelper androidApplicationHelper = new NameValueSelectionHelper { caption = header };
					androidApplicationHelper.values = new List<NameValue<string, string>>();
					// Applications are requested by platform name; the application name is both
					// label and value.
					List<LanguageInfos> androidApplications = DiLandApp.Core.LanleDor.GetSmartphonesApplicationsList("Android");
					foreach (LanguageInfos androidApplication in androidApplications) {
						androidApplicationHelper.values.Add(new NameValue<string, string>(androidApplication.Name, androidApplication.Name));
					}
					valueBinding.Converter = new MyNameValueConverter<string>(androidApplicationHelper.values);
					result.Click += androidApplicationHelper.SetValue;
					break;
				case DomainFieldType.AppleApplication:
					NameValueSelectionHelper appleApplicationHelper = new NameValueSelectionHelper { caption = header };
					appleApplicationHelper.values = new List<NameValue<string, string>>();
					// Same as the Android case with the "Apple" platform name.
					List<LanguageInfos> appleApplications = DiLandApp.Core.LanleDor.GetSmartphonesApplicationsList("Apple");
					foreach (LanguageInfos appleApplication in appleApplications) {
						appleApplicationHelper.values.Add(new NameValue<string, string>(appleApplication.Name, appleApplication.Name));
					}
					valueBinding.Converter = new MyNameValueConverter<string>(appleApplicationHelper.values);
					result.Click += appleApplicationHelper.SetValue;
					break;
				case DomainFieldType.Timeout:
					// Each stored number is 60 times the number at the end of its key; for example
					// "S_Config_TimeoutMode_5" stores 300. The Never entry stores 0.
					NumberSelectionHelper timeoutHelper = new NumberSelectionHelper {
						caption = header,
						values = new List<NameValue<string, int>> {
							new NameValue<string, int>("S_Config_TimeoutMode_1", 60),
							new NameValue<string, int>("S_Config_TimeoutMode_2", 120),
							new NameValue<string, int>("S_Config_TimeoutMode_3", 180),
							new NameValue<string, int>("S_Config_TimeoutMode_5", 300),
							new NameValue<string, int>("S_Config_TimeoutMode_10", 600),
							new NameValue<string, int>("S_Config_TimeoutMode_20", 1200),
							new NameValue<string, int>("S_Config_TimeoutMode_Never", 0),
						}
					};
					valueBinding.Converter = new MyNameValueConverter<int>(timeoutHelper.values);
					result.Click += timeoutHelper.SetValue;
					break;
				case DomainFieldType.EventPhotoExportMaxSize:
					// The first entry, keyed with "_0", stores 0. Every other entry stores the
					// same pixel count its label shows, for example "640 pixel" stores 640.
					NumberSelectionHelper exportMaxSizeHelper = new NumberSelectionHelper {
						caption = header,
						values = new List<NameValue<string, int>> {
							new NameValue<string, int>("S_Config_EventPhotoExportMaxSize_0", 0),
							new NameValue<string, int>("320 pixel", 320),
							new NameValue<string, int>("480 pixel", 480),
							new NameValue<string, int>("640 pixel", 640),
							new NameValue<string, int>("800 pixel", 800),
							new NameValue<string, int>("1024 pixel", 1024),
							new NameValue<string, int>("1200 pixel", 1200),
							new NameValue<string, int>("1600 pixel", 1600),
						}
					};
					valueBinding.Converter = new MyNameValueConverter<int>(exportMaxSizeHelper.values);
					result.Click += exportMaxSizeHelper.SetValue;
					break;
				case DomainFieldType.PrintProductList:
					NameValueListSelectionHelper productListHelper = new NameValueListSelectionHelper { caption = header };
					// Each product button opens its own new XPO Session.
					Session productListSession = new Session();
					productListHelper.values = new List<NameValue<string, string>>();
					IEnumerable<PrintProduct> productList = DomainHelper.GetAllProducts(productListSession).OfType<PrintProduct>();
					// ToList runs the query once, when the button is built, and deleted products
					// are left out. Products added or deleted afterwards do not show until the
					// form is rebuilt.
					productList = productList.Where(iter => !iter.IsDeleted).ToList();
					// Product names serve as both label and value, so two products with the same
					// name cannot be told apart here.
					productListHelper.values.AddRange(productList.Select(iter => new NameValue<string, string>(iter.Name, iter.Name)));
					valueBinding.Converter = new MyProductListConverter();
					result.Click += productListHelper.SetValue;
					break;
				case DomainFieldType.PrintProduct:
					NameValueSelectionHelper productHelper = new NameValueSelectionHelper { caption = header };
					Session productSession = new Session();
					productHelper.values = new List<NameValue<string, string>>();
					IEnumerable<PrintProduct> products = DomainHelper.GetAllProducts(productSession).OfType<PrintProduct>();
					products = products.Where(iter => !iter.IsDeleted).ToList();
					// An empty-value entry comes first, so no product can be chosen. Its name is
					// the key string itself, as in the other keyed lists.
					productHelper.values.Add(new NameValue<string, string>("S_Config_Products_UndefinedOutputProfileChannel", string.Empty));
					productHelper.values.AddRange(products.Select(iter => new NameValue<string, string>(iter.Name, iter.Name)));
					valueBinding.Converter = new MyProductListConverter();
					result.Click += productHelper.SetValue;
					break;
				case DomainFieldType.MonthsPerPage:
					// Month counts are stored as plain numbers, each matching the suffix of its
					// key, from 1 up to 12.
					NumberSelectionHelper monthsPerPageHelper = new NumberSelectionHelper {
						caption = header,
						values = new List<NameValue<string, int>> {
							new NameValue<string, int>("S_Config_MonthsPerPage_1", 1),
							new NameValue<string, int>("S_Config_MonthsPerPage_2", 2),
							new NameValue<string, int>("S_Config_MonthsPerPage_4", 4),
							new NameValue<string, int>("S_Config_MonthsPerPage_6", 6),
							new NameValue<string, int>("S_Config_MonthsPerPage_12", 12),
						}
					};
					valueBinding.Converter = new MyNameValueConverter<int>(monthsPerPageHelper.values);
					result.Click += monthsPerPageHelper.SetValue;
					break;
				case DomainFieldType.EpsonSureLabPaperWidth:
					NumberSelectionHelper paperWidthHelper = new NumberSelectionHelper { caption = header };
					paperWidthHelper.values = new List<NameValue<string, int>>();
					// Each width w from GetPaperWidths is shown as "w mm" and stored as w.
					foreach (int paperWidth in EpsonSureLabOutputProfile.GetPaperWidths()) {
						paperWidthHelper.values.Add(new NameValue<string, int>(string.Format("{0} mm", paperWidth), paperWidth));
					}
					valueBinding.Converter = new MyNameValueConverter<int>(paperWidthHelper.values);
					result.Click += paperWidthHelper.SetValue;
					break;
				case DomainFieldType.PrintModeType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPrintModeType;
					break;
				case DomainFieldType.ReceiptPrinterModel:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetReceiptPrinterModel;
					break;
				case DomainFieldType.CutterMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCutterMode;
					break;
				case DomainFieldType.BorderMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetBorderMode;
					break;
				case DomainFieldType.PaperWidth:
					// The stored value is the entry's position as a string, "0" to "10", not a
					// size. For example, "6 in / 152 mm" stores "4".
					NameValueSelectionHelper paperSizeHelper = new NameValueSelectionHelper {
						caption = header,
						values = new List<NameValue<string, string>> {
							new NameValue<string, string>("3,5 in / 89 mm", "0"),
							new NameValue<string, string>("4 in / 102 mm", "1"),
							new NameValue<string, string>("4,5 in / 114 mm", "2"),
							new NameValue<string, string>("5 in / 127 mm", "3"),
							new NameValue<string, string>("6 in / 152 mm", "4"),
							new NameValue<string, string>("7 in / 178 mm", "5"),
							new NameValue<string, string>("8 in / 203 mm", "6"),
							new NameValue<string, string>("8,5 in / 210 mm", "7"),
							new NameValue<string, string>("9,5 in / 240 mm", "8"),
							new NameValue<string, string>("10 in / 254 mm", "9"),
							new NameValue<string, string>("12 in / 305 mm", "10"),
						}
					};
					valueBinding.Converter = new MyNameValueConverter<string>(paperSizeHelper.values);
					result.Click += paperSizeHelper.SetValue;
					break;
				case DomainFieldType.PrintResolution:
					// Here 0 stands for the "300 x 300 dpi" entry, while in
					// PrintResolutionWithDefault 0 means "Default" and 300 marks that resolution.
					// The same stored number reads differently in the two fields.
					NumberSelectionHelper resolutionHelper = new NumberSelectionHelper {
						caption = header,
						values = new List<NameValue<string, int>> {
							new NameValue<string, int>("300 x 300 dpi", 0),
							new NameValue<string, int>("300 x 600 dpi", 600),
						}
					};
					valueBinding.Converter = new MyNameValueConverter<int>(resolutionHelper.values);
					result.Click += resolutionHelper.SetValue;
					break;
				case DomainFieldType.PrintResolutionWithDefault:
					NumberSelectionHelper resolutionWithDefaultHelper = new NumberSelectionHelper {
						caption = header,
						values = new List<NameValue<string, int>> {
							new NameValue<string, int>("Default", 0),
							new NameValue<string, int>("300 x 300 dpi", 300),
							new NameValue<string, int>("300 x 600 dpi", 600),
						}
					};
					valueBinding.Converter = new MyNameValueConverter<int>(resolutionWithDefaultHelper.values);
					result.Click += resolutionWithDefaultHelper.SetValue;
					break;
				case DomainFieldType.Skin:
					NameValueSelectionHelper skinHelper = new NameValueSelectionHelper { caption = header };
					// The label of the empty-value entry is the configured system skin name if it
					// has content, and "Default" otherwise. With Skin "Blue" the entry shows
					// "Blue"; with an empty Skin it shows "Default". Either way it stores an empty
					// string.
					string defaultSkinName = new string[] { DiLandApp.Core.SystemSettings.Skin, "Default" }.First(iter => iter.HasContent());
					skinHelper.values = new List<NameValue<string, string>> {
						new NameValue<string, string>(defaultSkinName, string.Empty)
					};
					// Each subfolder of SkinsDirectory becomes an entry whose label and value are
					// the folder name. The list is read once, at build time.
					foreach (DirectoryInfoEx skinDirectory in DiLandApp.Core.FileSystemEntries.SkinsDirectory.GetDirectories("*")) {
						skinHelper.values.Add(new NameValue<string, string>(skinDirectory.Name, skinDirectory.Name));
					}
					valueBinding.Converter = new MyNameValueConverter<string>(skinHelper.values);
					result.Click += skinHelper.SetValue;
					break;
				case DomainFieldType.ColorProfileMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetColorProfileMode;
					break;
				case DomainFieldType.ScreenOrientationType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetScreenOrientationType;
					break;
				case DomainFieldType.CameraResolutionType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCameraResolutionType;
					break;
				case DomainFieldType.SharpeningMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetSharpeningMode;
					break;
				case DomainFieldType.FontStyleType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetFontStyleType;
					break;
				case DomainFieldType.FontWeightType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetFontWeightType;
					break;
				case DomainFieldType.BarcodeType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetBarcodeType;
					break;
				case DomainFieldType.QRCodeErrorCorrectionLevel:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetQRCodeErrorCorrectionLevel;
					break;
				case DomainFieldType.PaymentTerminalType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPaymentTerminalType;
					break;
				case DomainFieldType.CardReaderType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCardReaderType;
					break;
				case DomainFieldType.SerialPortName:
					valueBinding.Converter = new MyStringConverter(" ");
					// Serial port names use the free-text display; SetSerialPortName handles the
					// choice.
					result.Click += SetSerialPortName;
					break;
				case DomainFieldType.CashAcceptorType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCashAcceptorType;
					break;
				case DomainFieldType.CoinAcceptorType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCoinAcceptorType;
					break;
				case DomainFieldType.ReceiptCutMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetReceiptCutMode;
					break;
				case DomainFieldType.TextWrappingMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetTextWrappingMode;
					break;
				case DomainFieldType.TextTrimmingMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetTextTrimmingMode;
					break;
				case DomainFieldType.StretchMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetStretchMode;
					break;
				case DomainFieldType.FlipMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetFlipMode;
					break;
				case DomainFieldType.ImageFileFormat:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetImageFileFormat;
					break;
				case DomainFieldType.CompressionMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCompressionMode;
					break;
				case DomainFieldType.ResizeMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetResizeMode;
					break;
				case DomainFieldType.RotationMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetRotationMode;
					break;
				case DomainFieldType.ZoomMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetZoomMode;
					break;
				case DomainFieldType.SortOrder:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetSortOrder;
					break;
				case DomainFieldType.ExportFileNamingMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetExportFileNamingMode;
					break;
				case DomainFieldType.PrintPaperType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetPrintPaperType;
					break;
				case DomainFieldType.OutputChannelListType:
					PaperTypeHelper helper10 = new PaperTypeHelper();
					// PaperTypeHelper carries no option list, and the converter renders a list of
					// PaperType values as text.
					valueBinding.Converter = new MyMultiEnumValuesAsStringConverter(typeof(PaperType));
					result.Click += helper10.SetValue;
					break;
				case DomainFieldType.CaptureMethodType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCaptureMethodType;
					break;
				case DomainFieldType.CollageLayoutType:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetCollageLayoutType;
					break;
				case DomainFieldType.RedEyeCorrectionMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SetRedEyeCorrectionMode;
					break;
				case DomainFieldType.IxvonoPrinterType:
					IxvonoPrinterTypeHelper helper9 = new IxvonoPrinterTypeHelper();
					// The true argument is passed to GetIxvonoPrinters for the single selection list.
					// The list fields below pass false.
					helper9.ixvonoPrinters = GetIxvonoPrinters(true);
					valueBinding.Converter = new MyNameValueConverter<string>(helper9.ixvonoPrinters);
					result.Click += helper9.SetValue;
					break;
				case DomainFieldType.OutputProfileAvailableColours:
					OutputProfileAvailableColourHelper helper14 = new OutputProfileAvailableColourHelper();
					// The colours come from the channels of currentObject read as a
					// DiLandOutputProfile. Distinct keeps each PdfReaderColour once, even when
					// several channels share it.
					DiLandOutputProfile outputProfile = currentObject as DiLandOutputProfile;
					IEnumerable<DiLandOutputProfileChannel> outputProfileChannels = outputProfile.Channels.Cast<DiLandOutputProfileChannel>();
					List<string> pdfReaderColours = outputProfileChannels.Select(iter => iter.PdfReaderColour).Distinct().ToList();
					helper14.list = new List<NameValue<string, string>>();
					foreach (string colour in pdfReaderColours) {
						// Each colour is both the label and the stored value.
						helper14.list.Add(new NameValue<string, string>(colour, colour));
					}
					// The list-valued fields render their string lists through
					// MyListAsStringConverter instead of a lookup converter.
					valueBinding.Converter = new MyListAsStringConverter();
					result.Click += helper14.SetValue;
					break;
				case DomainFieldType.IxvonoPrinterTypeList:
					IxvonoPrinterTypeListHelper helper8 = new IxvonoPrinterTypeListHelper();
					helper8.ixvonoPrinters = GetIxvonoPrinters(false);
					valueBinding.Converter = new MyListAsStringConverter();
					result.Click += helper8.SetValue;
					break;
				case DomainFieldType.IxvonoPanoramaPrinterTypeList:
					IxvonoPanoramaPrinterTypeListHelper helper7 = new IxvonoPanoramaPrinterTypeListHelper();
					// The panorama list has its own source method and a helper of its own, but
					// takes the same multi-selection path as the list above.
					helper7.ixvonoPrinters = GetIxvonoPanoramaPrinters();
					valueBinding.Converter = new MyListAsStringConverter();
					result.Click += helper7.SetValue;
					break;
				case DomainFieldType.IxvonoPrinterModelList:
					IxvonoPrinterModelListHelper helper6 = new IxvonoPrinterModelListHelper();
					// Printer models go to a helper that reports SelectedValues rather than
					// Values; see IxvonoPrinterModelListHelper.
					helper6.ixvonoPrinterModels = GetIxvonoPrinterModels();
					valueBinding.Converter = new MyListAsStringConverter();
					result.Click += helper6.SetValue;
					break;
				case DomainFieldType.CitizenPrinterType:
					CitizenPrinterTypeHelper helper5 = new CitizenPrinterTypeHelper();
					// The true argument mirrors the IXVONO single selection above. The list variant
					// passes false.
					helper5.printers = GetCitizenPrinters(true);
					valueBinding.Converter = new MyNameValueConverter<string>(helper5.printers);
					result.Click += helper5.SetValue;
					break;
				case DomainFieldType.CitizenPrinterTypeList:
					CitizenPrinterTypeListHelper helper23 = new CitizenPrinterTypeListHelper();
					helper23.printers = GetCitizenPrinters(false);
					valueBinding.Converter = new MyListAsStringConverter();
					result.Click += helper23.SetValue;
					break;
				case DomainFieldType.CitizenPanoramaPrinterTypeList:
					CitizenPanoramaPrinterTypeListHelper helper22 = new CitizenPanoramaPrinterTypeListHelper();
					helper22.printers = GetCitizenPanoramaPrinters();
					valueBinding.Converter = new MyListAsStringConverter();
					result.Click += helper22.SetValue;
					break;
				case DomainFieldType.AvailableIPAddresses:
					IPAddressesHelper helper21 = new IPAddressesHelper();
					// Addresses are collected once, when the button is built; the converter looks
					// the shown label up in that same list.
					helper21.ipAddresses = GetIpAddresses();
					valueBinding.Converter = new MyNameValueConverter<string>(helper21.ipAddresses);
					result.Click += helper21.SetValue;
					break;
				case DomainFieldType.LocalFilePath:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SelectLocalFilePath;
					break;
				case DomainFieldType.AndroidContentId:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetAndroidContentIdentity;
					break;
				case DomainFieldType.DateTimeValue:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetDateTimeValue;
					break;
				case DomainFieldType.LocalDirectoryPath:
					// This case gives MyActionConverter the localized "Setup" text, while the
					// other "Setup" cases pass the literal word.
					valueBinding.Converter = new MyActionConverter(LocManager.GetString("Setup"));
					result.Click += SetDirectory;
					break;
				case DomainFieldType.LanguageTag:
					LanguageTagHelper helper20 = new LanguageTagHelper();
					// Each language-style case builds its list with its own getter and hands the
					// same list to both the helper and the converter.
					helper20.languages = GetLanguages();
					valueBinding.Converter = new MyNameValueConverter<string>(helper20.languages);
					result.Click += helper20.SetValue;
					break;
				case DomainFieldType.ReceiptLanguageTag:
					ReceiptLanguageTagHelper helper19 = new ReceiptLanguageTagHelper();
					helper19.languages = GetReceiptLanguages();
					valueBinding.Converter = new MyNameValueConverter<string>(helper19.languages);
					result.Click += helper19.SetValue;
					break;
				case DomainFieldType.CultureInfo:
					CultureInfoHelper helper18 = new CultureInfoHelper();
					helper18.items = GetCultureInfos();
					valueBinding.Converter = new MyNameValueConverter<string>(helper18.items);
					result.Click += helper18.SetValue;
					break;
				case DomainFieldType.ProductCulture:
					ProductCultureHelper helper17 = new ProductCultureHelper();
					helper17.languages = GetProductCultures();
					valueBinding.Converter = new MyNameValueConverter<string>(helper17.languages);
					result.Click += helper17.SetValue;
					break;
				case DomainFieldType.CalendarRegion:
					CalendarRegionHelper helper16 = new CalendarRegionHelper();
					helper16.languages = GetCalendarRegions();
					valueBinding.Converter = new MyNameValueConverter<string>(helper16.languages);
					result.Click += helper16.SetValue;
					break;
				case DomainFieldType.LanguageTagList:
					GetLanguages();
					valueBinding.Converter = new MyStringConverter(" ");
					// The multi-language field is edited by SelectLanguages rather than by a
					// helper, and its value is shown as text.
					result.Click += SelectLanguages;
					break;
				case DomainFieldType.TimeoutMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SelectTimeoutMode;
					break;
				case DomainFieldType.BurnTransitionMode:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SelectBurnTransition;
					break;
				case DomainFieldType.PhotoOption:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SelectPhotoOption;
					break;
				case DomainFieldType.WebDavLogin:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += ImportWebDavLoginData;
					break;
				case DomainFieldType.WebDavSourcesXMLPath:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetWebDavSourceXMLPath;
					break;
				case DomainFieldType.AdvertisingFilmImagesPath:
					valueBinding.Converter = new MyActionConverter("Setup");
					result.Click += SetAdvertisingFilmImagesPath;
					break;
				case DomainFieldType.WebDavSourcesRootFolder:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += RequestWebDavSourcesRootFolder;
					break;
				case DomainFieldType.WebDavPassword:
					// The WebDav password and username both use MyPasswordConverter for their
					// display.
					valueBinding.Converter = new MyPasswordConverter();
					result.Click += PromptUserWebDavPassword;
					break;
				case DomainFieldType.WebDavUsername:
					valueBinding.Converter = new MyPasswordConverter();
					result.Click += PromptUserWebDavUsername;
					break;
				case DomainFieldType.TestPrintResult:
					valueBinding.Converter = new MyActionConverter(LocManager.GetString("S_Config_SetUpPrintTicket"));
					result.Click += SetTestPrintResult;
					break;
				case DomainFieldType.MoneyProperty:
					valueBinding.Converter = new MyMoneyConverter();
					result.Click += SetMoneyProperty;
					break;
				case DomainFieldType.DateProperty:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetDateProperty;
					break;
				case DomainFieldType.TimeProperty:
					// Only the time field sets TrimLeft, here 40, on its MyStringConverter.
					valueBinding.Converter = new MyStringConverter(" "){TrimLeft = 40};
					result.Click += SetTimeProperty;
					break;
				case DomainFieldType.DateTimeProperty:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetDateTimeProperty;
					break;
				case DomainFieldType.ColorProperty:
					valueBinding.Converter = new MyColorConverter();
					result.Click += SetColorProperty;
					break;
				case DomainFieldType.CurrencyOrder:
					CurrencyOrderHelper helper15 = new CurrencyOrderHelper();
					List<ValnoRa.DiLand.OrderCreation.Helpers.StripeHelper.StripeCurrency> stripeCurrencies = StripeHelper.Currencies;
					// Currencies are sorted by code. Each label is the code plus a space plus the
					// symbol, and the value is the code made into a string, where "" + null gives
					// an empty string.
					helper15.values = stripeCurrencies.OrderBy(iter => iter.code).Select(iter => new NameValue<string, string>(iter.code + " " + iter.symbol, "" + iter.code)).ToList();
					valueBinding.Converter = new MyNameValueConverter<string>(helper15.values);
					result.Click += helper15.SetValue;
					break;
				case DomainFieldType.StripeBackend:
					// The alias adds nothing beyond result itself. No converter is set, so the raw
					// value is the content.
					PropertyButton stripeBackendButton = result;
					stripeBackendButton.Click += StripeBackendClick;
					break;
				case DomainFieldType.DoubleProperty:
					valueBinding.Converter = new MyDoubleConverter();
					result.Click += SetDoubleProperty;
					break;
				case DomainFieldType.VatRateList:
					valueBinding.Converter = new MyVatRateConverter();
					result.Click += SetVatRate;
					break;
				case DomainFieldType.FrameProperty:
					// OneWay shows the property on the button but no longer pushes the button's
					// Value back into the property through this binding.
					converterBinding.Mode = BindingMode.OneWay;
					valueBinding.Converter = new MyOutputProfileChannelConverter();
					result.Click += ShowFrameDialog;
					break;
				case DomainFieldType.BackgroundProperty:
					converterBinding.Mode = BindingMode.OneWay;
					valueBinding.Converter = new MyOutputProfileChannelConverter();
					result.Click += ShowBackgroundDialog;
					break;
				case DomainFieldType.OutputProfileChannelProperty:
					converterBinding.Mode = BindingMode.OneWay;
					// Same one-way reading as the two cases above, with the automatic channel
					// converter.
					valueBinding.Converter = new MyAutoOutputProfileChannelConverter();
					result.Click += ShowOutputProfileChannelDialog;
					break;
				case DomainFieldType.BooleanProperty:
					valueBinding.Converter = new MyBooleanConverter();
					result.Click += SetBooleanProperty;
					break;
				case DomainFieldType.MyFolder:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetMyFolder;
					break;
				case DomainFieldType.SetupProperty:
					result.Click += Setup;
					break;
				case DomainFieldType.RepositoryMedia:
					valueBinding.Converter = new MyRepositoryMediaConverter();
					result.Click += SetRepositoryMedia;
					break;
				case DomainFieldType.LocalFilePathHelp:
					valueBinding.Converter = new MyStringConverter(" ");
					// HasContent guards the whole block, so a field without a default keeps the
					// single-space converter.
					if (field.DisplayDefaultValue.HasContent()) {
						if (IxvonoHelper.RequiresOnlyAlviVikPrinters && field.DisplayDefaultValue.HasContent()) {
							// This writes into the attribute object itself. Every later read of
							// this attribute sees the replaced file name, not just this button.
							field.DisplayDefaultValue = field.DisplayDefaultValue.Replace("RX1.icc", "ID600.icc");
						}
						// The converter set just above is replaced by one carrying the text
						// "(default: …)" built from the possibly rewritten default.
						valueBinding.Converter = new MyStringConverter("(default: " + field.DisplayDefaultValue + ")");
					}
					result.Click += SelectFile;
					break;
				case DomainFieldType.FrameName:
					// Image-name fields pass MyRepositoryImageConverter the repository folder
					// their images live in; for frame names that is BackgroundsDirectory.
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.BackgroundsDirectory);
					result.Click += RequestImageFrame;
					break;
				case DomainFieldType.IDPhotoCardDosProgrammType:
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.IDPhotoCardGraphicsDirectory);
					result.Click += SetIDPhotoCardDosProgrammType;
					break;
				case DomainFieldType.IDPhotoCardWindowsProgrammType:
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.IDPhotoCardGraphicsDirectory);
					result.Click += SetIDPhotoCardWindowsProgrammType;
					break;
				case DomainFieldType.PrinterFrameName:
					// Printer frames look in FramesDirectory, unlike FrameName above.
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.FramesDirectory);
					result.Click += RequestPrinterFrame;
					break;
				case DomainFieldType.BackgroundName:
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.ImagesDirectory);
					result.Click += SetBackground;
					break;
				case DomainFieldType.AdditionalBackgroundName:
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.ImagesDirectory);
					result.Click += SetAdditionalBackground;
					break;
				// These nine field types share one body. Each picks its target file below and uses
				// the same ReceiptLogoHelper flow.
				case DomainFieldType.ReceiptFooterImageName:
				case DomainFieldType.ReceiptHeaderImageName:
				case DomainFieldType.IDPhotoCardBackgroundName:
				case DomainFieldType.ExternalProgramIconFile:
				case DomainFieldType.EasyPrintPlusProgramIconFile:
				case DomainFieldType.EventsPhotoSourceIconFile:
				case DomainFieldType.EmailLogoFile:
				case DomainFieldType.EndOrderImageFile:
				case DomainFieldType.SaveAsPdfWatermarkFile:
					ReceiptLogoHelper helper13 = new ReceiptLogoHelper();
					// CustomLogoFile is the default target. ReceiptFooterImageName and
					// EmailLogoFile-style types without a matching check below keep it, while each
					// type tested below swaps in its own file.
					helper13.localFile = DiLandApp.Core.FileSystemEntries.CustomLogoFile;
					if (field.FieldType == DomainFieldType.ReceiptHeaderImageName) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.ReceiptLogoFile;
					}
					if (field.FieldType == DomainFieldType.IDPhotoCardBackgroundName) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.IDPhotoCardDefaultLogoFile;
					}
					if (field.FieldType == DomainFieldType.ExternalProgramIconFile) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.ExternalProgramIconFile;
					}
					if (field.FieldType == DomainFieldType.EasyPrintPlusProgramIconFile) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.EasyPrintPlusProgramIconFile;
					}
					if (field.FieldType == DomainFieldType.EventsPhotoSourceIconFile) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.EventsPhotoSourceIconFile;
					}
					if (field.FieldType == DomainFieldType.EmailLogoFile) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.EmailLogoFile;
					}
					if (field.FieldType == DomainFieldType.EndOrderImageFile) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.EndOrderImageFile;
					}
					if (field.FieldType == DomainFieldType.SaveAsPdfWatermarkFile) {
						helper13.localFile = DiLandApp.Core.FileSystemEntries.SaveAsPdfWatermarkFile;
					}
					// The converter looks images up in the folder that contains the chosen target
					// file.
					valueBinding.Converter = new MyRepositoryImageConverter(helper13.localFile.Parent);
					result.Click += helper13.SetValue;
					break;
				case DomainFieldType.CalendarHighlightingsProperty:
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.ImagesDirectory);
					result.Click += ShowCalendarHighlightingDialog;
					break;
				case DomainFieldType.FramePropertyName:
					// The order of these two lines does not matter, as both take effect only when
					// the binding is attached after the switch.
					valueBinding.Converter = new MyFrameConverter();
					converterBinding.Mode = BindingMode.OneWay;
					result.Click += ShowPropertyFrameDialog;
					break;
				case DomainFieldType.CustomExportScriptPath:
					valueBinding.Converter = new MyRepositoryImageConverter(DiLandRepository.Current.ImagesDirectory);
					result.Click += SetCustomExportScript;
					break;
				case DomainFieldType.SmallAdvertasingFilmLink:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetLink;
					break;
				case DomainFieldType.BigAdvertasingFilmLink:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SetLinkForAdvertising;
					break;
				case DomainFieldType.ExternalProgram:
					// No converter is set, so the raw value is the content; SetExternalProgam
					// handles the click.
					result.Click += SetExternalProgam;
					break;
				case DomainFieldType.Url:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SelectUrl;
					break;
				case DomainFieldType.UrlPonter:
					valueBinding.Converter = new MyStringConverter(" ");
					result.Click += SelectUrlPonter;
					break;
				case DomainFieldType.CouponPrintFormat:
					valueBinding.Converter = new MyEnumConverter();
					result.Click += SelectCouponFormat;
					break;
			}
			// Both bindings are attached only after the switch, because WPF throws if a Binding's
			// mode or converter is changed once it is in use. Every case must finish its edits
			// first.
			result.SetBinding(PropertyButton.ContentProperty, valueBinding);
			// Attaching this second binding pulls the property into Value, and the Content binding
			// attached just above follows through the converter.
			result.SetBinding(PropertyButton.ValueProperty, converterBinding);
			return result;
		}

		/// <summary>
		/// Payment methods are edited in an IntegerSelection. The current choice is read from the
		/// button as int?, and the accepted Value is written back.
		/// </summary>
		private class PaymentMethodTypeHelper {
			public List<NameValue<string, string>> values { get; set; }

			public void RequestSetupPaymentMethodTypes(object sender, RoutedEventArgs e) {
				ITypeSelection control = new IntegerSelection {
					Caption = LocManager.GetString("S_Config_SetUpOptions"),
				};

				// When the sender is not a PropertyButton, the control opens with no preset, and
				// any accepted result is dropped.
				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as int?;
				}

				control.Values = values;

				// CallProcess<ControlHost> hosts the control and returns a nullable bool.
				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				// Only an exact true commits. False and null both leave SelectedValue as it was.
				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Photo-source choices open the dedicated RemovableDeviceEditor, fed with the label/key
		/// pairs built in the RemovableDevice case.
		/// </summary>
		private class RemovableDeviceHelper {
			public List<NameValue<string, string>> values { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				// The caption is a fixed localized string, not the field header used by the
				// generic helpers.
				RemovableDeviceEditor control = new RemovableDeviceEditor {
					Caption = LocManager.GetString("S_Config_SetUpAvailablePhotoSource"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					// The preset is read as int?, so a SelectedValue of another type opens the
					// editor with no preset.
					control.Value = theSender.SelectedValue as int?;
				}

				control.Values = values;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Social sources use the same int-valued selection flow as the payment methods, with their
		/// own caption.
		/// </summary>
		private class SocialMediaPhotoSourceHelper {
			public List<NameValue<string, string>> values { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new IntegerSelection {
					Caption = LocManager.GetString("S_Config_SetUpSocialMedia")
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as int?;
				}

				control.Values = values;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// A single choice among string values, captioned with the field header. The choice is
		/// stored as the NameValue value, not its label.
		/// </summary>
		private class NameValueSelectionHelper {
			public string caption;
			public List<NameValue<string, string>> values { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new StringSelection {
					Caption = caption,
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					// "as string" yields null for a non-string SelectedValue, which opens the
					// control with nothing preselected.
					control.Value = theSender.SelectedValue as string;
				}

				// The options are assigned after the preset; the control receives both before
				// CallProcess shows it.
				control.Values = values;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// The integer counterpart of NameValueSelectionHelper, used by the timeout, size, month,
		/// width and resolution lists.
		/// </summary>
		private class NumberSelectionHelper {
			public string caption;
			public List<NameValue<string, int>> values { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new IntegerSelection {
					Caption = caption,
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					// A SelectedValue that is not an int becomes null through "as int?".
					control.Value = theSender.SelectedValue as int?;
				}

				control.Values = values;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Multi-selection of strings. Values holds the strings currently chosen, and
		/// ValuesSelection holds every option that can be added.
		/// </summary>
		private class NameValueListSelectionHelper {
			public string caption;
			public List<NameValue<string, string>> values { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				StringListSelection control = new StringListSelection {
					Caption = caption,
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					// This direct cast accepts null but throws InvalidCastException for anything
					// other than a List<string>, so the bound property must hold that type.
					control.Values = (List<string>)theSender.SelectedValue;
				}

				control.ValuesSelection = values;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						// The control's Values list is written back as the new selection.
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// Theme choice from the SLThemesDirectory folder names, with a fixed localized caption.
		/// </summary>
		private class PhotoTransferProgrammTypeHelper {
			public List<NameValue<string, string>> names { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new StringSelection {
					Caption = LocManager.GetString("SetUpTheme")
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = names;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Language tag choice in LanguageTagSelection. CalendarRegionHelper below reuses the same
		/// control with another caption.
		/// </summary>
		private class LanguageTagHelper {
			public List<NameValue<string, string>> languages { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new LanguageTagSelection {
					Caption = LocManager.GetString("S_Config_SetUpLanguage"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = languages;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Receipt language choice in a generic ValueSelection of NameValue&lt;string&gt;;
		/// ProductCultureHelper uses the same control type.
		/// </summary>
		private class ReceiptLanguageTagHelper {
			public List<NameValue<string, string>> languages { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new ValueSelection<NameValue<string>> {
					Caption = LocManager.GetString("S_Config_SetUpReceiptLanguage"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = languages;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Culture choice in CultureInfoSelection, with the options built in the CultureInfo case.
		/// </summary>
		private class CultureInfoHelper {
			public List<NameValue<string, string>> items { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new CultureInfoSelection {
					Caption = LocManager.GetString("S_Config_SetUpCultureInfo"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = items;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as ReceiptLanguageTagHelper, with the product culture caption and list.
		/// </summary>
		private class ProductCultureHelper {
			public List<NameValue<string, string>> languages { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new ValueSelection<NameValue<string>> {
					Caption = LocManager.GetString("S_Config_SetUpProductCulture"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = languages;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Uses LanguageTagSelection like LanguageTagHelper, with region entries and its own
		/// caption.
		/// </summary>
		private class CalendarRegionHelper {
			public List<NameValue<string, string>> languages { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new LanguageTagSelection {
					Caption = LocManager.GetString("S_Config_SetUpCalendarRegion"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = languages;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Single printer choice among string values; the options come from
		/// GetIxvonoPrinters(true).
		/// </summary>
		private class IxvonoPrinterTypeHelper {
			public List<NameValue<string, string>> ixvonoPrinters { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new StringSelection {
					Caption = LocManager.GetString("S_Config_SetUpVendorRectification"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = ixvonoPrinters;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Multi-selection over the list from GetIxvonoPrinters(false). The same cast rule applies:
		/// SelectedValue must be null or a List&lt;string&gt;.
		/// </summary>
		private class IxvonoPrinterTypeListHelper {
			public List<NameValue<string, string>> ixvonoPrinters { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				StringListSelection control = new StringListSelection {
					Caption = LocManager.GetString("S_Config_SetUpVendorRectification"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Values = (List<string>)theSender.SelectedValue;
				}

				control.ValuesSelection = ixvonoPrinters;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// Identical flow to the list helper above, fed with the panorama printer list.
		/// </summary>
		private class IxvonoPanoramaPrinterTypeListHelper {
			public List<NameValue<string, string>> ixvonoPrinters { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				StringListSelection control = new StringListSelection {
					Caption = LocManager.GetString("S_Config_SetUpVendorRectification")
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Values = (List<string>)theSender.SelectedValue;
				}

				control.ValuesSelection = ixvonoPrinters;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// Model selection with EnableRemove turned off on the control.
		/// </summary>
		private class IxvonoPrinterModelListHelper {
			public List<NameValue<string, string>> ixvonoPrinterModels { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				StringListSelection control = new StringListSelection {
					Caption = LocManager.GetString("SN_AvailablePrinterModels"),
					EnableRemove = false
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Values = (List<string>)theSender.SelectedValue;
				} else {
					// Without a PropertyButton sender the control still starts from an empty list
					// instead of an unset one.
					control.Values = new List<string>();
				}

				control.ValuesSelection = ixvonoPrinterModels;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						// Unlike the other list helpers, this writes back SelectedValues rather
						// than Values.
						theSender.SelectedValue = control.SelectedValues;
					}
				}
			}
		}

		/// <summary>
		/// Single printer choice from GetCitizenPrinters(true), in the same form as
		/// IxvonoPrinterTypeHelper.
		/// </summary>
		private class CitizenPrinterTypeHelper {
			public List<NameValue<string, string>> printers { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new StringSelection {
					Caption = LocManager.GetString("S_Config_SetUpVendorRectification"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = printers;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// Multi-selection from GetCitizenPrinters(false); SelectedValue must be null or a
		/// List&lt;string&gt;.
		/// </summary>
		private class CitizenPrinterTypeListHelper {
			public List<NameValue<string, string>> printers { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				StringListSelection control = new StringListSelection {
					Caption = LocManager.GetString("S_Config_SetUpVendorRectification"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Values = (List<string>)theSender.SelectedValue;
				}

				control.ValuesSelection = printers;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// The panorama counterpart, fed with GetCitizenPanoramaPrinters.
		/// </summary>
		private class CitizenPanoramaPrinterTypeListHelper {
			public List<NameValue<string, string>> printers { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				StringListSelection control = new StringListSelection {
					Caption = LocManager.GetString("S_Config_SetUpVendorRectification")
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Values = (List<string>)theSender.SelectedValue;
				}

				control.ValuesSelection = printers;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// IP address choice in IPAddressesSelection, with the list collected when the button was
		/// built.
		/// </summary>
		private class IPAddressesHelper {
			public List<NameValue<string, string>> ipAddresses { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				ITypeSelection control = new IPAddressesSelection {
					Caption = LocManager.GetString("S_Config_SetUpIPAddresse"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Value = theSender.SelectedValue as string;
				}

				control.Values = ipAddresses;

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}

		/// <summary>
		/// No option list is held here. OutputChannelListTypeSelection gets only the current
		/// PaperType list and works out the choices itself.
		/// </summary>
		private class PaperTypeHelper {
			public void SetValue(object sender, RoutedEventArgs e) {
				OutputChannelListTypeSelection control = new OutputChannelListTypeSelection {
					Caption = LocManager.GetString("Paper"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					// SelectedValue must be null or a List<PaperType>; any other type throws on
					// this cast.
					control.Values = (List<PaperType>)theSender.SelectedValue;
				}

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// Forced print colours: the distinct channel colours are the options, and the chosen
		/// colours come back as a List&lt;string&gt;.
		/// </summary>
		private class OutputProfileAvailableColourHelper {
			public List<NameValue<string, string>> list { get; set; }

			public void SetValue(object sender, RoutedEventArgs e) {
				OutputProfileChannelAvailableColoursSelection control = new OutputProfileChannelAvailableColoursSelection {
					Caption = LocManager.GetString("S_Config_SetUpForcedPrintColours"),
					ValueSelection = list
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					control.Values = (List<string>)theSender.SelectedValue;
				}

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Values;
					}
				}
			}
		}

		/// <summary>
		/// Image selection tied to one target file, chosen per field type in the shared image case.
		/// </summary>
		private class ReceiptLogoHelper {
			public FileInfoEx localFile;

			public void SetValue(object sender, RoutedEventArgs e) {
				// The control is built with localFile, so the same helper serves every image field
				// type in that shared case.
				ITypeSelection control = new Akaselection(localFile) {
					Caption = LocManager.GetString("S_Config_SetUpLogs"),
				};

				PropertyButton theSender = sender as PropertyButton;
				if (theSender != null) {
					// The current value is passed in as a string, and an accepted Value replaces
					// it.
					control.Value = theSender.SelectedValue as string;
				}

				bool? success = DiLandApp.CallProcess<ControlHost>(new object[] { control });

				if (success == true) {
					if (theSender != null) {
						theSender.SelectedValue = control.Value;
					}
				}
			}
		}
	}
}
