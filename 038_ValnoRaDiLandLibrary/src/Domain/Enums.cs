/*
 * Defines the library's domain value sets as enums, each member given an explicit integer, so code
 * that stores, casts or compares the number gets the same member whatever order the members are
 * listed in. Many members carry a StringValue attribute. Its string is either a key in the
 * S_Config_ or S_Texts_ form or literal text such as FTP, GDI+ or Standard-1, and members without
 * it have no attached string. Several enums reuse the same member names or attribute strings under
 * different numbers, so converting one enum to another must go by name, not by integer. Where no
 * member is 0, a default or zeroed value holds an unnamed number.
 */
using System;
using DevExpress.Xpo;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.IO;
using System.Xml.Serialization;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// SinglePage is 0, so a new field or default(FoldedBookProductPageMode) starts as SinglePage.
    /// </summary>
    public enum FoldedBookProductPageMode
    {
        [StringValue("S_Config_FoldedBookProductPageMode_SinglePage")]
        SinglePage = 0,
        [StringValue("S_Config_FoldedBookProductPageMode_DoublePageV")]
        DoublePageV = 1,
        [StringValue("S_Config_FoldedBookProductPageMode_DoublePageW")]
        DoublePageW = 2
    }

    /// <summary>
    /// Ftp is 0 and therefore the default. The attribute strings here are literal protocol labels,
    /// not S_ keys.
    /// </summary>
    public enum FtpUploadProfileFileTransferMode
    {
        [StringValue("FTP")]
        Ftp = 0,
        [StringValue("FTP/SSL implicit")]
        FtpSslImplicit = 1,
        [StringValue("FTP/SSL explicit")]
        FtpSslExplicit = 2,
        [StringValue("SFTP")]
        Sftp = 3
    }

    /// <summary>
    /// Horizontally and Vertically reuse the S_Config_ProductOrientation_ strings of
    /// ProductOrientation but are numbered 1 and 2 here against 0 and 1 there. For example,
    /// GadgetProductOrientation.Horizontally (1) cast to ProductOrientation gives Vertically. Free
    /// is 0 and is the default.
    /// </summary>
    public enum GadgetProductOrientation
    {
        [StringValue("S_Config_GadgetProductOrientation_Free")]
        Free = 0, 
        [StringValue("S_Config_ProductOrientation_Horizontally")]
        Horizontally = 1, 
        [StringValue("S_Config_ProductOrientation_Vertically")]
        Vertically = 2
    }

    public enum GadgetProductPageType
    {
        Edit = 0, 
        Print = 1
    }

    /// <summary>
    /// WithOne2DView is 0, so a default value selects the single 2D preview.
    /// </summary>
    public enum GadgetProductPreviewMode
    {
        [StringValue("S_Config_GadgetProductPreviewMode_WithOne2DView")]
        WithOne2DView = 0, 
        [StringValue("S_Config_GadgetProductPreviewMode_WithStatic3DViews")]
        WithStatic3DViews = 1,
        [StringValue("S_Config_GadgetProductPreviewMode_Full3DModel")]
        Full3DModel = 2
    }

    /// <summary>
    /// The display text does not match the member name; Qualanex shows as the second standard.
    /// </summary>
    public enum GenericXmlDialect
    {
        [StringValue("Standard-1")]
        Standard = 0,
        [StringValue("Standard-2")]
        Qualanex = 1
    }

    /// <summary>
    /// Background, Foreground, Clipart and Mask also appear in PageImageSource under different
    /// numbers (0, 1, 2, 3 here against 1, 3, 4, 5 there), so GraphicType.Foreground (1) cast to
    /// PageImageSource becomes Background.
    /// </summary>
    public enum GraphicType
    {
        Background = 0, Foreground = 1, Clipart = 2, Mask = 3
    }

    public enum HarrierEndUserDetails
    {
        [StringValue("Full Address")]
        FullAddress = 0,
        [StringValue("First Name + Last Name")]
        FirstNameAndLastName = 1
    }

    /// <summary>
    /// None sits at 4 among the methods rather than at 0, so a zeroed or default value is
    /// PayInTheShop, not None. Any new member must take an unused number so that stored integers
    /// keep their meaning.
    /// </summary>
    public enum HomePaymentMethod
    {
        PayInTheShop = 0,
        PayPal = 1,
        Invoice = 2,
        CashByDelivery = 3,
        None = 4,
        PayNl = 5,
        CheckoutFi = 6,
        Stripe = 7,
        PaysonAB = 8,
        CreditCard = 9
    }

    /// <summary>
    /// Numbering starts at 1 and no member is 0, so default(InTouchEventType) or a zeroed field is
    /// not a named member and Enum.IsDefined returns false for it. The warnings (8, 9) are numbered
    /// apart from the matching errors (1, 2).
    /// </summary>
    public enum InTouchEventType
    {
        SoftwareError = 1,
        HardwareError = 2,
        CommandReceived = 3,
        CommandExecuted = 4,
        Order = 5,
        StartKioskSoftware = 6,
        KillKioskSoftware = 7,
        SoftwareWarning = 8,
        HardwareWarning = 9,
        OrderAborted = 10,
        KioskCreation = 11
    }

    /// <summary>
    /// None is 0, so a default value selects None.
    /// </summary>
    public enum IndexPrintImageLabel
    {
        [StringValue("S_Config_IndexPrintImageLabel_None")]
        None = 0,
        [StringValue("S_Config_IndexPrintImageLabel_Progressive")]
        Progressive = 1, 
        [StringValue("S_Config_IndexPrintImageLabel_FileName")]
        FileName = 2
    }
    
    public enum IndexPrintMode
    {
        [StringValue("S_Config_IndexPrintMode_OnSameProduct")]
        OnSameProduct = 0, 
        [StringValue("S_Config_IndexPrintMode_OnFixedProduct")]
        OnFixedProduct = 1
    }

    /// <summary>
    /// Center is 0 rather than Left, so an unset horizontal alignment is Center.
    /// </summary>
    public enum ItemHorizontalAlignment
    {
        [StringValue("S_Texts_Center")]
        Center = 0, 
        [StringValue("S_Texts_Left")]
        Left = 1, 
        [StringValue("S_Texts_Right")]
        Right = 2
    }

    /// <summary>
    /// Center is 0 here too, so an unset vertical alignment is Center rather than Top.
    /// </summary>
    public enum ItemVerticalAlignment
    {
        [StringValue("S_Texts_Center")]
        Center = 0, 
        [StringValue("S_Texts_Top")]
        Top = 1, 
        [StringValue("S_Texts_Bottom")]
        Bottom = 2
    }

    /// <summary>
    /// The attribute strings repeat the member names exactly.
    /// </summary>
    public enum AlvovexCutterType
    {
        [StringValue("IDP")]
        IDP = 0, 
        [StringValue("RTAI")]
        RTAI = 1
    }

    /// <summary>
    /// Fine is 0, so the default is Fine rather than Auto. No member has an attribute string.
    /// </summary>
    public enum MitsubishiCPUSBXPMPrintFinish
    {
        Fine = 0,
        Auto = 1,
        UltraFine = 2
    }

    /// <summary>
    /// Starts at 1 with no 0 member, so a default value is unnamed. FlexyBookPage is 1 both here
    /// and in DalvoVikLayoutType, but the other shared names differ (CanvasPage 3 vs 8, GiftPage 4
    /// vs 9, GreetingPage 5 vs 10). Only FlexyBookPage therefore survives an integer cast between
    /// the two enums.
    /// </summary>
    public enum DalvoVikBackgroundType
    {
        FlexyBookPage = 1, 
        FlexyBookCover = 2, 
        CanvasPage = 3, 
        GiftPage = 4,
        GreetingPage = 5
    }

    /// <summary>
    /// Starts at 1, so 0 is unnamed. These members are 1 and 2, while DalvoVikLayoutType numbers
    /// Calendar_Style1 and Calendar_Style2 as 20 and 21, so an integer cast between the two does
    /// not line up.
    /// </summary>
    public enum DalvoVikCalendarStyleType
    {
        StyleType_1_Month = 1,
        StyleType_12_Months = 2
    }

    /// <summary>
    /// The numbers have gaps (2, 16 to 19 and 22 to 29 are unused) and there is no 0. Counting from
    /// the lowest to the highest number therefore hits unnamed values, while Enum.GetValues returns
    /// only the named members.
    /// </summary>
    public enum DalvoVikLayoutType
    {
        FlexyBookPage = 1, 
        FlexyBookCoverAlettaSx = 3, 
        FlexyBookCoverBack = 4, 
        FlexyBookCoverBandina = 5, 
        FlexyBookCoverFront = 6, 
        FlexyBookCoverAlettaDx = 7, 
        CanvasPage = 8, 
        GiftPage = 9, 
        GreetingPage = 10, 
        Calendar_1_month = 11, 
        Calendar_12_months = 12, 
        Calendar_6_months = 13, 
        Calendar_Images = 14, 
        Calendar_Cover = 15, 
        Calendar_Style1 = 20, 
        Calendar_Style2 = 21, 
        Automatic = 30
    }

    /// <summary>
    /// Starts at 1, so the 0 held by a default value is not a named ratio.
    /// </summary>
    public enum DalvoVikRatio
    {
        Square = 1, 
        Horizontal = 2, 
        Vertical = 3, 
        GiftFisso = 4
    }

    public enum LanrenexZeroConfigurationStatus
    {
        Unverified = 0, Imported = 1, DoNotImported = 2
    }

    /// <summary>
    /// Created has no attribute string, while every later member carries an Italian label. The
    /// numbers 0 to 6 are contiguous and run in the listed order.
    /// </summary>
    public enum OrderEnvelopeStatus
    {
        Created = 0,
        [StringValue("in coda")]
        Queued = 1,
        [StringValue("in processo")]
        Processing = 2,
        [StringValue("in processato")]
        Processed = 3,
        [StringValue("in errore")]
        Error = 4,
        [StringValue("pronto")]
        Deliverable = 5,
        [StringValue("consegnato")]
        Delivered = 6
    }

    /// <summary>
    /// Normal and Ticket share their numbers (0 and 1) with OrderPageSpecialType, but from 2 on the
    /// two enums diverge. For example, ArchiveOnUsb (2) cast to OrderPageSpecialType becomes
    /// PhotoPassportValidation.
    /// </summary>
    public enum OrderLineSpecialType
    {
        Normal = 0,
        Ticket = 1,
        ArchiveOnUsb = 2,
        ArchiveOnDisc = 3,
        ArchivePassportPhotosOnUsb = 4,
        SendPassportPhotosViaEmail = 5,
        ANTS = 6,
        IndexPrint = 7,
        UKePassport = 8,
        PaymentChange = 9
    }

    /// <summary>
    /// Values run contiguously from 0 to 6 with Trashed last, and no member has an attribute
    /// string.
    /// </summary>
    public enum OrderLineStatus
    {
        Created = 0,
        Pending = 1,
        ReadyToProcess = 2,
        Processing = 3,
        Paused = 4,
        Processed = 5,
        Trashed = 6
    }

    public enum OrderPageSpecialType
    {
        Normal = 0,
        Ticket = 1,
        PhotoPassportValidation = 2,
        AdvertisingPrint = 3
    }

    /// <summary>
    /// The numbers rise with the amount paid, from NotPaid at 0 to TotallyPaid at 2, and NotPaid is
    /// the default.
    /// </summary>
    public enum OrderPaymentStatus
    {
        [StringValue("S_Config_OrderPaymentStatus_NotPaid")]
        NotPaid = 0, 
        [StringValue("S_Config_OrderPaymentStatus_PartiallyPaid")]
        PartiallyPaid = 1, 
        [StringValue("S_Config_OrderPaymentStatus_TotallyPaid")]
        TotallyPaid = 2
    }

    public enum OrderSource
    {
        Local = 0, DiLand = 1, SelvaLor = 2
    }

    /// <summary>
    /// The numbers do not follow the names as a sequence of states. Trashed is 3, yet InProgress,
    /// Pending and Edited take 4 to 6, so a numeric test such as status &gt;= Completed also
    /// matches Trashed, InProgress, Pending and Edited.
    /// </summary>
    public enum OrderStatus
    {
        Created = 0,
        Draft = 1,
        Completed = 2,
        Trashed = 3,
        InProgress = 4,
        Pending = 5,
        Edited = 6,
    }

    public enum OrderableObjectVisibility
    {
        [StringValue("S_Config_OrderableObjectVisibility_Visible")]
        Visible = 0, 
        [StringValue("S_Config_OrderableObjectVisibility_Hidden")]
        Hidden = 1
    }

    public enum OutputProfileChannelVerification
    {
        [StringValue("S_Config_OutputProfileChannelVerification_OnlyAvailableChannels")]
        OnlyAvailableChannels = 0, 
        [StringValue("S_Config_OutputProfileChannelVerification_AllSupportedChannels")]
        AllSupportedChannels = 1
    }

    /// <summary>
    /// NonValid's attribute string is the literal member name rather than an S_Config_ key. Paper,
    /// at 5, has no attribute string at all, which makes it the only member here without attached
    /// text.
    /// </summary>
    public enum OutputProfileType
    {
        [StringValue("S_Config_OutputProfileType_LocalPrinter")]
        LocalPrinter = 0, 
        [StringValue("S_Config_OutputProfileType_Minilab")]
        Minilab = 1,
        [StringValue("S_Config_OutputProfileType_Lab")]
        Lab = 2,
        [StringValue("S_Config_OutputProfileType_Generic")]
        Generic = 3,
        [StringValue("NonValid")]
        NonValid = 4,
        Paper = 5
    }

    public enum PMILabOutputProfileChannelMultiProductStrategy
    {
        [StringValue("Default")]
        Default = 0,
        [StringValue("Single")]
        Single = 1,
        [StringValue("SilverHalide")]
        SilverHalide = 2,
        [StringValue("Canvas")]
        Canvas = 3,
        [StringValue("Gift")]
        Gift = 4
    }

    /// <summary>
    /// Default is 0, so an unset source is Default rather than any named graphic kind. The members
    /// run contiguously from 0 to 10.
    /// </summary>
    public enum PageImageSource
    {
        Default = 0, Background = 1, Frame = 2, Foreground = 3, Clipart = 4, Mask = 5, Text = 6, SpecialGraphic = 7, EasyPrint = 8, RepositoryImage = 9,
        File = 10
    }

    public enum PageImagesFillType
    {
        Auto = 0,
        Empty = 1
    }

    /// <summary>
    /// Members run contiguously from 0 to 6, and Perfo1, Perfo2 and Perfo3 take 2, 3 and 4.
    /// </summary>
    public enum PaperMediaType
    {
        [StringValue("S_Config_PaperMediaType_Normal")]
        Normal = 0, 
        [StringValue("S_Config_PaperMediaType_Metallic")]
        Metallic = 1, 
        [StringValue("S_Config_PaperMediaType_Perfo1")]
        Perfo1 = 2, 
        [StringValue("S_Config_PaperMediaType_Perfo2")]
        Perfo2 = 3, 
        [StringValue("S_Config_PaperMediaType_Perfo3")]
        Perfo3 = 4, 
        [StringValue("S_Config_PaperMediaType_Sticker")]
        Sticker = 5, 
        [StringValue("S_Config_PaperMediaType_SuperMatte")]
        SuperMatte = 6
    }

    /// <summary>
    /// Members 1 to 14 match ProductPaperType in number, name and attribute string, so an integer
    /// cast between the two keeps 1 to 14 intact. Only 0 differs: it is Undefined here and Manual
    /// there.
    /// </summary>
    public enum PaperType
    {
        [StringValue("")]
        Undefined = 0,
        [StringValue("S_Texts_Glossy")]
        Glossy = 1, 
        [StringValue("S_Texts_Matte")]
        Matte = 2, 
        [StringValue("S_Texts_Luster")]
        Luster = 3, 
        [StringValue("S_Texts_Silk")]
        Silk = 4, 
        [StringValue("S_Texts_FineArtMatte")]
        FineArtMatte = 5, 
        [StringValue("S_Texts_Adhesive")]
        Adhesive = 6, 
        [StringValue("S_Texts_Metallic")]
        Metallic = 7, 
        [StringValue("S_Texts_FineMatte")]
        FineMatte = 8, 
        [StringValue("S_Texts_Velvet")]
        Velvet = 9, 
        [StringValue("S_Texts_ProSGlossy")]
        ProSGlossy = 10, 
        [StringValue("S_Texts_ProSLuster")]
        ProSLuster = 11, 
        [StringValue("S_Texts_ArtMatte")]
        ArtMatte = 12, 
        [StringValue("S_Texts_Pearl")]
        Pearl = 13, 
        [StringValue("S_Texts_CardStock")]
        CardStock = 14
    }

    /// <summary>
    /// Shares S_Texts_ strings with PaperType but not its numbers. Matte is 1 here and 2 there,
    /// FineMatte is 2 against 8, and only Luster is 3 in both. So PartialMattePaperType.Matte (1)
    /// cast to PaperType yields Glossy. Disabled is 0 and the default.
    /// </summary>
    public enum PartialMattePaperType
    {
        [StringValue("S_Config_PartialMattePaperType_Disabled")]
        Disabled = 0, 
        [StringValue("S_Texts_Matte")]
        Matte = 1, 
        [StringValue("S_Texts_FineMatte")]
        FineMatte = 2, 
        [StringValue("S_Texts_Luster")]
        Luster = 3
    }

    public enum PassportPhotoProductFaceType
    {
        [StringValue("S_Config_PassportPhotoProductFaceType_Oval")]
        Oval = 0,
        [StringValue("S_Config_PassportPhotoProductFaceType_Rectangle")]
        Rectangle = 1,
        [StringValue("S_Config_PassportPhotoProductFaceType_Lines")]
        Lines = 2
    }

    /// <summary>
    /// Glossy and Matte are 0 and 1 here but 1 and 2 in PaperType, and the attribute strings are
    /// literal Italian labels, not S_ keys.
    /// </summary>
    public enum PhotoAlbumPaperType
    {
        [StringValue("Lucida HD")]
        Glossy = 0,
        [StringValue("Opaca")]
        Matte = 1
    }

    /// <summary>
    /// After Default at 0, each sort key has an ascending member followed by its descending twin:
    /// Name 1 and NameDesc 2, DateTaken 3 and DateTakenDesc 4.
    /// </summary>
    public enum PhotoSortingStrategy
    {
        [StringValue("S_Texts_Default")]
        Default = 0, 
        [StringValue("S_Buttons_SortByName")]
        Name = 1, 
        [StringValue("S_Buttons_SortByNameDesc")]
        NameDesc = 2, 
        [StringValue("S_Buttons_SortByDateTaken")]
        DateTaken = 3, 
        [StringValue("S_Buttons_SortByDateTakenDesc")]
        DateTakenDesc = 4
    }

    public enum PhotoSource
    {
        EndUserPhotos = 0,
        EventsPhotos = 1,
        PhotosFromHome = 2
    }

    public enum CalmelioColorCorrection
    {
        [StringValue("S_Config_CalmelioColorCorrection_Normal")]
        Normal = 0, 
        [StringValue("S_Config_CalmelioColorCorrection_ProfWithCorrection")]
        ProfWithCorrection = 1, 
        [StringValue("S_Config_CalmelioColorCorrection_ProfWithoutCorrection")]
        ProfWithoutCorrection = 2
    }

    /// <summary>
    /// Ready is 0, so a default or zeroed status reads as Ready. Warning (5) and Preparation (6)
    /// come after Offline rather than next to Error.
    /// </summary>
    public enum PrinterQueuePrinterStatus
    {
        Ready = 0, 
        Error = 1, 
        Printing = 2, 
        Paused = 3, 
        Offline = 4, 
        Warning = 5, 
        Preparation = 6
    }

    public enum ProductCreationMode
    {
        Photo = 0, 
        Composition = 1
    }

    public enum ProductDesignMode
    {
        [StringValue("S_Config_ProductDesignMode_Simple")]
        Simple = 0, 
        [StringValue("S_Config_ProductDesignMode_Creative")]
        Creative = 1,
        [StringValue("S_Config_ProductDesignMode_Builder")]
        Builder = 2
    }

    /// <summary>
    /// PrintOrFrame is 0 and the default, and neither member has an attribute string.
    /// </summary>
    public enum ProductFlexyLayoutMode
    {
        PrintOrFrame = 0, 
        DalvoVikFlexy = 1
    }

    public enum ProductOrientation
    {
        [StringValue("S_Config_ProductOrientation_Horizontally")]
        Horizontally = 0, 
        [StringValue("S_Config_ProductOrientation_Vertically")]
        Vertically = 1
    }

    public enum ProductOutputProfileChannelMode
    {
        [StringValue("S_Config_ProductOutputProfileChannelMode_Fixed")]
        Fixed = 0, 
        [StringValue("S_Config_ProductOutputProfileChannelMode_Auto")]
        Auto = 1
    }

    /// <summary>
    /// Manual takes 0 where PaperType has Undefined, and 1 to 14 mirror PaperType. A member added
    /// to one enum at 15 has to appear at 15 in the other for integer casts to stay aligned.
    /// </summary>
    public enum ProductPaperType
    {
        [StringValue("S_Config_ProductPaperType_Manual")]
        Manual = 0, 
        [StringValue("S_Texts_Glossy")]
        Glossy = 1, 
        [StringValue("S_Texts_Matte")]
        Matte = 2, 
        [StringValue("S_Texts_Luster")]
        Luster = 3, 
        [StringValue("S_Texts_Silk")]
        Silk = 4, 
        [StringValue("S_Texts_FineArtMatte")]
        FineArtMatte = 5, 
        [StringValue("S_Texts_Adhesive")]
        Adhesive = 6, 
        [StringValue("S_Texts_Metallic")]
        Metallic = 7, 
        [StringValue("S_Texts_FineMatte")]
        FineMatte = 8, 
        [StringValue("S_Texts_Velvet")]
        Velvet = 9, 
        [StringValue("S_Texts_ProSGlossy")]
        ProSGlossy = 10, 
        [StringValue("S_Texts_ProSLuster")]
        ProSLuster = 11, 
        [StringValue("S_Texts_ArtMatte")]
        ArtMatte = 12, 
        [StringValue("S_Texts_Pearl")]
        Pearl = 13, 
        [StringValue("S_Texts_CardStock")]
        CardStock = 14
    }

    public enum ProductPriceMode
    {
        [StringValue("S_Config_ProductPriceMode_Replace")]
        Replace = 0, 
        [StringValue("S_Config_ProductPriceMode_Add")]
        Add = 1
    }

    public enum ProductPriceSource
    {
        Local = 0, Server = 1, ServerAndLocal = 2
    }

    /// <summary>
    /// PerOrderLineQuantity is 0 and the default, and no member has an attribute string.
    /// </summary>
    public enum ProductPriceType
    {
        PerOrderLineQuantity = 0, 
        PerPageQuantity = 1, 
        PerImageQuantity = 2
    }

    /// <summary>
    /// Default (0) and None (1) are distinct members, so a zeroed value is Default, not None.
    /// </summary>
    public enum ProductPriceVisualizationMode
    {
        [StringValue("S_Config_ProductPriceVisualizationMode_Default")]
        Default = 0, 
        [StringValue("S_Config_ProductPriceVisualizationMode_None")]
        None = 1, 
        [StringValue("S_Config_ProductPriceVisualizationMode_MinPrice")]
        MinPrice = 2, 
        [StringValue("S_Config_ProductPriceVisualizationMode_MaxPrice")]
        MaxPrice = 3, 
        [StringValue("S_Config_ProductPriceVisualizationMode_FirstPrice")]
        FirstPrice = 4, 
        [StringValue("S_Config_ProductPriceVisualizationMode_AllPrices")]
        AllPrices = 5
    }

    /// <summary>
    /// Delayed has the largest number, 3, so ordering by integer puts Delayed after High. Normal is
    /// 0 and the default.
    /// </summary>
    public enum ProductPriority
    {
        [StringValue("S_Config_ProductPriority_Normal")]
        Normal = 0, 
        [StringValue("S_Config_ProductPriority_AboveNormal")]
        AboveNormal = 1, 
        [StringValue("S_Config_ProductPriority_High")]
        High = 2, 
        [StringValue("S_Config_ProductPriority_Delayed")]
        Delayed = 3
    }

    public enum QuickBookNumberOfPagesMode
    {
        [StringValue("S_Config_QuickBookNumberOfPagesMode_ChoosenByTheUser")]
        ChoosenByTheUser = 0, 
        [StringValue("S_Config_QuickBookNumberOfPagesMode_Auto")]
        Auto = 1
    }

    /// <summary>
    /// Creative is 0 here, but Simple is 0 in ProductDesignMode, so an integer cast swaps them:
    /// QuickBookStyle.Creative (0) becomes ProductDesignMode.Simple.
    /// </summary>
    public enum QuickBookStyle
    {
        [StringValue("S_Config_QuickBookStyle_Creative")]
        Creative = 0, 
        [StringValue("S_Config_QuickBookStyle_Simple")]
        Simple = 1,
        [StringValue("S_Config_QuickBookStyle_BigFormatQuickLayout")]
        BigFormatQuickLayout = 2,
        [StringValue("S_Config_QuickBookStyle_MyCalendar")]
        MyCalendar = 3
    }

    public enum QuickBookThemeBackgroundMode
    {
        [StringValue("S_Config_QuickBookThemeBackgroundMode_UseOneBackground")]
        UseOneBackground = 0, 
        [StringValue("S_Config_QuickBookThemeBackgroundMode_UseAllBackgrounds")]
        UseAllBackgrounds = 1
    }

    /// <summary>
    /// Auto is 0 and the default. The attribute strings are literal labels such as XAML and GDI+.
    /// </summary>
    public enum ReceiptWindowsPrinterType
    {
        [StringValue("Auto")]
        Auto = 0,
        [StringValue("XAML")]
        Xaml = 1,
        [StringValue("GDI+")]
        GdiPlus = 2,
        [StringValue("Rtf")]
        Rtf = 3
    }

    public enum RetroPrintProductCuttingLinesMode
    {
        [StringValue("S_Config_RetroPrintProductCuttingLinesMode_Complete")]
        Complete = 0, 
        [StringValue("S_Config_RetroPrintProductCuttingLinesMode_DividersOnly")]
        DividersOnly = 1, 
        [StringValue("S_Config_RetroPrintProductCuttingLinesMode_None")]
        None = 2
    }

    /// <summary>
    /// Free, Landscape and Portrait are 0, 1 and 2, which lines them up numerically with
    /// GadgetProductOrientation's Free, Horizontally and Vertically. This enum has no attribute
    /// strings.
    /// </summary>
    public enum SLProductOrientation
    {
        Free = 0,
        Landscape = 1,
        Portrait = 2
    }

    /// <summary>
    /// Undefined is 0, so a shipping method that was never set reads as Undefined rather than
    /// StorePickup.
    /// </summary>
    public enum ShippingMethodType
    {
        [StringValue("S_Texts_Undefined")]
        Undefined = 0, 
        [StringValue("S_Config_ShippingMethodType_StorePickup")]
        StorePickup = 1, 
        [StringValue("S_Config_ShippingMethodType_ShipToCustomer")]
        ShipToCustomer = 2
    }
}
