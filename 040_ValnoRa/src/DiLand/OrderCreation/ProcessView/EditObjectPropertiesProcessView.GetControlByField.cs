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
        /// a click opens the editor of the field type: a handler of abl, which holds the field's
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
            var ctx = new abl { gvh = this, field = field, result = result, header = header, name = name };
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
                    set(null, ctx.gzg); break;
                case DomainFieldType.Notes: case DomainFieldType.LongString: set(null, ctx.gzh); break;
                case DomainFieldType.LocalizableString: set(null, ctx.gzf); break;
                case DomainFieldType.Email: set(null, ctx.gzy); break;
                case DomainFieldType.Password: set(new MyPasswordConverter(), ctx.gzj); break;
                case DomainFieldType.PasswordWithConfirmation: set(new MyPasswordConverter(), ctx.gzk); break;
                case DomainFieldType.Boolean: set(new MyBooleanConverter(), ctx.gzx); break;
                case DomainFieldType.Integer: case DomainFieldType.ExportEventPhotoMaxSize: case DomainFieldType.MonthsPerPage: case DomainFieldType.EpsonSureControllerPaperWidth:
                    setBuilt(null, CreatePropertyButtonInputInteger(header, field, result, name)); break;
                case DomainFieldType.Double: set(new MyDoubleConverter(), ctx.gzs); break;
                case DomainFieldType.Money: set(new MyMoneyConverter(), ctx.gzm); break;
                case DomainFieldType.VatRate: set(new MyVatRateConverter(), ctx.gzt); break;
                case DomainFieldType.DateTime: set(null, ctx.gzz); break;
                case DomainFieldType.Time: setBuilt(null, CreatePropertyButtonInputTimeSpan(header, field, result, name)); break;
                case DomainFieldType.Color: set(new MyColorConverter(), ctx.gzq); break;
                case DomainFieldType.FontFamily: set(null, ctx.gwe); break;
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
                case DomainFieldType.ColorProfile: set(null, ctx.hab); break;
                case DomainFieldType.BackgroundImage: set(null, ctx.hac); break;
                case DomainFieldType.RepositoryMedia: set(new MyRepositoryMediaConverter(), ctx.haa); break;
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
                case DomainFieldType.PrintTicket: set(new MyActionConverter("Setup"), ctx.gzl); break;
                case DomainFieldType.FullReceiptPrinter: set(new MyActionConverter("Setup"), ctx.gza); break;
                case DomainFieldType.ReceiptPrinter: set(null, ctx.result_StringButtonClicked32); break;
                case DomainFieldType.PrinterName: set(null, ctx.result_StringButtonClicked30); break;
                case DomainFieldType.Country: set(null, ctx.result_StringButtonClicked31); break;
                case DomainFieldType.PrinterDriverFormat: set(null, ctx.result_StringButtonClicked10); break;
                case DomainFieldType.Burner: set(null, ctx.gzi); break;
                case DomainFieldType.StripeTerminalReaderId: set(null, ctx.gzr); break;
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
                case DomainFieldType.ANTSFNPv2_StationCode: set(null, ctx.gwy); break;
                case DomainFieldType.BarcodeType: set(null, ctx.gxa); break;
                case DomainFieldType.HPDesignJetPrinterName: set(null, ctx.gzn); break;
                case DomainFieldType.HPDesignJetPrintMode: set(null, ctx.gzo); break;
                case DomainFieldType.HPDesignJetMediaSource: set(null, ctx.gzp); break;
                case DomainFieldType.OutputProfileChannel: set(new MyOutputProfileChannelConverter(), ctx.gzu); break;
                case DomainFieldType.NullableOutputProfileChannel: set(new MyOutputProfileChannelConverter(), ctx.gzv); break;
                case DomainFieldType.AutoOutputProfileChannel: set(new MyAutoOutputProfileChannelConverter(), ctx.gzw); break;
                case DomainFieldType.Languages: set(new MyListAsStringConverter(), ctx.gzb); break;
                case DomainFieldType.PaperType: set(new MyMultiEnumValuesAsStringConverter(typeof(PaperType)), ctx.result_StringButtonClicked26); break;
                case DomainFieldType.ProductPaperType: set(enums, ctx.result_StringButtonClicked25); break;
                case DomainFieldType.AdditionalPrintProductPaperType: set(enums, ctx.result_StringButtonClicked27); break;
                case DomainFieldType.ProductPaperTypes: set(enums, ctx.result_StringButtonClicked28); break;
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
                case DomainFieldType.ItemHorizontalAlignment: set(enums, ctx.gwf); break;
                case DomainFieldType.ItemVerticalAlignment: set(enums, ctx.gwg); break;
                case DomainFieldType.GadgetProductPreviewMode: set(enums, ctx.gwh); break;
                case DomainFieldType.FoldedBookProductPageMode: set(enums, ctx.gwi); break;
                case DomainFieldType.QuickBookNumberOfPagesMode: set(enums, ctx.gwj); break;
                case DomainFieldType.YesNoOptional: set(enums, ctx.gwk); break;
                case DomainFieldType.ReceiptWindowsPrinterType: set(enums, ctx.gwl); break;
                case DomainFieldType.PhotoSortingStrategy: set(enums, ctx.gwm); break;
                case DomainFieldType.HarrierEndUserDetails: set(enums, ctx.gwn); break;
                case DomainFieldType.DisplaysVatAs: set(enums, ctx.gwo); break;
                case DomainFieldType.QuickBookStyle: set(enums, ctx.gwp); break;
                case DomainFieldType.KisNetworkConnectionType: set(enums, ctx.gwq); break;
                case DomainFieldType.Doc2PrintColor: set(enums, ctx.gwr); break;
                case DomainFieldType.Doc2PrintSimplexDuplex: set(enums, ctx.gws); break;
                case DomainFieldType.SolnovexOrderReleaseMode: set(enums, ctx.gwt); break;
                case DomainFieldType.DiLandWebOrderReleaseMode: set(enums, ctx.gwu); break;
                case DomainFieldType.SLServerUnlockModeSupportsCreditCardMode: set(enums, ctx.gwv); break;
                case DomainFieldType.FtpUploadProfileFileTransferMode: set(enums, ctx.gww); break;
                case DomainFieldType.GenericXmlDialect: set(enums, ctx.gwx); break;
                case DomainFieldType.ANTSService: set(enums, ctx.gwz); break;
                case DomainFieldType.ProductPriority: set(enums, ctx.gxb); break;
                case DomainFieldType.SpecialPresentationCategory: set(enums, ctx.gxc); break;
                case DomainFieldType.YesNo: set(enums, ctx.gxd); break;
                case DomainFieldType.PhotoAlbumPaperType: set(enums, ctx.gxe); break;
                case DomainFieldType.PartialMattePaperType: set(enums, ctx.gxf); break;
                case DomainFieldType.SendAndPrintModePhotoSource: set(enums, ctx.gxg); break;
                case DomainFieldType.IssuesOnPrintingPrintersBehavior: set(enums, ctx.gxh); break;
                case DomainFieldType.ShippingMethodType: set(enums, ctx.gxi); break;
                case DomainFieldType.AutoCorrectionLevel: set(enums, ctx.gxj); break;
                case DomainFieldType.KioskMode: set(enums, ctx.gxk); break;
                case DomainFieldType.PassportPhotoProductFaceType: set(enums, ctx.gxl); break;
                case DomainFieldType.ProductPriceVisualizationMode: set(enums, ctx.gxm); break;
                case DomainFieldType.ProductOutputProfileChannelMode: set(enums, ctx.gxn); break;
                case DomainFieldType.OutputProfileType: set(enums, ctx.gxo); break;
                case DomainFieldType.LowQualityFactor: set(enums, ctx.gxp); break;
                case DomainFieldType.OrderConfirmationMode: set(enums, ctx.gxq); break;
                case DomainFieldType.ExportEventPhotoCropMode: set(enums, ctx.gxr); break;
                case DomainFieldType.CalmelioColorCorrection: set(enums, ctx.gxs); break;
                case DomainFieldType.ProductOrientation: set(enums, ctx.gxt); break;
                case DomainFieldType.FlexyImageStretchMode: set(enums, ctx.result_StringButtonClicked1); break;
                case DomainFieldType.PMILabOutputProfileChannelMultiProductStrategy: set(enums, ctx.result_StringButtonClicked2); break;
                case DomainFieldType.GadgetProductOrientation: set(enums, ctx.result_StringButtonClicked3); break;
                case DomainFieldType.BackgroundColor: set(enums, ctx.result_StringButtonClicked4); break;
                case DomainFieldType.QuickBookThemeBackgroundMode: set(enums, ctx.result_StringButtonClicked5); break;
                case DomainFieldType.ImportEventPhotosStrategy: set(enums, ctx.result_StringButtonClicked6); break;
                case DomainFieldType.FlexibleProductsMode: set(enums, ctx.result_StringButtonClicked7); break;
                case DomainFieldType.MitsubishiCPUSBXPMPrintFinish: set(enums, ctx.result_StringButtonClicked8); break;
                case DomainFieldType.OutputProfileChannelVerification: set(enums, ctx.result_StringButtonClicked9); break;
                case DomainFieldType.ProductDesignMode: set(enums, ctx.result_StringButtonClicked11); break;
                case DomainFieldType.OrderableObjectVisibility: set(enums, ctx.result_StringButtonClicked12); break;
                case DomainFieldType.DuplexPrintingFlipMode: set(enums, ctx.result_StringButtonClicked13); break;
                case DomainFieldType.FitImageBehaviour: set(enums, ctx.result_StringButtonClicked14); break;
                case DomainFieldType.FillImageBehaviour: set(enums, ctx.result_StringButtonClicked15); break;
                case DomainFieldType.WiFiMode: set(enums, ctx.result_StringButtonClicked16); break;
                case DomainFieldType.DiscReader: set(enums, ctx.result_StringButtonClicked17); break;
                case DomainFieldType.CardReader: set(enums, ctx.result_StringButtonClicked18); break;
                case DomainFieldType.AutoRedEyeCorrectionMode: set(enums, ctx.result_StringButtonClicked19); break;
                case DomainFieldType.ProductNameUnitOfMeasure: set(enums, ctx.result_StringButtonClicked20); break;
                case DomainFieldType.PrintProductChangingMode: set(enums, ctx.result_StringButtonClicked21); break;
                case DomainFieldType.PrintProductSelectionMode: set(enums, ctx.result_StringButtonClicked22); break;
                case DomainFieldType.IndexPrintImageLabel: set(enums, ctx.result_StringButtonClicked23); break;
                case DomainFieldType.IndexPrintMode: set(enums, ctx.result_StringButtonClicked24); break;
                case DomainFieldType.AppRunMode: set(enums, ctx.result_StringButtonClicked29); break;
                case DomainFieldType.ProductPriceMode: set(enums, ctx.gzc); break;
                case DomainFieldType.RetroPrintProductCuttingLinesMode: set(enums, ctx.gzd); break;
                case DomainFieldType.EventContactSheetProductFolderSelection: set(enums, ctx.gze); break;
            }

            result.SetBinding(ContentProperty, valueBinding);
            result.SetBinding(PropertyButton.ValueProperty, converterBinding);
            return result;
        }
    }
}
