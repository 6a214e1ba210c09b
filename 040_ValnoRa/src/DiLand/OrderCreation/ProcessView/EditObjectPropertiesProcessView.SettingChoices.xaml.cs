/*
 * Click handlers that let the user pick a value for one edited property and store it back into the
 * property button. Most handlers cast the button's current value to an enum and pass it, with a
 * list of allowed members, to view.ChooseEnumValues. Some build that list at run time from
 * features, system settings, an ini file or a marker file. The station-code handler fetches its
 * choices from a remote client and calls view.ChooseKeyValueValues instead. The font handler opens
 * its own dialog through ViewUtils.OpenDialog. Every handler reads view, field and result, so
 * these must be set before any click reaches them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Org.Mentalis.Files;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.Base.Libraries;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using LanleDor;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
    {
		
					private sealed partial class FieldEditor {
					// The state each handler reads: the view, the edited property's name, header and
					// attribute, and the button that shows and holds its value.
					public EditObjectPropertiesProcessView view;
					/// <summary>
					/// Passed unchanged to each chooser call. Its HelpMessage is the text shown in
					/// the font dialog.
					/// </summary>
					public DomainFieldAttribute field;
					/// <summary>
					/// Each enum handler unboxes result.Value straight to its enum type, so before
					/// a click it must hold a boxed value of exactly that enum; null or another
					/// type makes the cast throw before any picker opens. The string handlers use a
					/// reference cast, where null is accepted.
					/// </summary>
					public PropertyButton result;
					/// <summary>
					/// Used here only as the title of the font dialog; the chooser calls take field
					/// and result instead.
					/// </summary>
					public string header;
					public string name;

					/// <summary>
					/// Each handler here opens a picker for one property and writes the chosen
					/// value back into result.Value; field supplies the help text and view hosts the
					/// dialog.
					/// </summary>
					public void EditFontFamily (System.Object sender, RoutedEventArgs e) {
		                // The picker gets a new list of all system font families, ordered by their
		                // Source string, so the dialog shows them alphabetically by family name.
		                SelectFontFamilyViewProcess content = new SelectFontFamilyViewProcess(Fonts.SystemFontFamilies.OrderBy(x => x.Source).ToList());
		                // If the current value is not a string, the `as` cast yields null and that
		                // null is what is offered as the default.
		                content.TrySelectDefault(result.Value as string);
		                // Only the closing lambda writes the value back. It captures content and
		                // result, so it reads the selection from this same picker instance.
		                ViewUtils.OpenDialog(view, header, field.HelpMessage, content, () =>
		                {
		                    // With no family selected, the property is cleared to null rather than
		                    // keeping its old value. A selected family is stored as its invariant
		                    // string form, not as a FontFamily object.
		                    if (content.SelectedFontFamily != null)
		                        result.Value = new FontFamilyConverter().ConvertToInvariantString(content.SelectedFontFamily);
		                    else
		                        result.Value = null;
		                });
		            }
					
					/// <summary>
					/// The first argument after result is the current value. The members after it
					/// are the only choices passed, so a new member of the enum is not offered
					/// until it is added to this list.
					/// </summary>
					public void EditItemHorizontalAlignment (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                 (ItemHorizontalAlignment)result.Value, ItemHorizontalAlignment.Center, ItemHorizontalAlignment.Left, ItemHorizontalAlignment.Right);
		            }
					
					/// <summary>
					/// Same pattern for vertical alignment: three members, with Center passed
					/// first.
					/// </summary>
					public void EditItemVerticalAlignment (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                 (ItemVerticalAlignment)result.Value, ItemVerticalAlignment.Center, ItemVerticalAlignment.Top, ItemVerticalAlignment.Bottom);
		            }
					
					/// <summary>
					/// Three preview modes are passed for gadget products, from a single 2D view up
					/// to the full 3D model.
					/// </summary>
					public void EditGadgetProductPreviewMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                 (GadgetProductPreviewMode)result.Value, GadgetProductPreviewMode.WithOne2DView, GadgetProductPreviewMode.WithStatic3DViews, GadgetProductPreviewMode.Full3DModel);
		            }
					
					/// <summary>
					/// Page modes for folded books: one single-page member and two double-page
					/// members.
					/// </summary>
					public void EditFoldedBookProductPageMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                  (FoldedBookProductPageMode)result.Value, FoldedBookProductPageMode.SinglePage, FoldedBookProductPageMode.DoublePageV, FoldedBookProductPageMode.DoublePageW);
		            }
					
					/// <summary>
					/// Two members are passed. The property's own type, QuickBookNumberOfPagesMode,
					/// is the cast target.
					/// </summary>
					public void EditQuickBookNumberOfPagesMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(QuickBookNumberOfPagesMode)result.Value, QuickBookNumberOfPagesMode.ChoosenByTheUser, QuickBookNumberOfPagesMode.Auto);
		            }
					
					/// <summary>
					/// A three-way setting. Optional is passed alongside No and Yes, unlike
					/// EditYesNo further down, which passes only two.
					/// </summary>
					public void EditYesNoOptional (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(YesNoOptional)result.Value, YesNoOptional.No, YesNoOptional.Yes, YesNoOptional.Optional);
		            }
					
					/// <summary>
					/// Four printer types are passed, with Auto first.
					/// </summary>
					public void EditReceiptWindowsPrinterType (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(ReceiptWindowsPrinterType)result.Value, ReceiptWindowsPrinterType.Auto, ReceiptWindowsPrinterType.Xaml, ReceiptWindowsPrinterType.GdiPlus, ReceiptWindowsPrinterType.Rtf);
		            }
					
					/// <summary>
					/// Five sorting strategies are passed, pairing Name and DateTaken each with a
					/// descending variant.
					/// </summary>
					public void EditPhotoSortingStrategy (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(PhotoSortingStrategy)result.Value, PhotoSortingStrategy.Default, PhotoSortingStrategy.Name, PhotoSortingStrategy.NameDesc, PhotoSortingStrategy.DateTaken, PhotoSortingStrategy.DateTakenDesc);
		            }
					
					/// <summary>
					/// Two levels of end-user detail are passed.
					/// </summary>
					public void EditHarrierEndUserDetails (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(HarrierEndUserDetails)result.Value, HarrierEndUserDetails.FullAddress, HarrierEndUserDetails.FirstNameAndLastName);
		            }
					
					/// <summary>
					/// Two labels are passed: Vat or Tax.
					/// </summary>
					public void EditDisplaysVatAs (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(DisplaysVatAs)result.Value, DisplaysVatAs.Vat, DisplaysVatAs.Tax);
		            }
					
					/// <summary>
					/// Three book styles are passed.
					/// </summary>
					public void EditQuickBookStyle (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(QuickBookStyle)result.Value, QuickBookStyle.Creative, QuickBookStyle.Simple, QuickBookStyle.BigFormatQuickLayout);
		            }
					
					/// <summary>
					/// The handler's name does not match the type it casts to: the property holds
					/// an ENetworkConnectionType, and None is one of the four members passed.
					/// </summary>
					public void EditKisNetworkConnectionType (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(ENetworkConnectionType)result.Value, ENetworkConnectionType.GPRS, ENetworkConnectionType.Modem3G, ENetworkConnectionType.Lan, ENetworkConnectionType.None);
		            }
					
					/// <summary>
					/// Two colour modes are passed.
					/// </summary>
					public void EditDoc2PrintColor (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                  (Doc2PrintColor)result.Value, Doc2PrintColor.Color, Doc2PrintColor.Monochrome);
		            }
					
					/// <summary>
					/// Four duplex members are passed, including the plain Duplex alongside the
					/// short and long variants.
					/// </summary>
					public void EditDoc2PrintSimplexDuplex (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                  (Doc2PrintSimplexDuplex)result.Value, Doc2PrintSimplexDuplex.Simplex, Doc2PrintSimplexDuplex.Duplex, Doc2PrintSimplexDuplex.DuplexShort, Doc2PrintSimplexDuplex.DuplexLong);
		            }
					
					/// <summary>
					/// Two release modes are passed. EditDiLandWebOrderReleaseMode below offers the
					/// same two names for a separate enum type.
					/// </summary>
					public void EditSolnovexOrderReleaseMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(SolnovexOrderReleaseMode)result.Value, SolnovexOrderReleaseMode.VerifyPayment, SolnovexOrderReleaseMode.OrderRelease);
		            }
					
					/// <summary>
					/// Same two member names as the previous handler, but cast to
					/// DiLandWebOrderReleaseMode; the two enums are not interchangeable in these
					/// casts.
					/// </summary>
					public void EditDiLandWebOrderReleaseMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(DiLandWebOrderReleaseMode)result.Value, DiLandWebOrderReleaseMode.VerifyPayment, DiLandWebOrderReleaseMode.OrderRelease);
		            }
					
					/// <summary>
					/// Three members are passed, with None first.
					/// </summary>
					public void EditSLServerUnlockModeSupportsCreditCardMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(SLServerUnlockModeSupportsCreditCardMode)result.Value, SLServerUnlockModeSupportsCreditCardMode.None, SLServerUnlockModeSupportsCreditCardMode.Local, SLServerUnlockModeSupportsCreditCardMode.SLServer);
		            }
					
					/// <summary>
					/// Four transfer modes are passed: plain FTP, two SSL variants and SFTP.
					/// </summary>
					public void EditFtpUploadProfileFileTransferMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(FtpUploadProfileFileTransferMode)result.Value, FtpUploadProfileFileTransferMode.Ftp, FtpUploadProfileFileTransferMode.FtpSslImplicit, FtpUploadProfileFileTransferMode.FtpSslExplicit, FtpUploadProfileFileTransferMode.Sftp);
		            }
					
					/// <summary>
					/// Two XML dialects are passed.
					/// </summary>
					public void EditGenericXmlDialect (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(GenericXmlDialect)result.Value, GenericXmlDialect.Standard, GenericXmlDialect.Qualanex);
		            }
					
					/// <summary>
					/// Unlike the enum handlers, the choices here come from a remote client call at
					/// click time, and the whole sequence runs inside one try block.
					/// </summary>
					public void EditANTSFNPv2StationCode (System.Object sender, RoutedEventArgs e) {
		                try
		                {
		                    string username = DiLandApp.Core.Settings.ANTSFNPv2_UserName;
		                    string password = DiLandApp.Core.Settings.ANTSFNPv2_Password;
		
		                    // Both credentials must pass the non-empty check. If either fails, the
		                    // method returns without opening a picker or showing any message.
		                    string[] credentials = new string[] { username, password };
		                    if (credentials.All(x => !x.IsNullOrEmpty()))
		                    {
		                        ANTSFNPv2ApiClient client = new ANTSFNPv2ApiClient();
		                        // Authentication is called first on this client, and the stations
		                        // are then read from the same client instance.
		                        client.PortailAuthentication(username, password);
		                        List<NameValue<string, string>> values = new List<NameValue<string, string>>();
		                        foreach (var station in client.GetStations())
		                        {
		                            // Each entry shows the code, shop and city joined by ", " but
		                            // stores only the code. For example, code "A1", shop "Main"
		                            // and city "Lyon" display as "A1, Main, Lyon" and store "A1".
		                            // A null shop is joined as empty text, giving "A1, , Lyon".
		                            values.Add(new NameValue<string, string>(string.Join(", ", station.Code, station.Shop, station.City), station.Code));
		                        }
		                        // The chooser call also sits inside the try block, so an
		                        // ApplicationException raised while choosing is handled the same
		                        // way as one from the client.
		                        view.ChooseKeyValueValues(field, result, (string)result.Value, false, values.ToArray());
		                    }
		                }
		                catch (Exception exx)
		                {
		                    // ApplicationException and its subclasses become a message box: the
		                    // generic localized error text, a blank line, then the exception
		                    // message. Any other exception is rethrown with `throw;`, which keeps
		                    // its original stack trace.
		                    if (exx is ApplicationException)
		                        ViewUtils.ShowMessage(view, LocManager.GetString("S_Texts_GenericErrorInTheOperation") + Environment.NewLine + Environment.NewLine + exx.Message);
		                    else
		                        throw;
		                }
		            }
					
					/// <summary>
					/// The choices are read from ANTS.ini in the application's base directory on
					/// every click, so editing the file changes the list without a restart.
					/// </summary>
					public void EditANTSService (System.Object sender, RoutedEventArgs e) {
		                List<Enum> options = new List<Enum>();
		                IniReader iniReader = new IniReader(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ANTS.ini"));
		                // Each service is offered only when its section's Visible key reads true,
		                // and a missing key counts as false. FNPv2 is added before FNP. If neither
		                // key is true, an empty array is passed.
		                if (iniReader.ReadBoolean("FNPv2", "Visible", false))
		                    options.Add(ANTSService.FNPv2);
		                if (iniReader.ReadBoolean("FNP", "Visible", false))
		                    options.Add(ANTSService.FNP);
		                view.ChooseEnumValues(field, result,
						(ANTSService)result.Value, options.ToArray());
		            }
					
					public void EditBarcodeType (System.Object sender, RoutedEventArgs e) {
		                // The barcode names are a fixed list in which display text and stored
		                // value are the same string, so the property stores the name itself, for
		                // example "QRCode".
		                view.ChooseKeyValueValues(field, result, (string)result.Value, false, new[] { "Code128", "Code39", "CodeITF", "CodeMSI", "EAN128", "EAN13", "EAN8", "QRCode", "TxtOutlineChar", "TxtOutlineLine", "TxtOutlineOval", "TxtOutlineRectangle" }.Select(x => new NameValue<string, string>(x, x)).ToArray());
		            }
					
					public void EditProductPriority (System.Object sender, RoutedEventArgs e) {
		                // Four priorities are passed. Delayed is listed after High.
		                view.ChooseEnumValues(field, result,
						(ProductPriority)result.Value, ProductPriority.Normal, ProductPriority.AboveNormal, ProductPriority.High, ProductPriority.Delayed);
					}
					
					public void EditSpecialPresentationCategory (System.Object sender, RoutedEventArgs e) {
		                // The full list of presentation categories is passed, starting with None.
		                // Any new category must be appended here to become selectable.
		                view.ChooseEnumValues(field, result,
						(SpecialPresentationCategory)result.Value, SpecialPresentationCategory.None, SpecialPresentationCategory.Prints, SpecialPresentationCategory.PassportPhotos, SpecialPresentationCategory.PhotoBooks, SpecialPresentationCategory.MultiPhotos, SpecialPresentationCategory.Gadgets, SpecialPresentationCategory.PrintWithBorders, SpecialPresentationCategory.PhotoAlbums, SpecialPresentationCategory.LocalPrinter, SpecialPresentationCategory.WidePhotos, SpecialPresentationCategory.LargePrints, SpecialPresentationCategory.Frames, SpecialPresentationCategory.Canvases, SpecialPresentationCategory.Calendars, SpecialPresentationCategory.WallCalendars, SpecialPresentationCategory.DesktopCalendars, SpecialPresentationCategory.GreetingCards, SpecialPresentationCategory.SingleSideCards, SpecialPresentationCategory.DoubleSidedCards, SpecialPresentationCategory.FoldedCards, SpecialPresentationCategory.Collages, SpecialPresentationCategory.Posters, SpecialPresentationCategory.DoubleSidedPrints, SpecialPresentationCategory.SLWholesaleLab, SpecialPresentationCategory.BioPassportPhotos, SpecialPresentationCategory.PackagePrints, SpecialPresentationCategory.PanoramicCollages, SpecialPresentationCategory.IDPhotoCards, SpecialPresentationCategory.IDPhotoCardsPrints, SpecialPresentationCategory.IDPhotoCardsFrames, SpecialPresentationCategory.IDPhotoCardsGraphics, SpecialPresentationCategory.GiftBoxes, SpecialPresentationCategory.PhotoGrids, SpecialPresentationCategory.RetroPrints);
		            }
					
					/// <summary>
					/// Only No and Yes are passed, so the Optional choice of EditYesNoOptional is
					/// not offered here.
					/// </summary>
					public void EditYesNo (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(YesNo)result.Value, YesNo.No, YesNo.Yes);
		            }
					
					/// <summary>
					/// Two paper finishes are passed.
					/// </summary>
					public void EditPhotoAlbumPaperType (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(PhotoAlbumPaperType)result.Value, PhotoAlbumPaperType.Glossy, PhotoAlbumPaperType.Matte);
		            }
					
					/// <summary>
					/// Four members are passed, with Disabled first.
					/// </summary>
					public void EditPartialMattePaperType (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(PartialMattePaperType)result.Value, PartialMattePaperType.Disabled, PartialMattePaperType.Matte, PartialMattePaperType.FineMatte, PartialMattePaperType.Luster);
		            }
					
					public void EditSendAndPrintModePhotoSource (System.Object sender, RoutedEventArgs e) {
		                // Three sources are always offered. The two feature-gated sources are
		                // appended after them, OnlineFileTransfer before QR.
		                List<Enum> options = new List<Enum>
		                {
		                    SendAndPrintModePhotoSource.WiFiWithoutApp,
		                    SendAndPrintModePhotoSource.Bluetooth,
		                    SendAndPrintModePhotoSource.WiFiWithAirPrint,
		                };
		                if (DiLandApp.Core.Features.OnlineFileTransfer)
		                    options.Add(SendAndPrintModePhotoSource.OnlineFileTransfer);
		                if (DiLandApp.Core.Features.QRPhotoSource)
		                    options.Add(SendAndPrintModePhotoSource.QR);
		                view.ChooseEnumValues(field, result,
		                (SendAndPrintModePhotoSource)result.Value, options.ToArray());
		            }
					
					/// <summary>
					/// The list is built as List&lt;Enum&gt; and passed through ToArray, which
					/// gives the same Enum[] form as the other handlers.
					/// </summary>
					public void EditIssuesOnPrintingPrintersBehavior (System.Object sender, RoutedEventArgs e) {
		                List<Enum> options = new List<Enum>
		                {
		                    IssuesOnPrintingPrintersBehavior.DisplayAllPrinters, IssuesOnPrintingPrintersBehavior.DisplayStandardMessage, IssuesOnPrintingPrintersBehavior.DisplayCustomMessage
		                };
		                view.ChooseEnumValues(field, result,
		                (IssuesOnPrintingPrintersBehavior)result.Value, options.ToArray());
		            }
					
					/// <summary>
					/// Three shipping types are passed, with Undefined first.
					/// </summary>
					public void EditShippingMethodType (System.Object sender, RoutedEventArgs e) {
		                List<Enum> options = new List<Enum>
		                {
		                    ShippingMethodType.Undefined, ShippingMethodType.StorePickup, ShippingMethodType.ShipToCustomer
		                };
		                
		                
		                view.ChooseEnumValues(field, result,
		                (ShippingMethodType)result.Value, options.ToArray());
		            }
					
					/// <summary>
					/// Three levels are passed, from Low to High.
					/// </summary>
					public void EditAutoCorrectionLevel (System.Object sender, RoutedEventArgs e) {
		                List<Enum> options = new List<Enum>
		                {
		                    AutoCorrectionLevel.Low,
		                    AutoCorrectionLevel.Medium,
		                    AutoCorrectionLevel.High
		                };
		                
		                
		                view.ChooseEnumValues(field, result,
		                (AutoCorrectionLevel)result.Value, options.ToArray());
		
		            }
					
					public void EditKioskMode (System.Object sender, RoutedEventArgs e) {
		                List<Enum> options = new List<Enum>
		                {
		                    KioskMode.Standard,
		                    KioskMode.Event,
		                    KioskMode.Order,
		                };
		                // SendAndPrint is gated by the "sp" program tag on IXVONO PrintTool family products,
		                // and by the SendAndPrint feature everywhere else.
		                bool exists = false;
		                // Only one of the two checks decides: the program tag on IXVONO PrintTool
		                // family products, and the SendAndPrint feature otherwise.
		                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct ? DiLandApp.Core.Settings.HasProgramTag("sp") : DiLandApp.Core.Features.SendAndPrint)
		                    options.Add(KioskMode.SendAndPrint);
		
		                // Museum needs both a IXVONO QuickLab system and a MuseumMode.txt file
		                // in the application folder; the file's contents are never read.
		                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && new FileInfoEx(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MuseumMode.txt")).Exists)
		                       exists = true;
		
		                // The flag is set only by the museum check, so Museum always comes after
		                // SendAndPrint. For example, an IXVONO QuickLab system that has the file
		                // and the SendAndPrint feature on, but is not an IXVONO PrintTool product,
		                // offers Standard, Event, Order, SendAndPrint and Museum.
		                if (exists)
		                     options.Add(KioskMode.Museum);
		
		                view.ChooseEnumValues(field, result,
		                (KioskMode)result.Value, options.ToArray());
		            }
					
					/// <summary>
					/// Three face shapes are passed.
					/// </summary>
					public void EditPassportPhotoProductFaceType (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                 (PassportPhotoProductFaceType)result.Value, PassportPhotoProductFaceType.Oval, PassportPhotoProductFaceType.Rectangle, PassportPhotoProductFaceType.Lines);
		            }
					
					/// <summary>
					/// Six display modes are passed, with Default first.
					/// </summary>
					public void EditProductPriceVisualizationMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(ProductPriceVisualizationMode)result.Value, ProductPriceVisualizationMode.Default, ProductPriceVisualizationMode.None, ProductPriceVisualizationMode.MinPrice, ProductPriceVisualizationMode.MaxPrice, ProductPriceVisualizationMode.FirstPrice, ProductPriceVisualizationMode.AllPrices);
		            }
					
					/// <summary>
					/// Two channel modes are passed.
					/// </summary>
					public void EditProductOutputProfileChannelMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(ProductOutputProfileChannelMode)result.Value, ProductOutputProfileChannelMode.Fixed, ProductOutputProfileChannelMode.Auto);
		            }
					
					/// <summary>
					/// Five profile types are passed, including NonValid.
					/// </summary>
					public void EditOutputProfileType (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(OutputProfileType)result.Value, OutputProfileType.LocalPrinter, OutputProfileType.Minilab, OutputProfileType.Lab, OutputProfileType.Generic, OutputProfileType.NonValid);
		            }
					
					/// <summary>
					/// Four levels are passed, with None first.
					/// </summary>
					public void EditLowQualityFactor (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
						(LowQualityFactor)result.Value, LowQualityFactor.None, LowQualityFactor.Low, LowQualityFactor.Medium, LowQualityFactor.High);
		            }
					
					/// <summary>
					/// Twelve modes are always offered. The list is typed to the enum itself rather
					/// than to Enum, which the conversion at the call below has to make up for.
					/// </summary>
					public void EditOrderConfirmationMode (System.Object sender, RoutedEventArgs e) {
		                List<OrderConfirmationMode> options = new List<OrderConfirmationMode>
		                {
		                    OrderConfirmationMode.None,
		                    OrderConfirmationMode.Password,
		                    OrderConfirmationMode.Delayed,
		                    OrderConfirmationMode.Keypress,
		                    OrderConfirmationMode.ByOperator,
		                    OrderConfirmationMode.ByBarcode,
		                    OrderConfirmationMode.LocalPaymentConfirmation,
		                    OrderConfirmationMode.Payment,
		                    OrderConfirmationMode.CloseKisOrder,
		                    OrderConfirmationMode.FromLocalApplication,
		                    OrderConfirmationMode.FromLocalApplicationWithPrintOrderProcess,
		                    OrderConfirmationMode.OkAndDeliver,
		                };
		
		                // These options are added only when their feature is on;
		                // the credit-card option, when enabled, always comes before SLServer.
		                if (DiLandApp.Core.Features.SupportsOrderConfirmationModeByCreditCard)
		                    options.Add(OrderConfirmationMode.ByCreditCard);
		                // SLServer is gated by the IsSLPro system setting, not by a feature flag.
		                if (DiLandApp.Core.SystemSettings.IsSLPro)
		                    options.Add(OrderConfirmationMode.SLServer);
		                // Cast<Enum> boxes each member. An OrderConfirmationMode[] cannot be used
		                // as an Enum[], because array covariance does not apply to value types.
		                view.ChooseEnumValues(field, result,
		                (OrderConfirmationMode)result.Value, options.Cast<Enum>().ToArray());
		            }
					
					/// <summary>
					/// Four crop modes are passed, from the untouched original up to Framed.
					/// </summary>
					public void EditExportEventPhotoCropMode (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                (ExportEventPhotoCropMode)result.Value, ExportEventPhotoCropMode.Original, ExportEventPhotoCropMode.OriginalWithRotation, ExportEventPhotoCropMode.Cropped, ExportEventPhotoCropMode.Framed);
		            }
					
					/// <summary>
					/// Three correction members are passed, with Normal first.
					/// </summary>
					public void EditCalmelioColorCorrection (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result,
		                (CalmelioColorCorrection)result.Value, CalmelioColorCorrection.Normal, CalmelioColorCorrection.ProfWithCorrection, CalmelioColorCorrection.ProfWithoutCorrection);
		            }
					
					/// <summary>
					/// Two orientations are passed.
					/// </summary>
					public void EditProductOrientation (System.Object sender, RoutedEventArgs e) {
		                view.ChooseEnumValues(field, result, 
						(ProductOrientation)result.Value, ProductOrientation.Horizontally, ProductOrientation.Vertically);
					}}
    }
}
