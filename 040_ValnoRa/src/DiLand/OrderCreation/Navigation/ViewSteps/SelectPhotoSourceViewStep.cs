/*
 * Builds the photo-source buttons a kiosk customer chooses from while creating an order, then
 * turns the chosen button into the order's photo source. AddOptions runs a long precedence chain
 * over kiosk flavours, kiosk modes and settings. Most branches add their options through the
 * supplied callback and then return, so the first matching branch decides the screen. An option is
 * either a leaf carrying a PhotoSource or a parent whose Children hold more choices. Private
 * helpers build the shared phone, memory-card, social-network and folder groups. SelectOption
 * stores the picked source in the navigator's view state and order, then starts that source's
 * preload task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.IO;
using Org.Mentalis.Files;
using PhotoSource = ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources.PhotoSource;
using DomainPhotoSource = ValnoRa.DiLand.Library.Domain.PhotoSource;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    /// <summary>
    /// Each AddOptions call reads settings, drives and folders afresh and keeps no list between
    /// calls, so the buttons reflect the state at that moment. The only instance state is the
    /// removable-devices flag set at construction.
    /// </summary>
    internal class SelectPhotoSourceViewStep : SelectOptionViewStep {
        /// <summary>
        /// When true, it applies only in the non-IsKis part of the final fallback branch of
        /// AddOptions. There it keeps the buttons added before its check (memory cards, USB, disc
        /// and, in one case, online transfer) plus the folders, and drops network, phone, scanner,
        /// e-mail and social sources. No other branch reads it.
        /// </summary>
        private readonly bool showsOnlyRemovableDevices;

        /// <summary>
        /// The default of false gives the full list. The title is a key in the same S_ form that
        /// the code elsewhere passes to LocManager.GetString, not display text.
        /// </summary>
        public SelectPhotoSourceViewStep(bool showsOnlyRemovableDevices = false) {
            Title = "S_Views_SelectPhotoSource_Title";
            this.showsOnlyRemovableDevices = showsOnlyRemovableDevices;
        }

        /// <summary>
        /// Evaluated on every read, and it touches the file system each time. The local events
        /// cache must exist and hold at least one subfolder, and the events directory must be a
        /// network path or exist locally. For example, an events directory on a network share
        /// passes without an existence check, while an empty cache folder hides the button. A null
        /// from either lookup yields false before any member of it is read, because &amp;&amp;
        /// short-circuits.
        /// </summary>
        private bool ShowsEventsPhotoSource {
            get {
                DirectoryInfoEx eventsDirectory = DiLandApp.Core.GetEventsDirectory();
                DirectoryInfoEx localEventsCacheDirectory = DiLandApp.Core.FileSystemEntries.LocalEventsCacheDirectory;
                return eventsDirectory != null &&
                    localEventsCacheDirectory != null &&
                    localEventsCacheDirectory.Exists &&
                    localEventsCacheDirectory.GetDirectories("*").Count > 0 &&
                    (eventsDirectory.IsNetworkDirectory || eventsDirectory.Exists);
            }
        }

        private bool ShowsFunEventsPhotoSource {
            get {
                return false;
            }
        }

        private bool ShowsSocialNetworksPhotoSource {
            get {
                return DiLandApp.Core.Settings.SocialNetworksEnabled;
            }
        }

        private bool SupportsBluetooth {
            get {
                return DiLandApp.Core.Settings.BluetoothEnabled;
            }
        }

        public override bool AlviVikDisplayOptionsAsText() {
            return false;
        }

        /// <summary>
        /// The step number and description are written after the base call, so these are the values
        /// left in the view state once PassThrough returns. The description is a key string, not
        /// display text.
        /// </summary>
        public override void PassThrough() {
            base.PassThrough();

            ViewNavigator.ViewState.StepNumber = 2;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_selezioneSorgente";
        }

        /// <summary>
        /// Options reach the caller only through the add callback. The early branches (Welsalio
        /// no-image, museum user id, simplified list, AlviVik, no-image request, Galvorio,
        /// Welsalio, document printing, Wind) end with return. The Photokina check may fall through
        /// instead. Everything after the Wind branch sits in one if/else-if chain, so exactly one
        /// of its arms runs.
        /// </summary>
        protected override void AddOptions(Action<Option> add) {
            OrderViewState orderViewState = ViewNavigator.ViewState;

            // On Welsalio kiosks these early exits come before every other rule. Only a single
            // no-image button is offered, and the customer skips choosing a source. When photos
            // are being added, they do not apply.
            if (DiLandApp.Core.SystemSettings.IsWelsalio && !orderViewState.IsAddingPhotos) {
                // GALVORIO: solo testo, niente foto e prodotto accetta n foto
                if (orderViewState.GalvorioOrderType == GalvorioOrderType.TextOnly &&
                    orderViewState.Product != null &&
                    orderViewState.Product.SupportsNoImage) {
                    add(new Option("SelectNoImagePhotoSourceButtonStyle", new NoImagePhotoSource(DiLandApp.Core.FileSystemEntries.NoImageDirectory.FullName)));
                    return;
                }

                // nessuna scelta per il prodotto
                if (orderViewState.Product != null && orderViewState.Product.HasObjectTag("SkipPhotoSource")) {
                    // The product tag forces the same single no-image button even when the product
                    // does not declare SupportsNoImage, because this check does not look at that
                    // property.
                    add(new Option("SelectNoImagePhotoSourceButtonStyle", new NoImagePhotoSource(DiLandApp.Core.FileSystemEntries.NoImageDirectory.FullName)));
                    return;
                }
            }

            // In museum mode, a customer who already has an extended user id gets only the museum
            // QR-code source. Without an id, museum mode goes on to the simplified list below,
            // where both the QR-code and the user-id sources can be offered.
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Museum && StringUtils.HasContent(orderViewState.MuseumModeExtendedUserId)) {
                add(new Option("MuseumModeQRCodePhotoSourceButtonStyle", new MuseumModeQRCodePhotoSource()));
                return;
            }

            bool showSimplifiedPhotoSources = true;
            // The list of simplified sources is chosen by precedence: the general setting first,
            // then the event-kiosk or museum-kiosk setting, then the BramerenLab setting last of
            // all. Whichever assignment runs last wins.
            string eventModeAvailableSimplifiedPhotoSources = DiLandApp.Core.Settings.SimplifiedPhotoSources;
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Event) {
                eventModeAvailableSimplifiedPhotoSources = DiLandApp.Core.Settings.EventModeSimplifiedPhotoSources;
            }
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Museum) {
                eventModeAvailableSimplifiedPhotoSources = DiLandApp.Core.Settings.MuseumModeSimplifiedPhotoSources;
            }
            if (DiLandApp.Core.SystemSettings.IsBramerenLab) {
                eventModeAvailableSimplifiedPhotoSources = DiLandApp.Core.Settings.BramerenLabSimplifiedPhotoSources;
            }
            // Only whether the chosen setting string has content decides this branch. When it has
            // none, the per-flavour branches further down build the list instead.
            if (showSimplifiedPhotoSources && StringUtils.HasContent(eventModeAvailableSimplifiedPhotoSources)) {
                // Each entry is a factory rather than a built Option, so only the sources named in
                // the setting are ever constructed. Keys are the ids the setting may list, and a
                // later assignment to the same key replaces the earlier factory.
                Dictionary<string, Func<Option>> availablePhotoSources = new Dictionary<string, Func<Option>>();
                if (DiLandApp.Core.Settings.KioskMode == KioskMode.Museum) {
                    availablePhotoSources["MuseumModeQRCode"] = () => new Option("MuseumModeQRCodePhotoSourceButtonStyle", new MuseumModeQRCodePhotoSource());
                    availablePhotoSources["MuseumModeUserId"] = () => new Option("MuseumModeUserIdPhotoSourceButtonStyle", new MuseumModeUserIdPhotoSource());
                }
                // NoImage is registered only when a product exists and supports no image, so
                // listing it in the setting has no effect otherwise.
                if (orderViewState.Product != null && orderViewState.Product.SupportsNoImage) {
                    availablePhotoSources["NoImage"] = () => new Option("SelectNoImagePhotoSourceButtonStyle", new NoImagePhotoSource(DiLandApp.Core.FileSystemEntries.NoImageDirectory.FullName));
                }
                // The three removable-media entries share one source class and differ only in the
                // behaviour object passed to it.
                availablePhotoSources["MemoryCard"] = () => new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour()));
                availablePhotoSources["Usb"] = () => new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour()));
                availablePhotoSources["Disc"] = () => new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour()));
                availablePhotoSources["Apple"] = () => new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource());
                availablePhotoSources["AirPrint"] = () => new Option("WiFiWithAirPrintPhotoSourceButtonStyle", new AirPrintPhotoSource());
                availablePhotoSources["Android"] = () => new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource());
                availablePhotoSources["WindowsPhone"] = () => new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource());
                availablePhotoSources["WiFi"] = () => new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource());
                availablePhotoSources["OnlineFileTransfer"] = () => new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource());
                // Both app-based Wi-Fi entries keep the same keys on either flavour and only their
                // button styles differ, so one setting string works on both.
                if (DiLandApp.Core.SystemSettings.IsLanrenex) {
                    availablePhotoSources["WiFiWithAppAndroid"] = () => new Option("DalvoVikConnectSimplifiedPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.Android));
                    availablePhotoSources["WiFiWithAppApple"] = () => new Option("iOSDalvoVikConnectSimplifiedPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.iOS));
                } else {
                    availablePhotoSources["WiFiWithAppAndroid"] = () => new Option("DiLandKioskConnectSimplifiedPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.Android));
                    availablePhotoSources["WiFiWithAppApple"] = () => new Option("iOSDiLandKioskConnectSimplifiedPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.iOS));
                }
                availablePhotoSources["Bluetooth"] = () => new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource());
                availablePhotoSources["QR"] = () => new Option("QRPhotoSourceButtonStyle", new QRPhotoSource());
                availablePhotoSources["Facebook"] = () => new Option("FacebookSocialNetworkPhotoSourceButtonStyle", new FacebookSocialNetworkPhotoSource());
                availablePhotoSources["Instagram"] = () => new Option("InstagramSocialNetworkPhotoSourceButtonStyle", new InstagramSocialNetworkPhotoSource());
                availablePhotoSources["FlashAir"] = () => new Option("FlashAirPhotoSourceButtonStyle", new FlashAirPhotoSource());
                availablePhotoSources["Scanner"] = () => new Option("ScannerPhotoSourceButtonStyle", new ScannerPhotoSource());
                // Events is registered without checking ShowsEventsPhotoSource or the order's
                // ShowEventsPhotoSourceInThisOrder flag, unlike in the fallback branch. Naming it
                // in the setting is enough to show it.
                availablePhotoSources["Events"] = () => GetEventsPhotoSourceOption();

                //gestione speciale USBWelsalio
                if (DiLandApp.Core.SystemSettings.IsWelsalio) {
                    availablePhotoSources["WiFi"] = () => new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource());
                    // On Welsalio, the OnlineFileTransfer key keeps its online-transfer source but
                    // takes the QR button style.
                    availablePhotoSources["OnlineFileTransfer"] = () => new Option("QRPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource());
                }

                // The setting is split on ';' and lowercased but not trimmed, and keys are
                // lowercased before the lookup, so matching ignores case but not spaces. For
                // example, "Usb;WIFI;folders" yields usb, wifi and folders: the Usb and WiFi
                // buttons are built in the loop below and folders is handled after it. By
                // contrast, "Usb; WiFi" leaves " wifi" unmatched.
                string[] split = eventModeAvailableSimplifiedPhotoSources.Split(';');
                List<string> availablePhotoSourceIds = split.Select(x => x.ToLowerInvariant()).ToList();

                // Buttons appear in the dictionary's enumeration order, not in the order written
                // in the setting. An id with no matching key is ignored.
                foreach (KeyValuePair<string, Func<Option>> availablePhotoSource in availablePhotoSources) {
                    if (availablePhotoSourceIds.Contains(availablePhotoSource.Key.ToLowerInvariant())) {
                        Option option = availablePhotoSource.Value();
                        add(option);
                    }
                }

                // These three ids are not dictionary keys and are checked directly against their
                // lowercase text. fromfolder adds a button built without any photo source.
                if (availablePhotoSourceIds.Contains("folders")) {
                    AddFavoriteDirectorySources(add);
                }
                if (availablePhotoSourceIds.Contains("fromfolder")) {
                    add(new Option("SelectDirectoryPhotoSourceButtonStyle"));
                }
                if (availablePhotoSourceIds.Contains("fromphoto")) {
                    add(new Option("DragOrSelectPhotosPhotoSourceButtonStyle", new DragOrSelectPhotosPhotoSource()));
                }

                // aggiungi directory per Event Mode
                if (DiLandApp.Core.Settings.KioskMode == KioskMode.Event && StringUtils.HasContent(DiLandApp.Core.Settings.EventModeInputFolder)) {
                    AddDirectories(
                        add,
                        DiLandApp.Core.Settings.EventModeInputFolder);
                }
                return;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                // The INI reader comes from the app core. Enabled defaults to false and
                // UseOnlyThisPhotoSource to true, so an enabled Photokina source without the
                // second key is the only button. With UseOnlyThisPhotoSource set to false the
                // method falls through, and this kiosk can later reach the IxvonoQuickLab branch,
                // which adds its own sources after this one.
                IniReader ini = DiLandApp.Core.PhotokinaPhotoSource;
                if (ini.ReadBoolean("Data", "Enabled", false)) {
                    add(new Option("PhotokinaPhotoSourceButtonStyle", new PhotokinaPhotoSource()));
                    if (ini.ReadBoolean("Data", "UseOnlyThisPhotoSource", true)) {
                        return;
                    }
                }
            }

            if (DiLandApp.Core.SystemSettings.IsAlviVik) {
                // On AlviVik, sources are grouped under two parent buttons, camera and other media.
                // Each child is added only if its setting allows it.
                Option mediaCardsPhotoSourcesOption = new Option("CameraPhotoSourceButtonStyle");
                if (DiLandApp.Core.Settings.CameraPhotoSourceEnabled) {
                    mediaCardsPhotoSourcesOption.Children.Add(new Option("TabletCameraPhotoSourceButtonStyle", new CameraPhotoSource()));
                }
                if (StringUtils.HasContent(DiLandApp.Core.Settings.FlashAirCardName) && DiLandApp.Core.Settings.FlashAirEnabled) {
                    mediaCardsPhotoSourcesOption.Children.Add(new Option("FlashAirPhotoSourceButtonStyle", new FlashAirPhotoSource()));
                }
                if (DiLandApp.Core.Settings.CameraUsbWiredConnectionPhotoSourceEnabled) {
                    mediaCardsPhotoSourcesOption.Children.Add(new Option("CameraUsbWiredConnectionPhotoSourceButtonStyle", new CameraUsbWiredConnectionPhotoSource()));
                }

                Option otherOptions = new Option("OtherMediaThanCameraPhotoSourceButtonStyle");

                if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                    otherOptions.Children.Add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                }
                if (DiLandApp.Core.Settings.SelectDirectoryPhotoSourceEnabled) {
                    otherOptions.Children.Add(new Option("SelectDirectoryPhotoSourceButtonStyle"));
                }
                // Favourite folders are routed into the other-media group by wrapping Children.Add
                // as the callback, so they count towards that group's child total in the
                // flattening below.
                AddFavoriteDirectorySources(option => otherOptions.Children.Add(option));

                if (DiLandApp.Core.IsWiFiActive() && DiLandApp.Core.Settings.AlviVikWiFiEnabled) {
                    otherOptions.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                }

                // Empty groups are dropped first. If only one group remains, its children are
                // added flat, and a group with a single child is also flattened. A group stays as
                // a parent button only when it has two or more children and the other group is
                // non-empty. Example: with camera at 2 children and other media at 1, the camera
                // parent is added and the single other-media child is added directly. With camera
                // empty and other media at 3, those 3 are added flat.
                List<Option> map = new List<Option> { mediaCardsPhotoSourcesOption, otherOptions };
                List<Option> availablePhotoSourceOptions = map.Where(x => x.Children.Count > 0).ToList();

                foreach (Option option in availablePhotoSourceOptions) {
                    if (availablePhotoSourceOptions.Count == 1 || option.Children.Count == 1) {
                        foreach (Option child in option.Children) {
                            add(child);
                        }
                    } else {
                        add(option);
                    }
                }

                return;
            }

            if (orderViewState.SelectNoImage) {
                // A no-image request shows the select-directory button style but attaches a
                // no-image source rather than none.
                add(new Option("SelectDirectoryPhotoSourceButtonStyle", new NoImagePhotoSource(DiLandApp.Core.FileSystemEntries.NoImageDirectory.FullName)));
                return;
            }

            // Galvorio kiosks offer only Bluetooth plus the favourite and gallery folders.
            if (DiLandApp.Core.SystemSettings.IsGalvorio) {
                add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                AddFavoriteDirectorySources(add);
                return;
            }

            //gestione speciale USBWelsalio
            if (DiLandApp.Core.SystemSettings.IsWelsalio) {
                // GALVORIO: solo testo, niente foto e prodotto accetta n foto
                if (orderViewState.GalvorioOrderType == GalvorioOrderType.TextOnly &&
                    orderViewState.Product != null &&
                    orderViewState.Product.SupportsNoImage) {
                    // The identical check near the top already returned whenever photos were not
                    // being added, so this button is reached here only while photos are being
                    // added to an order.
                    add(new Option("SelectNoImagePhotoSourceButtonStyle", new NoImagePhotoSource(DiLandApp.Core.FileSystemEntries.NoImageDirectory.FullName)));
                    return;
                }

                // Each Welsalio source is gated by its own setting. Apple and Android go through
                // the shared helpers, which can turn a single cable button into a group.
                if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                    add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                }
                if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                    add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                }
                if (DiLandApp.Core.Settings.WiaDeviceEnabled) {
                    AddAppleOption(add);
                }
                if (DiLandApp.Core.Settings.AndroidDeviceEnabled) {
                    AddAndroidOption(add);
                }
                if (DiLandApp.Core.Settings.WindowsPhoneDeviceEnabled) {
                    add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                }
                if (SupportsBluetooth) {
                    add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                }
                if (DiLandApp.Core.IsWiFiActive()) {
                    add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                }
                if (ShowsSocialNetworksPhotoSource) {
                    add(GetSocialNetworksOption());
                }
                AddFavoriteDirectorySources(add);
                return;
            }

            // A document-printing product gets its own list, with e-mail and messaging sources.
            // This list never includes cabled phones or social networks.
            if (ViewNavigator.ViewState.Doc2PrintProduct != null) {
                if (DiLandApp.Core.Settings.EmailPhotoSourceEnabled) {
                    add(new Option("EmailPhotoSourceButtonStyle", new EmailPhotoSource()));
                }
                if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                    add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                }
                if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                    add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                }
                if (DiLandApp.Core.Settings.DiscEnabled) {
                    // The disc button needs both the setting and at least one optical drive
                    // currently reported by DriveInfo.GetDrives. The same pair of checks recurs in
                    // later branches.
                    if (DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.CDRom)) {
                        add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                    }
                }
                if (DiLandApp.Core.Settings.LocalNetworkEnabled) {
                    add(new Option("LocalNetworkPhotoSourceButtonStyle", new LocalNetworkPhotoSource()));
                }
                if (SupportsBluetooth) {
                    add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                }
                if (DiLandApp.Core.IsWiFiActive()) {
                    add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                }
                // Telegram also sits under the WhatsApp feature flag, so with that flag off
                // neither messaging button appears, whatever the two settings say.
                if (DiLandApp.Core.Features.WhatsApp) {
                    if (DiLandApp.Core.Settings.WhatsAppEnabled) {
                        add(new Option("WhatsAppPhotoSourceButtonStyle", new WhatsAppPhotoSource()));
                    }
                    if (DiLandApp.Core.Settings.TelegramEnabled) {
                        add(new Option("TelegramPhotoSourceButtonStyle", new TelegramPhotoSource()));
                    }
                }
                AddFavoriteDirectorySources(add);
                return;
            }

            if (DiLandApp.Core.SystemSettings.IsKisCube) {
                // This writes false into the shared settings object itself. Every disc check
                // further down, and any later read of DiscEnabled, therefore sees discs as
                // disabled on KisCube.
                DiLandApp.Core.Settings.DiscEnabled = false;
            }
            if (DiLandApp.Core.SystemSettings.IsWind) {
                // Wind kiosks get a fixed layout that ignores the device-enable settings. The
                // Apple and Android groups each hold a cable child and a Wi-Fi child, and the
                // Windows Phone, memory-card and USB buttons are always added. Only Bluetooth and
                // social networks depend on settings.
                Option cables = new Option("WiaDevicePhotoSourceButtonStyle");
                cables.Children.Add(new Option("AppleCableDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
                cables.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                add(cables);

                Option androids = new Option("AndroidDevicePhotoSourceButtonStyle");
                androids.Children.Add(new Option("CableDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
                androids.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                add(androids);

                add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));

                if (SupportsBluetooth) {
                    add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                }

                if (ShowsSocialNetworksPhotoSource) {
                    add(GetSocialNetworksOption());
                }

                add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                AddFavoriteDirectorySources(add);

                return;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                // On IxvonoQuickLab event kiosks, removable media and phones appear only if
                // EventModeAllowAllMedia is set. The event input folder is added in either case.
                if (DiLandApp.Core.Settings.KioskMode == KioskMode.Event) {
                    if (DiLandApp.Core.Settings.EventModeAllowAllMedia) {
                        if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                            add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                        }
                        if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                            add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                        }
                        if (DiLandApp.Core.Settings.DiscEnabled) {
                            if (DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.CDRom)) {
                                add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                            }
                        }
                        if (DiLandApp.Core.Settings.WiaDeviceEnabled) {
                            // The IxvonoQuickLab helpers replace the generic Apple and Android
                            // ones here. They use Ixvono-specific Wi-Fi settings and ignore the
                            // smartphone-cable switches.
                            AddIxvonoQuickLabAppleOption(add);
                        }
                        if (DiLandApp.Core.Settings.AndroidDeviceEnabled) {
                            AddIxvonoQuickLabAndroidOption(add);
                        }
                        if (DiLandApp.Core.Settings.WindowsPhoneDeviceEnabled) {
                            add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                        }
                        if (ShowsSocialNetworksPhotoSource) {
                            add(GetSocialNetworksOption());
                        }
                    }
                    if (StringUtils.HasContent(DiLandApp.Core.Settings.EventModeInputFolder)) {
                        AddDirectories(
                            add,
                            DiLandApp.Core.Settings.EventModeInputFolder);
                    }
                } else {
                    // Outside event mode, IxvonoQuickLab offers the full settings-driven list.
                    // Wi-Fi appears only inside the phone groups, never as a top-level button.
                    if (DiLandApp.Core.Settings.EmailPhotoSourceEnabled) {
                        add(new Option("EmailPhotoSourceButtonStyle", new EmailPhotoSource()));
                    }
                    if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                        add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                    }
                    if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                        add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                    }
                    if (DiLandApp.Core.Settings.DiscEnabled) {
                        if (DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.CDRom)) {
                            add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                        }
                    }
                    if (DiLandApp.Core.Settings.WiaDeviceEnabled) {
                        AddIxvonoQuickLabAppleOption(add);
                    }
                    if (DiLandApp.Core.Settings.AndroidDeviceEnabled) {
                        AddIxvonoQuickLabAndroidOption(add);
                    }
                    if (DiLandApp.Core.Settings.WindowsPhoneDeviceEnabled) {
                        add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                    }
                    if (SupportsBluetooth) {
                        add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                    }
                    if (StringUtils.HasContent(DiLandApp.Core.Settings.ScannerHotFolder)) {
                        add(new Option("ScannerPhotoSourceButtonStyle", new ScannerPhotoSource()));
                    }
                    if (ShowsSocialNetworksPhotoSource) {
                        add(GetSocialNetworksOption());
                    }
                    AddFavoriteDirectorySources(add);
                    // The one-order folder is offered only on IxvonoQuickLab kiosks that are not in
                    // event mode.
                    AddOneOrderDirectoryPhotoSource(add);
                }
            } else if (DiLandApp.Core.Settings.KioskMode == KioskMode.Event && !DiLandApp.Core.Settings.EventModeAllowAllMedia && StringUtils.HasContent(DiLandApp.Core.Settings.EventModeInputFolder)) {
                // solo selezione cartelle (ad esempio per fiere)
                AddDirectories(
                    add,
                    DiLandApp.Core.Settings.EventModeInputFolder);
            } else if (DiLandApp.Core.SystemSettings.IsVeryHomeClient) {
                // VeryHomeClient kiosks add a fixed list with no setting checks. The
                // social-network group is added even if every network in it is disabled.
                add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                add(new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
                add(new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
                add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                add(GetSocialNetworksOption());
                AddFavoriteDirectorySources(add);
                add(new Option("SelectDirectoryPhotoSourceButtonStyle"));
                add(new Option("DragOrSelectPhotosPhotoSourceButtonStyle", new DragOrSelectPhotosPhotoSource()));
            } else if (DiLandApp.Core.SystemSettings.PhotoSourcesToDisplay == PhotoSourcesToDisplay.Grid) {
                // The grid layout also adds most sources unconditionally. Online transfer and
                // scanner depend on their settings, and Bluetooth here does not consult
                // BluetoothEnabled.
                add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                add(new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
                add(new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
                add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                if (DiLandApp.Core.Settings.OnlineFileTransfer) {
                    add(new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource()));
                }
                add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                if (StringUtils.HasContent(DiLandApp.Core.Settings.ScannerHotFolder)) {
                    add(new Option("ScannerPhotoSourceButtonStyle", new ScannerPhotoSource()));
                }
                AddFavoriteDirectorySources(add);
                add(new Option("SelectDirectoryPhotoSourceButtonStyle"));
                add(new Option("DragOrSelectPhotosPhotoSourceButtonStyle", new DragOrSelectPhotosPhotoSource()));
            } else {
                // Two separate flags meet here. isKis compares the startup application id with
                // KISKiosk using ordinal, case-sensitive equality, while SystemSettings.IsKis
                // selects the branch. isKis only changes how memory cards and USB are presented.
                bool isKis = DiLandApp.Core.StartupSettings.ApplicationId.Equals("KISKiosk");

                if (DiLandApp.Core.SystemSettings.IsKis) {
                    // The Apple and Android helpers run without any enable check at this level.
                    // The helpers themselves decide, and they add nothing when no child qualifies.
                    AddAppleOption(add);
                    AddAndroidOption(add);
                    if (DiLandApp.Core.Settings.WindowsPhoneDeviceEnabled &&
                        CommonUtils.IsWindowsVistaOrLater) {

                        // Windows Phone is added here as a plain button, gated by its setting and
                        // the OS version, instead of going through AddWindowsPhoneOption.
                        add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                    }
                    if (SupportsBluetooth) {
                        add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                    }
                    if (isKis) {
                        // With the KISKiosk application id, USB becomes a special memory-card
                        // button with id USB. All card types are grouped under one parent whose
                        // children are filtered by KISKioskDevices.
                        if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                            add(GetSpecialMemoryCardOption("USB", "USB"));
                        }
                        if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                            add(GetAllMemoryCardsOption());
                        }
                    } else {
                        if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                            add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                        }
                        if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                            add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                        }
                    }
                    if (DiLandApp.Core.Settings.DiscEnabled) {
                        if (DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.CDRom)) {
                            add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                        }
                    }
                    if (DiLandApp.Core.Settings.LocalNetworkEnabled) {
                        add(new Option("LocalNetworkPhotoSourceButtonStyle", new LocalNetworkPhotoSource()));
                    }
                    // The events button needs both the per-order flag and ShowsEventsPhotoSource;
                    // the per-order flag alone does not show it.
                    if (orderViewState.ShowEventsPhotoSourceInThisOrder) {
                        if (ShowsEventsPhotoSource) {
                            add(GetEventsPhotoSourceOption());
                        }
                        if (ShowsFunEventsPhotoSource) {
                            add(new Option("EventsPhotoSourceButtonStyle", new FunEventsPhotoSource()));
                        }
                    }
                    if (StringUtils.HasContent(DiLandApp.Core.Settings.ScannerHotFolder)) {
                        add(new Option("ScannerPhotoSourceButtonStyle", new ScannerPhotoSource()));
                    }
                    if (ShowsSocialNetworksPhotoSource) {
                        add(GetSocialNetworksOption());
                    }
                    AddFavoriteDirectorySources(add);
                } else {
                    if (isKis) {
                        // Outside IsKis, the KISKiosk application id shows the grouped memory
                        // cards without checking MemoryCardEnabled or UsbDeviceEnabled.
                        add(GetAllMemoryCardsOption());
                    } else {
                        // Online transfer leads this list only when both the output-profile flag
                        // and the OnlineFileTransfer setting are on.
                        if (DiLandApp.Core.SystemSettings.ShowLannelixOutputProfile && DiLandApp.Core.Settings.OnlineFileTransfer) {
                            add(new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource()));
                        }
                        if (DiLandApp.Core.Settings.MemoryCardEnabled) {
                            add(new Option("MemoryCardPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour())));
                        }
                        if (DiLandApp.Core.Settings.UsbDeviceEnabled) {
                            add(new Option("UsbDevicePhotoSourceButtonStyle", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour())));
                        }
                    }
                    if (DiLandApp.Core.Settings.DiscEnabled) {
                        if (DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.CDRom)) {
                            add(new Option("DiscPhotoSourceButtonStyle", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour())));
                        }
                    }
                    if (showsOnlyRemovableDevices) {
                        AddFavoriteDirectorySources(add);
                    } else {
                        if (DiLandApp.Core.Settings.LocalNetworkEnabled) {
                            add(new Option("LocalNetworkPhotoSourceButtonStyle", new LocalNetworkPhotoSource()));
                        }
                        // Bluetooth is left out on Fotomagiche kiosks even when it is enabled.
                        if (SupportsBluetooth && !DiLandApp.Core.SystemSettings.IsFotomagiche) {
                            add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                        }
                        // The phone helpers are called unconditionally. AddWindowsPhoneOption
                        // returns early when its setting is off or the OS check fails.
                        AddAppleOption(add);
                        AddAndroidOption(add);
                        AddWindowsPhoneOption(add);
                        // Wi-Fi becomes a top-level button only when the system setting asks for
                        // it and Wi-Fi is active. Otherwise customers reach it only through the
                        // phone groups.
                        if (DiLandApp.Core.SystemSettings.ShowWiFiPhotoSourceInMainPhotoSourceScreen && DiLandApp.Core.IsWiFiActive()) {
                            add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                        }
                        if (orderViewState.ShowEventsPhotoSourceInThisOrder) {
                            if (ShowsEventsPhotoSource) {
                                add(GetEventsPhotoSourceOption());
                            }
                            if (ShowsFunEventsPhotoSource) {
                                add(new Option("EventsPhotoSourceButtonStyle", new FunEventsPhotoSource()));
                            }
                        }
                        if (StringUtils.HasContent(DiLandApp.Core.Settings.ScannerHotFolder)) {
                            add(new Option("ScannerPhotoSourceButtonStyle", new ScannerPhotoSource()));
                        }
                        if (DiLandApp.Core.Settings.EmailPhotoSourceEnabled) {
                            add(new Option("EmailPhotoSourceButtonStyle", new EmailPhotoSource()));
                        }
                        if (ShowsSocialNetworksPhotoSource) {
                            add(GetSocialNetworksOption());
                        }
                        AddFavoriteDirectorySources(add);

                        // The no-image button here also needs the program tag noimage, so product
                        // support alone is not enough.
                        if (orderViewState.Product != null && orderViewState.Product.SupportsNoImage && DiLandApp.Core.Settings.HasProgramTag("noimage")) {
                            add(new Option("SelectNoImagePhotoSourceButtonStyle", new NoImagePhotoSource(DiLandApp.Core.FileSystemEntries.NoImageDirectory.FullName)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only for a chosen product whose accepted-photo range in the current
        /// order-line context is exactly 0 to 0. A range such as 0 to 5 still shows the step, and
        /// so does having no product at all.
        /// </summary>
        protected override bool Display() {
            OrderViewState orderViewState = ViewNavigator.ViewState;
            if (orderViewState.Product != null) {
                OrderLineContext ctx = orderViewState.GetOrderLineContext();
                Range<int> acceptedPhotos = orderViewState.Product.GetRangeOfAcceptedPhotos(ctx);
                if (acceptedPhotos.Minimum == 0 && acceptedPhotos.Maximum == 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An exact type comparison is used, so Wind kiosks get the dedicated view only for this
        /// class itself; a subclass keeps the base content.
        /// </summary>
        protected override FrameworkElement GetOrderContent() {
            if (DiLandApp.Core.SystemSettings.IsWind && GetType() == typeof(SelectPhotoSourceViewStep)) {
                return new SelectWindPhotoSourceView();
            }
            return base.GetOrderContent();
        }

        /// <summary>
        /// Flickr is rejected on every kiosk, and OneDrive on IsKis kiosks, before the list is
        /// consulted. Otherwise an empty AvailableSocialNetworks enables every name. A non-empty
        /// one must contain the exact, case-sensitive name among its untrimmed ';'-separated
        /// entries. Example: "Facebook;Instagram" enables Instagram but not "instagram", and not
        /// Twitter.
        /// </summary>
        protected bool IsSocialNetworkEnabled(string name) {
            if (name == "Flickr") {
                return false;
            }

            string[] notAvailableForIxvonoKis = new[] { "OneDrive", "Flickr" };
            if (DiLandApp.Core.SystemSettings.IsKis && notAvailableForIxvonoKis.Contains(name)) {
                return false;
            }

            string socialNetworksList = DiLandApp.Core.Settings.AvailableSocialNetworks;
            if (StringUtils.IsNullOrEmpty(socialNetworksList)) {
                return true;
            }

            string[] split = socialNetworksList.Split(';');
            return split.Contains(name);
        }

        /// <summary>
        /// A null argument opens a folder dialog and, if a folder is picked, wraps it in a
        /// directory source. Cancelling leaves the view state untouched. Any non-null argument must
        /// be a PhotoSource, because the explicit cast throws otherwise.
        /// </summary>
        protected override void SelectOption(object argument) {
            PhotoSource photoSource = null;
            if (argument == null) {
                DirectoryInfoEx directoryInFileSystem = DialogUtils.SelectDirectory("SelectPhotoSource");
                if (directoryInFileSystem != null) {
                    photoSource = new DirectoryPhotoSource(directoryInFileSystem.FullName);
                }
            } else {
                photoSource = (PhotoSource)argument;
            }
            if (photoSource != null) {
                ViewNavigator.ViewState.PhotoSource = photoSource;
                ViewNavigator.ViewState.PhotoSourceMode = photoSource.GetPhotoSourceMode();
                // The domain photo source is nullable. When the source reports none, the order
                // keeps its previous PhotoSource value, while MediaInput is always overwritten
                // with the source's name.
                DomainPhotoSource? supportedPhotoSource = photoSource.GetPhotoSource();
                if (supportedPhotoSource != null) {
                    ViewNavigator.ViewState.Order.PhotoSource = supportedPhotoSource.Value;
                }
                ViewNavigator.ViewState.Order.MediaInput = photoSource.Name;
                // The preload task comes from the chosen source itself. The view state, including
                // the cleared volume-verification flag, is fully updated before StartTask hands
                // the task to the navigator.
                ViewTask<OrderViewState> preloadTask = photoSource.GetViewTask();

                ViewNavigator.ViewState.VerifyOutputProfileVolume = false;

                ViewNavigator.StartTask(preloadTask, false, true);
            }
        }

        /// <summary>
        /// A plain Android cable button is shown only when the cable is the sole route, meaning no
        /// Wi-Fi and no cloud or messaging source. Otherwise a group is built. When LanleDor is
        /// present, its KisWiFiEnabled setting replaces the live Wi-Fi check.
        /// </summary>
        private void AddAndroidOption(Action<Option> add) {
            // Online file transfer counts as a cloud route alongside the two messaging settings,
            // so enabling it alone forces the grouped layout.
            bool cloudSoftwareEnabled = DiLandApp.Core.Settings.WhatsAppEnabled ||
                DiLandApp.Core.Settings.TelegramEnabled ||
                DiLandApp.Core.Settings.OnlineFileTransfer;
            // Cable availability also needs WPD support from the core. With Android enabled but no
            // WPD support, neither the plain cable button nor the cable child is ever added.
            bool isAndroidCableAvailable = DiLandApp.Core.Settings.AndroidDeviceEnabled && DiLandApp.Core.IsWpdSupported;
            bool isWiFiAvailable = DiLandApp.Core.IsWiFiActive() || DiLandApp.Core.LanleDor != null;
            if (DiLandApp.Core.LanleDor != null) {
                isWiFiAvailable = DiLandApp.Core.Settings.KisWiFiEnabled;
            }

            // Example: with the cable available, Wi-Fi inactive, no LanleDor and no cloud
            // settings, one plain Android button results. With LanleDor present and KisWiFiEnabled
            // false, the same plain button results, even though the LanleDor test had first marked
            // Wi-Fi as available.
            if (isAndroidCableAvailable && !isWiFiAvailable && !cloudSoftwareEnabled) {
                add(new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
            } else {
                // Android disabled, Wi-Fi inactive and no cloud settings also lead here. Unless
                // Bluetooth is enabled the group stays empty, and the final child-count check then
                // adds nothing.
                Option androids = new Option("AndroidDevicePhotoSourceButtonStyle");
                if (isAndroidCableAvailable && DiLandApp.Core.Settings.SmartphoneCablesEnabled && DiLandApp.Core.Settings.AndroidCablesEnabled) {
                    androids.Children.Add(new Option("CableDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
                }
                // Wi-Fi children are chosen by precedence: first LanleDor's external-app transfer,
                // then the Qualanex app and Wi-Fi settings, then the kiosk-connect app plus plain
                // Wi-Fi. In that last case plain Wi-Fi is always added.
                if (isWiFiAvailable) {
                    if (DiLandApp.Core.LanleDor != null) {
                        androids.Children.Add(new Option("WiFiWithAppPhotoSourceButtonStyle", new KisExternalAppWifiTransferPhotoSource(KioskConnectAppPhotoSourceType.Android)));
                    } else if (DiLandApp.Core.SystemSettings.IsQualanex) {
                        if (DiLandApp.Core.Settings.QualanexWiFiAppsEnabled) {
                            AddQualanexAppOption(androids, KioskConnectAppPhotoSourceType.Android);
                        }
                        if (DiLandApp.Core.Settings.QualanexWiFiEnabled) {
                            androids.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                        }
                    } else {
                        if (DiLandApp.Core.Settings.WiFiWithAppEnabled) {
                            if (DiLandApp.Core.SystemSettings.IsLanrenex) {
                                androids.Children.Add(new Option("DalvoVikConnectPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.Android)));
                            } else {
                                androids.Children.Add(new Option("DiLandKioskConnectPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.Android)));
                            }
                        }
                        androids.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                    }
                }
                if (DiLandApp.Core.Settings.OnlineFileTransfer) {
                    androids.Children.Add(new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource()));
                }
                // Bluetooth joins the Android group but not the group built by AddAppleOption.
                if (SupportsBluetooth) {
                    androids.Children.Add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                }
                AddWhatsAppIfConfigured(androids);
                if (androids.Children.Count > 0) {
                    add(androids);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as AddAndroidOption with Apple sources, but uses
        /// WiaDeviceEnabled directly for cable availability, without a WPD check. With
        /// WiaDeviceEnabled off, no Wi-Fi and no cloud settings, the group branch runs but gets no
        /// children, so nothing is added.
        /// </summary>
        private void AddAppleOption(Action<Option> add) {
            bool cloudSoftwareEnabled = DiLandApp.Core.Settings.WhatsAppEnabled ||
                DiLandApp.Core.Settings.TelegramEnabled ||
                DiLandApp.Core.Settings.OnlineFileTransfer;
            bool isWiFiAvailable = DiLandApp.Core.IsWiFiActive() || DiLandApp.Core.LanleDor != null;
            if (DiLandApp.Core.LanleDor != null) {
                isWiFiAvailable = DiLandApp.Core.Settings.KisWiFiEnabled;
            }

            if (DiLandApp.Core.Settings.WiaDeviceEnabled && !isWiFiAvailable && !cloudSoftwareEnabled) {
                add(new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
            } else {
                Option cable = new Option("WiaDevicePhotoSourceButtonStyle");
                if (DiLandApp.Core.Settings.WiaDeviceEnabled && DiLandApp.Core.Settings.SmartphoneCablesEnabled && DiLandApp.Core.Settings.AppleCablesEnabled) {
                    cable.Children.Add(new Option("AppleCableDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
                }

                if (isWiFiAvailable) {
                    // AirPrint comes first among the Wi-Fi children. It needs both the feature
                    // flag and KisAirPrintEnabled and does not depend on LanleDor or Qualanex.
                    if (DiLandApp.Core.Features.AirPrint && DiLandApp.Core.Settings.KisAirPrintEnabled) {
                        cable.Children.Add(new Option("WiFiWithAirPrintPhotoSourceButtonStyle", new AirPrintPhotoSource()));
                    }
                    if (DiLandApp.Core.LanleDor != null) {
                        cable.Children.Add(new Option("WiFiWithAppPhotoSourceButtonStyle", new KisExternalAppWifiTransferPhotoSource(KioskConnectAppPhotoSourceType.iOS)));
                    } else if (DiLandApp.Core.SystemSettings.IsQualanex) {
                        if (DiLandApp.Core.Settings.QualanexWiFiAppsEnabled) {
                            AddQualanexAppOption(cable, KioskConnectAppPhotoSourceType.iOS);
                        }
                        if (DiLandApp.Core.Settings.QualanexWiFiEnabled) {
                            cable.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                        }
                    } else {
                        if (DiLandApp.Core.Settings.WiFiWithAppEnabled) {
                            if (DiLandApp.Core.SystemSettings.IsLanrenex) {
                                cable.Children.Add(new Option("iOSDalvoVikConnectPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.iOS)));
                            } else {
                                cable.Children.Add(new Option("iOSDiLandKioskConnectPhotoSourceButtonStyle", new KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType.iOS)));
                            }
                        }
                        cable.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                    }
                }

                if (DiLandApp.Core.Settings.OnlineFileTransfer) {
                    cable.Children.Add(new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource()));
                }

                AddWhatsAppIfConfigured(cable);
                if (cable.Children.Count > 0) {
                    add(cable);
                }
            }
        }

        /// <summary>
        /// Null or empty entries are skipped. A network path is accepted without an existence
        /// check, while a local one must exist. The label is the localized text for the folder's
        /// name, falling back to the full path when the lookup returns nothing. For a folder
        /// C:\Events\Wedding, the lookup key is Wedding.
        /// </summary>
        private void AddDirectories(Action<Option> add, params string[] directories) {
            foreach (string directory in directories) {
                if (!string.IsNullOrEmpty(directory)) {
                    DirectoryInfoEx dirInfo = new DirectoryInfoEx(directory);
                    if (dirInfo.IsNetworkDirectory || dirInfo.Exists) {
                        string path = ViewNavigator.ViewState.LocManager.GetString(dirInfo.Name);
                        if (string.IsNullOrEmpty(path)) {
                            path = dirInfo.FullName;
                        }
                        ButtonContentContext ctx = new ButtonContentContext(path);
                        ctx.Icon = GetImageHelper.GetImage("PhotoSources", "Folder.png");
                        add(new Option(
                               ctx,
                               new DirectoryPhotoSource(dirInfo.FullName)));
                    }
                }
            }
        }

        /// <summary>
        /// DSTL kiosks always get a plain Android button. Otherwise, either Ixvono Wi-Fi setting or
        /// online transfer turns it into a group whose first child is always the cable, followed by
        /// each enabled extra. With none of them enabled, the plain button is used.
        /// </summary>
        private void AddIxvonoQuickLabAndroidOption(Action<Option> add) {
            if (DiLandApp.Core.SystemSettings.IsDSTL) {
                add(new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
                return;
            }

            bool wifiEnabled =
                DiLandApp.Core.Settings.IxvonoPhotoPrintsWifiEnabled ||
                DiLandApp.Core.Settings.IxvonoWiFiEnabled ||
                DiLandApp.Core.Settings.OnlineFileTransfer;
            if (wifiEnabled) {
                Option androids = new Option("AndroidDevicePhotoSourceButtonStyle");
                androids.Children.Add(new Option("CableDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
                if (DiLandApp.Core.Settings.IxvonoPhotoPrintsWifiEnabled) {
                    androids.Children.Add(new Option("PhotoPrintsPhotoSourceButtonStyle", new IxvonoPhotoPrintsWifiTransferPhotoSource(KioskConnectAppPhotoSourceType.Android)));
                }
                if (DiLandApp.Core.Settings.IxvonoWiFiEnabled) {
                    androids.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                }
                if (DiLandApp.Core.Settings.OnlineFileTransfer) {
                    androids.Children.Add(new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource()));
                }
                add(androids);
            } else {
                add(new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
            }
        }

        /// <summary>
        /// This is the Apple version of AddIxvonoQuickLabAndroidOption and has the same rules.
        /// </summary>
        private void AddIxvonoQuickLabAppleOption(Action<Option> add) {
            if (DiLandApp.Core.SystemSettings.IsDSTL) {
                add(new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
                return;
            }

            bool wifiEnabled =
                DiLandApp.Core.Settings.IxvonoPhotoPrintsWifiEnabled ||
                DiLandApp.Core.Settings.IxvonoWiFiEnabled ||
                DiLandApp.Core.Settings.OnlineFileTransfer;
            if (wifiEnabled) {
                Option cable = new Option("WiaDevicePhotoSourceButtonStyle");
                // The cable child here uses the generic cable style, not the Apple-specific cable
                // style used by AddAppleOption.
                cable.Children.Add(new Option("CableDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
                if (DiLandApp.Core.Settings.IxvonoPhotoPrintsWifiEnabled) {
                    cable.Children.Add(new Option("PhotoPrintsPhotoSourceButtonStyle", new IxvonoPhotoPrintsWifiTransferPhotoSource(KioskConnectAppPhotoSourceType.iOS)));
                }
                if (DiLandApp.Core.Settings.IxvonoWiFiEnabled) {
                    cable.Children.Add(new Option("WiFiPhotoSourceButtonStyle", new WiFiPhotoSource()));
                }
                if (DiLandApp.Core.Settings.OnlineFileTransfer) {
                    cable.Children.Add(new Option("OnlineFileTransferPhotoSourceButtonStyle", new OnlineFileTransferPhotoSource()));
                }
                add(cable);
            } else {
                add(new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
            }
        }

        /// <summary>
        /// The built-in gallery is added first when it exists and holds content. Then one button is
        /// added per configured folder, in list order: the gallery setting, then favourites 1 to 4.
        /// </summary>
        private void AddFavoriteDirectorySources(Action<Option> add) {
            List<string> directories = new List<string> {
                DiLandApp.Core.Settings.GalleryDirectorySource,
                DiLandApp.Core.Settings.FavoriteDirectorySource1,
                DiLandApp.Core.Settings.FavoriteDirectorySource2,
                DiLandApp.Core.Settings.FavoriteDirectorySource3,
                DiLandApp.Core.Settings.FavoriteDirectorySource4,
            };
            var directoriesWithInfo = new Dictionary<string, bool>();
            // Only favourite 4 carries a delete-after-order flag. When that setting is empty, the
            // key falls back to a fresh GUID string, which no folder path will equal, so no folder
            // picks up the flag.
            directoriesWithInfo[DiLandApp.Core.Settings.FavoriteDirectorySource4.OrDefault(Guid.NewGuid().ToString())] = DiLandApp.Core.Settings.FavoriteDirectorySource4DeletePrintedFiles;

            DirectoryInfoEx galleryDirectory = DiLandApp.Core.FileSystemEntries.GalleryDirectory;
            if (galleryDirectory.Exists && galleryDirectory.HasContent()) {
                if (DiLandApp.Core.SystemSettings.IsWelsalio) {
                    add(new Option("WelsalioGalleryPhotoSourceButtonStyle", new GalleryPhotoSource(galleryDirectory.FullName)));
                } else {
                    add(new Option("GalleryPhotoSourceButtonStyle", new GalleryPhotoSource(galleryDirectory.FullName)));
                }
            }

            foreach (string directory in directories) {
                if (!string.IsNullOrEmpty(directory)) {
                    DirectoryInfoEx dirInfo = new DirectoryInfoEx(directory);

                    // A folder matching the gallery setting, ignoring case, gets the gallery
                    // style. One matching the demo-photos folder gets the demo style. Any other
                    // folder becomes a labelled folder button, localized by its name as in
                    // AddDirectories.
                    if (dirInfo.IsNetworkDirectory || dirInfo.Exists) {
                        if (dirInfo.FullName.Equals(DiLandApp.Core.Settings.GalleryDirectorySource, StringComparison.OrdinalIgnoreCase)) {
                            add(new Option("GalleryPhotoSourceButtonStyle", new GalleryPhotoSource(dirInfo.FullName)));
                        } else if (dirInfo.FullName.Equals(DiLandApp.Core.FileSystemEntries.DemoPhotosDirectory.FullName, StringComparison.OrdinalIgnoreCase)) {
                            add(new Option("DemoPhotosPhotoSourceButtonStyle", new DirectoryPhotoSource(dirInfo.FullName)));
                        } else {
                            string path = ViewNavigator.ViewState.LocManager.GetString(dirInfo.Name);
                            if (string.IsNullOrEmpty(path)) {
                                path = dirInfo.FullName;
                            }
                            ButtonContentContext ctx = new ButtonContentContext(path);
                            ctx.Icon = GetImageHelper.GetImage("PhotoSources", "Folder.png");
                            bool deleteTakenFiles = false;
                            if (directoriesWithInfo.ContainsKey(dirInfo.FullName)) {
                                deleteTakenFiles = directoriesWithInfo[dirInfo.FullName];
                            }
                            add(new Option(
                                   ctx,
                                   new DirectoryPhotoSource(dirInfo.FullName) {
                                       DeleteOriginalSourceFilesAtEndOfOrder = deleteTakenFiles
                                   }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one folder button that carries an archive directory: the configured archive folder,
        /// or an Archive subfolder of the source when none is set. For example, source D:\Orders
        /// with no archive setting gives D:\Orders\Archive. Nothing is added unless the source
        /// setting has content and the folder exists; unlike the other folder helpers, a network
        /// path must also exist.
        /// </summary>
        private void AddOneOrderDirectoryPhotoSource(Action<Option> add) {
            string sourceDirectory = DiLandApp.Core.Settings.OneOrderPhotoSourceSourceDirectory;
            if (StringUtils.HasContent(sourceDirectory) && DirectoryUtils.Exists(sourceDirectory)) {
                string archiveDirectory = DiLandApp.Core.Settings.OneOrderPhotoSourceArchiveDirectory;
                if (StringUtils.IsNullOrEmpty(archiveDirectory)) {
                    archiveDirectory = Path.Combine(sourceDirectory, "Archive");
                }
                if (StringUtils.HasContent(DiLandApp.Core.Settings.OneOrderPhotoSourceSourceDirectory)) {
                    string directory = sourceDirectory;

                    DirectoryInfoEx dirInfo = new DirectoryInfoEx(directory);
                    if (dirInfo.Exists) {
                        string path = ViewNavigator.ViewState.LocManager.GetString(dirInfo.Name);
                        if (string.IsNullOrEmpty(path)) {
                            path = dirInfo.FullName;
                        }
                        ButtonContentContext ctx = new ButtonContentContext(path);
                        ctx.Icon = GetImageHelper.GetImage("PhotoSources", "Folder.png");
                        add(
                            new Option(
                                ctx,
                                new DirectoryPhotoSource(dirInfo.FullName) {
                                    OneOrderDirectoryPhotoSourceArchiveDirectory = archiveDirectory
                                }));
                    }
                }
            }
        }

        /// <summary>
        /// The app name depends on the skin, and it also gives the icon file name under
        /// "Qualanex".
        /// </summary>
        private void AddQualanexAppOption(Option option, KioskConnectAppPhotoSourceType type) {
            string name = GetQualanexAppName();
            option.Children.Add(
                new Option(
                    new ButtonContentContext(name) {
                        Icon = GetImageHelper.GetImage("Qualanex", name + ".png")
                    },
                    new QualanexAppWifiTransferPhotoSource(type, name)));
        }

        /// <summary>
        /// Messaging children are added only when the WhatsApp feature flag is on, and each child
        /// also needs its own setting. Callers treat these settings as cloud routes from the
        /// settings alone, so with the feature off a group can be built that this method adds
        /// nothing to.
        /// </summary>
        private void AddWhatsAppIfConfigured(Option option) {
            if (DiLandApp.Core.Features.WhatsApp) {
                if (DiLandApp.Core.Settings.WhatsAppEnabled) {
                    option.Children.Add(new Option("WhatsAppPhotoSourceButtonStyle", new WhatsAppPhotoSource()));
                }
                if (DiLandApp.Core.Settings.TelegramEnabled) {
                    option.Children.Add(new Option("TelegramPhotoSourceButtonStyle", new TelegramPhotoSource()));
                }
            }
        }

        /// <summary>
        /// Unlike the other phone helpers, online transfer does not count as a cloud route here.
        /// The group is chosen when Bluetooth or a messaging setting is on. It then always gets a
        /// Bluetooth child, while the cable child needs both cable switches. With neither Bluetooth
        /// nor messaging set, a plain cable button is added.
        /// </summary>
        private void AddWindowsPhoneOption(Action<Option> add) {
            if (!DiLandApp.Core.Settings.WindowsPhoneDeviceEnabled) { return; }
            if (!CommonUtils.IsWindowsVistaOrLater) { return; }

            bool cloudSoftwareEnabled = DiLandApp.Core.Settings.WhatsAppEnabled || DiLandApp.Core.Settings.TelegramEnabled;
            if (SupportsBluetooth || cloudSoftwareEnabled) {
                Option phones = new Option("WP8DevicePhotoSourceButtonStyle");
                if (DiLandApp.Core.Settings.SmartphoneCablesEnabled && DiLandApp.Core.Settings.WindowsPhoneCablesEnabled) {
                    phones.Children.Add(new Option("CableDevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
                }
                phones.Children.Add(new Option("BluetoothPhotoSourceButtonStyle", new BluetoothPhotoSource()));
                AddWhatsAppIfConfigured(phones);
                add(phones);
            } else {
                add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
            }
        }

        /// <summary>
        /// The parent is always returned, even with no children. With KISKioskDevices empty, every
        /// card type listed here qualifies, and m2 only on KisCube. Titles are literal text, and
        /// each id names both the icon file and the card behaviour.
        /// </summary>
        private Option GetAllMemoryCardsOption() {
            Option memoryCardsOption = new Option(
                new ButtonContentContext {
                    Title = LocManager.GetString("S_PhotoSources_MemoryCardsUsb"),
                    Icon = GetImageHelper.GetImage("Cards/MemoryCardsUsb.png")
                }, null);
            if (IsKisKioskDeviceEnabled("SD")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("SD", "SD"));
            }
            if (IsKisKioskDeviceEnabled("MicroSD")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("Micro SD", "MicroSD"));
            }
            if (IsKisKioskDeviceEnabled("CompactFlash")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("Compact Flash", "CompactFlash"));
            }
            if (IsKisKioskDeviceEnabled("MiniSD")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("Mini SD", "MiniSD"));
            }
            if (IsKisKioskDeviceEnabled("MSDuo")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("MS Duo", "MSDuo"));
            }
            if (IsKisKioskDeviceEnabled("xD")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("xD", "xD"));
            }
            if (DiLandApp.Core.SystemSettings.IsKisCube && IsKisKioskDeviceEnabled("m2")) {
                memoryCardsOption.Children.Add(GetSpecialMemoryCardOption("m2", "m2"));
            }
            return memoryCardsOption;
        }

        /// <summary>
        /// The title is the configured events name, or the localized default when that setting is
        /// empty. The icon is loaded from the configured icon file, falling back to the built-in
        /// Gallery image when loading yields null.
        /// </summary>
        private Option GetEventsPhotoSourceOption() {
            return new Option(
                new ButtonContentContext {
                    Title = DiLandApp.Core.Settings.EventsPhotoSourceName.OrDefault(LocManager.GetString("S_PhotoSources_Events")),
                    Icon = ImagingUtils.GetBitmapImageOrNull(DiLandApp.Core.FileSystemEntries.EventsPhotoSourceIconFile.FullName, true) ?? GetImageHelper.GetImage("PhotoSources", "Gallery.png")
                },
                new EventsPhotoSource());
        }

        /// <summary>
        /// Two skin names, compared ignoring case, map to their own app names. Any other skin,
        /// including null, gets the third name.
        /// </summary>
        private string GetQualanexAppName() {
            string skin = DiLandApp.Core.Settings.Skin;
            if (string.Equals(skin, "Ringfoto", StringComparison.OrdinalIgnoreCase)) {
                return "Ringfoto Smartload";
            }
            if (string.Equals(skin, "Optimalfoto", StringComparison.OrdinalIgnoreCase)) {
                return "OF2PIX";
            }
            return "Pic2kiosk";
        }

        /// <summary>
        /// The group is returned even when no network qualifies, and callers add it without
        /// checking its children. GooglePhotos, Dropbox and GoogleDrive also need their feature
        /// flags, while the others depend only on IsSocialNetworkEnabled.
        /// </summary>
        private Option GetSocialNetworksOption() {
            Option socialNetworksOption = new Option("SocialNetworksPhotoSourceButtonStyle");
            if (IsSocialNetworkEnabled("Facebook")) {
                socialNetworksOption.Children.Add(new Option("FacebookSocialNetworkPhotoSourceButtonStyle", new FacebookSocialNetworkPhotoSource()));
            }
            if (DiLandApp.Core.Features.GooglePhotos && IsSocialNetworkEnabled("GooglePhotos")) {
                socialNetworksOption.Children.Add(new Option("GooglePhotosSocialNetworkPhotoSourceButtonStyle", new GooglePhotosSocialNetworkPhotoSource()));
            }
            if (IsSocialNetworkEnabled("Instagram")) {
                socialNetworksOption.Children.Add(new Option("InstagramSocialNetworkPhotoSourceButtonStyle", new InstagramSocialNetworkPhotoSource()));
            }
            if (DiLandApp.Core.Features.Dropbox && IsSocialNetworkEnabled("Dropbox")) {
                socialNetworksOption.Children.Add(new Option("DropboxSocialNetworkPhotoSourceButtonStyle", new DropboxSocialNetworkPhotoSource()));
            }
            if (DiLandApp.Core.Features.GoogleDrive && IsSocialNetworkEnabled("GoogleDrive")) {
                socialNetworksOption.Children.Add(new Option("GoogleDriveSocialNetworkPhotoSourceButtonStyle", new GoogleDriveSocialNetworkPhotoSource()));
            }
            if (IsSocialNetworkEnabled("OneDrive")) {
                socialNetworksOption.Children.Add(new Option("LiveSocialNetworkPhotoSourceButtonStyle", new LiveSocialNetworkPhotoSource()));
            }
            if (IsSocialNetworkEnabled("Flickr")) {
                socialNetworksOption.Children.Add(new Option("FlickrSocialNetworkPhotoSourceButtonStyle", new FlickrSocialNetworkPhotoSource()));
            }
            if (IsSocialNetworkEnabled("Twitter")) {
                socialNetworksOption.Children.Add(new Option("TwitterSocialNetworkPhotoSourceButtonStyle", new TwitterSocialNetworkPhotoSource()));
            }
            return socialNetworksOption;
        }

        /// <summary>
        /// Example: ("Micro SD", "MicroSD") shows the literal title Micro SD with the icon
        /// Cards/MicroSD.png and a card behaviour keyed by MicroSD.
        /// </summary>
        private Option GetSpecialMemoryCardOption(string title, string id) {
            return new Option(
                new ButtonContentContext {
                    Title = title,
                    Icon = GetImageHelper.GetImage("Cards/" + id + ".png")
                },
                new RemovableMediaPhotoSource(new SpecialMemoryCardRemovableMediaBehaviour(id)));
        }

        /// <summary>
        /// An empty or null KISKioskDevices enables every device. Otherwise the ';'-separated
        /// entries must match exactly. For example, "SD;xD" enables SD and xD but not MicroSD, and
        /// " xD" with a leading space would not match.
        /// </summary>
        private bool IsKisKioskDeviceEnabled(string name) {
            string kisKioskDevices = DiLandApp.Core.Settings.KISKioskDevices;
            if (StringUtils.IsNullOrEmpty(kisKioskDevices)) {
                return true;
            }
            string[] split = kisKioskDevices.Split(';');
            return split.Contains(name);
        }
    }
}
