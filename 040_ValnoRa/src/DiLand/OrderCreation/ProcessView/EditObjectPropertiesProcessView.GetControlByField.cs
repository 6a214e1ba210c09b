namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.DiLand.Library;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.OrderCreation.Helpers;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.WindowsApp.ProcessViews;

    public partial class EditObjectPropertiesProcessView
    {
        /// <summary>
        /// Builds the button of one field. Its Value is bound two-way to the property called name
        /// on currentObject and shown, through the converter the field type picks, as its Content;
        /// a click opens the editor of the field type: a handler of FieldEditor, which holds the field's
        /// state, or a CreatePropertyButton* builder. A field type with no editor shows its raw
        /// value.
        /// </summary>
        private FrameworkElement GetControlByField(DomainFieldAttribute field, string name)
        {
            var result = new PropertyButton();
            string header = locManager.GetString(field.Header);
            var domainObject = currentObject as DomainObject;
            if (domainObject != null)
            {
                // A translated header from the domain object wins over the attribute's.
                header = domainObject.GetTranslatedFieldHeader(name) ?? header;
            }

            result.Header = header;
            var valueBinding = new Binding("Value") { Source = result, Mode = BindingMode.OneWay };
            var converterBinding = new Binding(name) { Source = currentObject, Mode = BindingMode.TwoWay };
            var ctx = new FieldEditor { view = this, field = field, result = result, header = header, name = name };
            var enums = new MyEnumConverter();
            Action<IValueConverter, RoutedEventHandler> set = (converter, click) =>
            {
                valueBinding.Converter = converter;
                result.Click += click;
            };
            // The builders return a button whose click edits result: result's click raises it.
            Action<IValueConverter, PropertyButton> setBuilt = (converter, editor) => set(converter, (sender, e) => editor.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)));
            Action<List<NameValue<string, string>>, bool> choose = (values, multiSelection) => setBuilt(new MyNameValueConverter<string>(values), CreatePropertyButtonChooseValue(header, field, result, name, values, multiSelection));
            // A set of flags: the names kept, ';'-separated, as the readers of the setting split it.
            Action<string[]> flags = names => choose(names.Select(x => new NameValue<string, string>(x, x)).ToList(), true);
            // Printer resolutions in dpi (the channel sets its DpiX and DpiY to it).
            var resolutions = new List<NameValue<string, int>> { new NameValue<string, int>("300 x 300 dpi", 300), new NameValue<string, int>("300 x 600 dpi", 600) };
            RoutedEventHandler chooseResolution = (sender, e) => ChooseKeyValueValues<int>(field, result, (int)result.Value, false, resolutions.ToArray());

            switch (field.FieldType)
            {
                case DomainFieldType.ReadOnlyString:
                    converterBinding.Mode = BindingMode.OneWay;
                    result.IsEnabled = false;
                    break;
                case DomainFieldType.ReadOnlyBoolean:
                    converterBinding.Mode = BindingMode.OneWay;
                    valueBinding.Converter = new MyBooleanConverter();
                    result.IsEnabled = false;
                    break;
                case DomainFieldType.String: case DomainFieldType.CountryCode: case DomainFieldType.EndUserTitle: case DomainFieldType.Skin: case DomainFieldType.SLTheme:
                case DomainFieldType.UKePassportTemplate: case DomainFieldType.LanleDorAndroidApp: case DomainFieldType.LanleDorAppleApp: case DomainFieldType.DiLandOutputProfileOriginalOutputProfileName:
                    set(null, ctx.EditString); break;
                case DomainFieldType.Notes: case DomainFieldType.LongString: set(null, ctx.EditLongString); break;
                case DomainFieldType.LocalizableString: set(null, ctx.EditLocalizableString); break;
                case DomainFieldType.Email: set(null, ctx.EditEmail); break;
                case DomainFieldType.Password: set(new MyPasswordConverter(), ctx.EditPassword); break;
                case DomainFieldType.PasswordWithConfirmation: set(new MyPasswordConverter(), ctx.EditPasswordWithConfirmation); break;
                case DomainFieldType.Boolean: set(new MyBooleanConverter(), ctx.EditBoolean); break;
                case DomainFieldType.Integer: case DomainFieldType.ExportEventPhotoMaxSize: case DomainFieldType.MonthsPerPage: case DomainFieldType.EpsonSureControllerPaperWidth:
                    setBuilt(null, CreatePropertyButtonInputInteger(header, field, result, name)); break;
                case DomainFieldType.Double: set(new MyDoubleConverter(), ctx.EditDouble); break;
                case DomainFieldType.Money: set(new MyMoneyConverter(), ctx.EditMoney); break;
                case DomainFieldType.VatRate: set(new MyVatRateConverter(), ctx.EditVatRate); break;
                case DomainFieldType.DateTime: set(null, ctx.EditDateTime); break;
                case DomainFieldType.Time: setBuilt(null, CreatePropertyButtonInputTimeSpan(header, field, result, name)); break;
                case DomainFieldType.Color: set(new MyColorConverter(), ctx.EditColor); break;
                case DomainFieldType.FontFamily: set(null, ctx.EditFontFamily); break;
                case DomainFieldType.Font:
                    set(null, (sender, e) =>
                    {
                        // The description is the font's Props (family, size, bold, italic, alignment).
                        var content = new FontSelectionView { FontDescription = result.Value as string };
                        ViewUtils.OpenDialog(this, header, field.HelpMessage, content, () => result.Value = content.FontDescription);
                    });
                    break;
                case DomainFieldType.Directory: setBuilt(null, CreatePropertyButtonInputTextOrOpenFolder(header, field, result, name)); break;
                case DomainFieldType.Program: setBuilt(null, CreatePropertyButtonInputFileProgram(header, field, result, name)); break;
                case DomainFieldType.ColorProfile: set(null, ctx.EditColorProfile); break;
                case DomainFieldType.BackgroundImage: set(null, ctx.EditBackgroundImage); break;
                case DomainFieldType.RepositoryMedia: set(new MyRepositoryMediaConverter(), ctx.EditRepositoryMedia); break;
                case DomainFieldType.RepositoryImage: case DomainFieldType.CustomLogo: case DomainFieldType.ReceiptLogo: case DomainFieldType.EmailLogo: case DomainFieldType.EndOrderImage:
                case DomainFieldType.ExternalProgramIcon: case DomainFieldType.EasyPrintPlusProgramIcon: case DomainFieldType.EventsPhotoSourceIcon: case DomainFieldType.IDPhotoCardDefaultLogo:
                    setBuilt(new MyRepositoryImageConverter(DiLandRepository.Current.ImagesDirectory), CreatePropertyButtonInputImage(header, field, result, name)); break;
                case DomainFieldType.RepositoryMhtFile: setBuilt(null, CreatePropertyButtonInputMht(header, field, result, name)); break;
                case DomainFieldType.XamlFile: case DomainFieldType.SaveAsPdfWatermark: setBuilt(null, CreatePropertyButtonInputXaml(header, field, result, name)); break;
                case DomainFieldType.FrameImage: setBuilt(null, CreatePropertyButtonInputFrameImage(header, field, result, name)); break;
                case DomainFieldType.FrameSampleImage: setBuilt(null, CreatePropertyButtonInputFrameSampleImage(header, field, result, name)); break;
                case DomainFieldType.GadgetProductPageImage: setBuilt(null, CreatePropertyButtonInputGadgetProductPageImage(header, field, result, name)); break;
                case DomainFieldType.PartialMatteImage: setBuilt(null, CreatePropertyButtonInputPartialMatteImage(header, field, result, name)); break;
                case DomainFieldType.IDPhotoCardGraphic: setBuilt(null, CreatePropertyButtonInputRegisteredIDPhotoCardGraphic(header, field, result, name)); break;
                case DomainFieldType.IDPhotoCardGraphicFileName: setBuilt(null, CreatePropertyButtonInputIDPhotoCardGraphic(header, field, result, name)); break;
                case DomainFieldType.Frame: setBuilt(new MyFrameConverter(), CreatePropertyButtonInputFrame(header, field, result, name)); break;
                case DomainFieldType.AlvovexCutterType: setBuilt(enums, CreatePropertyButtonInputAlvovexCutterType(header, field, result, name)); break;
                case DomainFieldType.PrintTicket: set(new MyActionConverter("Setup"), ctx.EditPrintTicket); break;
                case DomainFieldType.FullReceiptPrinter: set(new MyActionConverter("Setup"), ctx.EditFullReceiptPrinter); break;
                case DomainFieldType.ReceiptPrinter: set(null, ctx.EditReceiptPrinter); break;
                case DomainFieldType.PrinterName: set(null, ctx.EditPrinterName); break;
                case DomainFieldType.Country: set(null, ctx.EditCountry); break;
                case DomainFieldType.PrinterDriverFormat: set(null, ctx.EditPrinterDriverFormat); break;
                case DomainFieldType.Burner: set(null, ctx.EditBurner); break;
                case DomainFieldType.StripeTerminalReaderId: set(null, ctx.EditStripeTerminalReaderId); break;
                case DomainFieldType.SinglePrintProduct: case DomainFieldType.TextualProductSelection:
                    // The product's Oid, as the readers of the setting parse it; a textual selection (the
                    // event mode's products) keeps several, ';'-separated.
                    choose(new XPCollection<PrintProduct>(new Session()).Where(x => !x.IsSystem && !x.IsDeleted).OrderBy(x => x.Name).Select(x => new NameValue<string, string>(x.Name, x.Oid.ToString())).ToList(), field.FieldType == DomainFieldType.TextualProductSelection); break;
                case DomainFieldType.SimplifiedPhotoSources:
                    flags(new[] { "MemoryCard", "Usb", "Disc", "Apple", "AirPrint", "Android", "WindowsPhone", "WiFi", "OnlineFileTransfer", "WiFiWithAppAndroid", "WiFiWithAppApple", "Bluetooth", "QR", "Facebook", "Instagram", "FlashAir", "Scanner", "Events", "MuseumModeQRCode", "MuseumModeUserId", "NoImage", "folders", "fromfolder", "fromphoto" }); break;
                case DomainFieldType.KISKioskDevices: flags(new[] { "SD", "MicroSD", "CompactFlash", "MiniSD", "MSDuo", "xD", "m2" }); break;
                case DomainFieldType.SocialNetworks: flags(new[] { "Dropbox", "Facebook", "GoogleDrive", "GooglePhotos", "Instagram", "OneDrive", "Picasa", "Twitter" }); break;
                case DomainFieldType.PassportPhotosDefault:
                    // The countries of the passport photo documents, which the setting filters.
                    flags(new XPCollection<InternationalPassportPhotoDocument>(new Session()).Select(x => x.Country).Where(x => x.HasContent()).Distinct().OrderBy(x => x).ToArray()); break;
                case DomainFieldType.StripeAdditionalPaymentMethods:
                    choose(new List<NameValue<string, string>> { new NameValue<string, string>("Afterpay/Clearpay", "afterpay_clearpay"), new NameValue<string, string>("GrabPay", "grabpay"), new NameValue<string, string>("PayPal", "paypal") }, true); break;
                case DomainFieldType.DKSPaperSize:
                    // The channel's paper size keys, "0" to "10" in increasing width.
                    choose(new[] { "3,5 in / 89 mm", "4 in / 102 mm", "4,5 in / 114 mm", "5 in / 127 mm", "6 in / 152 mm", "7 in / 178 mm", "8 in / 203 mm", "8,5 in / 210 mm", "9,5 in / 240 mm", "10 in / 254 mm", "12 in / 305 mm" }.Select((x, i) => new NameValue<string, string>(x, i.ToString())).ToList(), false); break;
                case DomainFieldType.IxvonoResolution: case DomainFieldType.IxvonoChannelResolution: set(new MyNameValueConverter<int>(resolutions), chooseResolution); break;
                case DomainFieldType.StripeCurrency: choose(StripeHelper.Currencies.Select(x => new NameValue<string, string>(x.ToString(), x.Code)).ToList(), false); break;
                case DomainFieldType.ANTSFNPv2_StationCode: set(null, ctx.EditANTSFNPv2StationCode); break;
                case DomainFieldType.BarcodeType: set(null, ctx.EditBarcodeType); break;
                case DomainFieldType.HPDesignJetPrinterName: set(null, ctx.EditHPDesignJetPrinterName); break;
                case DomainFieldType.HPDesignJetPrintMode: set(null, ctx.EditHPDesignJetPrintMode); break;
                case DomainFieldType.HPDesignJetMediaSource: set(null, ctx.EditHPDesignJetMediaSource); break;
                case DomainFieldType.OutputProfileChannel: set(new MyOutputProfileChannelConverter(), ctx.EditOutputProfileChannel); break;
                case DomainFieldType.NullableOutputProfileChannel: set(new MyOutputProfileChannelConverter(), ctx.EditNullableOutputProfileChannel); break;
                case DomainFieldType.AutoOutputProfileChannel: set(new MyAutoOutputProfileChannelConverter(), ctx.EditAutoOutputProfileChannel); break;
                case DomainFieldType.Languages: set(new MyListAsStringConverter(), ctx.EditLanguages); break;
                case DomainFieldType.PaperType: set(new MyMultiEnumValuesAsStringConverter(typeof(PaperType)), ctx.EditPaperType); break;
                case DomainFieldType.ProductPaperType: set(enums, ctx.EditProductPaperType); break;
                case DomainFieldType.AdditionalPrintProductPaperType: set(enums, ctx.EditAdditionalPrintProductPaperType); break;
                case DomainFieldType.ProductPaperTypes: set(enums, ctx.EditProductPaperTypes); break;
                case DomainFieldType.Language: choose(GetLanguages(), false); break;
                case DomainFieldType.ReceiptLanguage: choose(GetReceiptLanguages(), false); break;
                case DomainFieldType.CultureInfo: choose(GetCultureInfos(), false); break;
                case DomainFieldType.ProductCultures: choose(GetProductCultures(), true); break;
                case DomainFieldType.CalendarRegions: choose(GetCalendarRegions(), true); break;
                case DomainFieldType.IpAddress: choose(GetIpAddresses(), false); break;
                case DomainFieldType.IxvonoPrinter: choose(GetIxvonoPrinters(true), false); break;
                case DomainFieldType.IxvonoPrinters: choose(GetIxvonoPrinters(false), true); break;
                case DomainFieldType.IxvonoPanoramaPrinters: choose(GetIxvonoPanoramaPrinters(), true); break;
                case DomainFieldType.IxvonoPrinterModelsForOrderSeparator: choose(GetIxvonoPrinterModels(), true); break;
                case DomainFieldType.CitizenPrinter: choose(GetCitizenPrinters(true), false); break;
                case DomainFieldType.CitizenPrinters: choose(GetCitizenPrinters(false), true); break;
                case DomainFieldType.CitizenPanoramaPrinters: choose(GetCitizenPanoramaPrinters(), true); break;
                case DomainFieldType.ItemHorizontalAlignment: set(enums, ctx.EditItemHorizontalAlignment); break;
                case DomainFieldType.ItemVerticalAlignment: set(enums, ctx.EditItemVerticalAlignment); break;
                case DomainFieldType.GadgetProductPreviewMode: set(enums, ctx.EditGadgetProductPreviewMode); break;
                case DomainFieldType.FoldedBookProductPageMode: set(enums, ctx.EditFoldedBookProductPageMode); break;
                case DomainFieldType.QuickBookNumberOfPagesMode: set(enums, ctx.EditQuickBookNumberOfPagesMode); break;
                case DomainFieldType.YesNoOptional: set(enums, ctx.EditYesNoOptional); break;
                case DomainFieldType.ReceiptWindowsPrinterType: set(enums, ctx.EditReceiptWindowsPrinterType); break;
                case DomainFieldType.PhotoSortingStrategy: set(enums, ctx.EditPhotoSortingStrategy); break;
                case DomainFieldType.HarrierEndUserDetails: set(enums, ctx.EditHarrierEndUserDetails); break;
                case DomainFieldType.DisplaysVatAs: set(enums, ctx.EditDisplaysVatAs); break;
                case DomainFieldType.QuickBookStyle: set(enums, ctx.EditQuickBookStyle); break;
                case DomainFieldType.KisNetworkConnectionType: set(enums, ctx.EditKisNetworkConnectionType); break;
                case DomainFieldType.Doc2PrintColor: set(enums, ctx.EditDoc2PrintColor); break;
                case DomainFieldType.Doc2PrintSimplexDuplex: set(enums, ctx.EditDoc2PrintSimplexDuplex); break;
                case DomainFieldType.SolnovexOrderReleaseMode: set(enums, ctx.EditSolnovexOrderReleaseMode); break;
                case DomainFieldType.DiLandWebOrderReleaseMode: set(enums, ctx.EditDiLandWebOrderReleaseMode); break;
                case DomainFieldType.SLServerUnlockModeSupportsCreditCardMode: set(enums, ctx.EditSLServerUnlockModeSupportsCreditCardMode); break;
                case DomainFieldType.FtpUploadProfileFileTransferMode: set(enums, ctx.EditFtpUploadProfileFileTransferMode); break;
                case DomainFieldType.GenericXmlDialect: set(enums, ctx.EditGenericXmlDialect); break;
                case DomainFieldType.ANTSService: set(enums, ctx.EditANTSService); break;
                case DomainFieldType.ProductPriority: set(enums, ctx.EditProductPriority); break;
                case DomainFieldType.SpecialPresentationCategory: set(enums, ctx.EditSpecialPresentationCategory); break;
                case DomainFieldType.YesNo: set(enums, ctx.EditYesNo); break;
                case DomainFieldType.PhotoAlbumPaperType: set(enums, ctx.EditPhotoAlbumPaperType); break;
                case DomainFieldType.PartialMattePaperType: set(enums, ctx.EditPartialMattePaperType); break;
                case DomainFieldType.SendAndPrintModePhotoSource: set(enums, ctx.EditSendAndPrintModePhotoSource); break;
                case DomainFieldType.IssuesOnPrintingPrintersBehavior: set(enums, ctx.EditIssuesOnPrintingPrintersBehavior); break;
                case DomainFieldType.ShippingMethodType: set(enums, ctx.EditShippingMethodType); break;
                case DomainFieldType.AutoCorrectionLevel: set(enums, ctx.EditAutoCorrectionLevel); break;
                case DomainFieldType.KioskMode: set(enums, ctx.EditKioskMode); break;
                case DomainFieldType.PassportPhotoProductFaceType: set(enums, ctx.EditPassportPhotoProductFaceType); break;
                case DomainFieldType.ProductPriceVisualizationMode: set(enums, ctx.EditProductPriceVisualizationMode); break;
                case DomainFieldType.ProductOutputProfileChannelMode: set(enums, ctx.EditProductOutputProfileChannelMode); break;
                case DomainFieldType.OutputProfileType: set(enums, ctx.EditOutputProfileType); break;
                case DomainFieldType.LowQualityFactor: set(enums, ctx.EditLowQualityFactor); break;
                case DomainFieldType.OrderConfirmationMode: set(enums, ctx.EditOrderConfirmationMode); break;
                case DomainFieldType.ExportEventPhotoCropMode: set(enums, ctx.EditExportEventPhotoCropMode); break;
                case DomainFieldType.CalmelioColorCorrection: set(enums, ctx.EditCalmelioColorCorrection); break;
                case DomainFieldType.ProductOrientation: set(enums, ctx.EditProductOrientation); break;
                case DomainFieldType.FlexyImageStretchMode: set(enums, ctx.EditFlexyImageStretchMode); break;
                case DomainFieldType.PMILabOutputProfileChannelMultiProductStrategy: set(enums, ctx.EditPMILabOutputProfileChannelMultiProductStrategy); break;
                case DomainFieldType.GadgetProductOrientation: set(enums, ctx.EditGadgetProductOrientation); break;
                case DomainFieldType.BackgroundColor: set(enums, ctx.EditBackgroundColor); break;
                case DomainFieldType.QuickBookThemeBackgroundMode: set(enums, ctx.EditQuickBookThemeBackgroundMode); break;
                case DomainFieldType.ImportEventPhotosStrategy: set(enums, ctx.EditImportEventPhotosStrategy); break;
                case DomainFieldType.FlexibleProductsMode: set(enums, ctx.EditFlexibleProductsMode); break;
                case DomainFieldType.MitsubishiCPUSBXPMPrintFinish: set(enums, ctx.EditMitsubishiCPUSBXPMPrintFinish); break;
                case DomainFieldType.OutputProfileChannelVerification: set(enums, ctx.EditOutputProfileChannelVerification); break;
                case DomainFieldType.ProductDesignMode: set(enums, ctx.EditProductDesignMode); break;
                case DomainFieldType.OrderableObjectVisibility: set(enums, ctx.EditOrderableObjectVisibility); break;
                case DomainFieldType.DuplexPrintingFlipMode: set(enums, ctx.EditDuplexPrintingFlipMode); break;
                case DomainFieldType.FitImageBehaviour: set(enums, ctx.EditFitImageBehaviour); break;
                case DomainFieldType.FillImageBehaviour: set(enums, ctx.EditFillImageBehaviour); break;
                case DomainFieldType.WiFiMode: set(enums, ctx.EditWiFiMode); break;
                case DomainFieldType.DiscReader: set(enums, ctx.EditDiscReader); break;
                case DomainFieldType.CardReader: set(enums, ctx.EditCardReader); break;
                case DomainFieldType.AutoRedEyeCorrectionMode: set(enums, ctx.EditAutoRedEyeCorrectionMode); break;
                case DomainFieldType.ProductNameUnitOfMeasure: set(enums, ctx.EditProductNameUnitOfMeasure); break;
                case DomainFieldType.PrintProductChangingMode: set(enums, ctx.EditPrintProductChangingMode); break;
                case DomainFieldType.PrintProductSelectionMode: set(enums, ctx.EditPrintProductSelectionMode); break;
                case DomainFieldType.IndexPrintImageLabel: set(enums, ctx.EditIndexPrintImageLabel); break;
                case DomainFieldType.IndexPrintMode: set(enums, ctx.EditIndexPrintMode); break;
                case DomainFieldType.AppRunMode: set(enums, ctx.EditAppRunMode); break;
                case DomainFieldType.ProductPriceMode: set(enums, ctx.EditProductPriceMode); break;
                case DomainFieldType.RetroPrintProductCuttingLinesMode: set(enums, ctx.EditRetroPrintProductCuttingLinesMode); break;
                case DomainFieldType.EventContactSheetProductFolderSelection: set(enums, ctx.EditEventContactSheetProductFolderSelection); break;
            }

            result.SetBinding(ContentProperty, valueBinding);
            result.SetBinding(PropertyButton.ValueProperty, converterBinding);
            return result;
        }
    }
}
