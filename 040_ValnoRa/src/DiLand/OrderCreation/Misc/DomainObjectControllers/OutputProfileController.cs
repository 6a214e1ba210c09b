/*
 * Decides what the output-profile configuration screen lets the user do: which profile kinds can
 * be created, which per-profile dialogs appear, and whether profiles can be exported and installed
 * Windows printers registered. Each override builds its list afresh from DiLandApp.Core settings,
 * licences and feature flags, so the result always matches the current configuration. The
 * constructor's canCreate flag is the one piece of instance state. It gates creation, export and
 * printer registration together. The per-profile dialogs open views on the profile's own session
 * cast to UnitOfWork, so their edits land in the same unit of work as the profile being edited.
 */
using DevExpress.Data.Filtering;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLandStudioV1;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DKS;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Fotoevolution;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixrevex;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Fuji;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.GenericXml;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Harrier;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.HPDesignJet;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Konica;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DLogicPrintrlab;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.GarlaRaDigital;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DalvoVik;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.OrderManagerLanrenex;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PCSServer;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrnMinilabAgfa;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Welsalio;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.ServicePhoto;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLabXml;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.WPS;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts;
using ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400;
using ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100;
using ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1;
using ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM;
using ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPW5000DW;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Kis;
using ValnoRa.DiLand.WindowsApp.Windows;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing.Printing;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers {
    /// <summary>
    /// Controller for OutputProfile objects. The base class receives the creatable types,
    /// controller actions, per-object actions, item filter and per-profile dialog actions from the
    /// overrides below.
    /// </summary>
    public class OutputProfileController : DomainObjectController<OutputProfile> {

        /// <summary>
        /// Set once by the constructor. When false, CanCreateNewObjects is false, the Export object
        /// action is not added, and the Windows printer registration action is withheld in
        /// AddActions.
        /// </summary>
        private bool canCreate = true;

        /// <summary>
        /// Passing false gives a view-only variant that cannot create, export or register. The
        /// default of true leaves those decisions to the system settings and licences.
        /// </summary>
        public OutputProfileController(bool canCreate = true) {
            this.canCreate = canCreate;
        }

        /// <summary>
        /// Both conditions must allow creation. A controller built with canCreate false returns
        /// false whatever the system setting says. With canCreate true, the system setting alone
        /// decides.
        /// </summary>
        public override bool CanCreateNewObjects {
            get {
                if (!this.canCreate) {
                    return false;
                }
                // Read on every call rather than cached, so a change to the setting affects the
                // next query.
                return DiLandApp.Core.SystemSettings.CanCreateNewOutputProfiles;
            }
        }

        /// <summary>
        /// Builds the dialog buttons for one profile. Each EditObjectPropertiesAction takes a
        /// caption resource key, sometimes a visibility predicate, and a handler that opens a modal
        /// dialog owned by owner. Channels and Volumes are always in the list. The other actions
        /// are added only when the profile, or the application's features, support them. The list
        /// is built again on each call, so it reflects the profile's current state.
        /// </summary>
        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj) {
            List<EditObjectPropertiesAction> actions = new List<EditObjectPropertiesAction>();
            // The direct cast throws InvalidCastException when obj is not an OutputProfile. Each
            // closure below captures this typed reference.
            var outputProfile = (OutputProfile)obj;
            actions.Add(new EditObjectPropertiesAction("S_Config_OutputProfiles_Channels", (s) => {
                // The view works on obj.Session cast to UnitOfWork, so channel edits share the
                // profile's unit of work. A session of any other kind throws here, when the button
                // is pressed.
                var view = new EditDomainObjectsView(new OutputProfileChannelController(outputProfile), (UnitOfWork)obj.Session);
                ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_Channels", view);
            }));
            // Gets the field list for the default-image-commands editor. A null or empty result
            // means the profile type has nothing to edit, and the action is left out.
            String defaultImageCommandsFields = outputProfile.GetDefaultImageCommandsFields();
            if (!String.IsNullOrEmpty(defaultImageCommandsFields)) {
                actions.Add(new EditObjectPropertiesAction(
                    "S_Config_OutputProfiles_DefaultImageCommands",
                    delegate(DependencyObject x) {
                        // Passes the field string straight through, so the editor shows only those
                        // fields of the profile. The final argument is passed as null.
                        EditObjectPropertiesProcessView content = new EditObjectPropertiesProcessView(
                            owner,
                            outputProfile,
                            defaultImageCommandsFields,
                            null
                            );

                        ViewUtils.OpenDialog(
                            owner,
                            "S_Config_OutputProfiles_DefaultImageCommands",
                            content,
                            delegate() {

                            });
                    }
                    ));
            }

            // This list-time check and the predicate on the action test the same property. The
            // action is built only for profiles that support shipping methods and also carries the
            // condition with it.
            if (outputProfile.SupportsShippingMethods) {
                actions.Add(new EditObjectPropertiesAction(
                    () => (outputProfile.SupportsShippingMethods),
                    "S_Config_OutputProfiles_ShippingMethods",
                    delegate(DependencyObject x) {
                        // Creates the category lazily in the profile's own session on first use.
                        // The editor therefore always gets a non-null category, and the new object
                        // lives in the same session as the profile.
                        if(outputProfile.ShippingMethodPresentationCategory == null) {
                            outputProfile.ShippingMethodPresentationCategory = new PresentationCategory(outputProfile.Session);
                        }
                        // The factory passed as the second argument creates each new
                        // ShippingMethod in whatever session the controller supplies. This view
                        // takes outputProfile.UnitOfWork rather than casting obj.Session.
                        var view = new EditPresentationCategoryView(new SimplePresentationController(
                            outputProfile.ShippingMethodPresentationCategory,
                            (s) => new ShippingMethod(s)),
                            outputProfile.UnitOfWork
                        );
                        ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_ShippingMethods", view);
                    }

                    ));
            }
            // Two different members are consulted. The action exists only when
            // GetSupportedUploadProfileTypes returns at least one type, but its predicate is
            // SupportsUploadProfiles.
            if (outputProfile.GetSupportedUploadProfileTypes().Count > 0) {                
                actions.Add(new EditObjectPropertiesAction(
                    () => (outputProfile.SupportsUploadProfiles),
                    "S_Config_OutputProfiles_UploadProfiles",
                    delegate(DependencyObject x) {
                        var view = new EditDomainObjectsView(new UploadProfileController(outputProfile), (UnitOfWork)obj.Session);
                        ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_UploadProfiles", view);
                    }
                ));
            }
            // Added for every profile. Whether it applies is left to the SupportsOrderTransfer
            // predicate instead of a list-time check.
            actions.Add(new EditObjectPropertiesAction(
                () => (outputProfile.SupportsOrderTransfer),
                "S_Config_OutputProfiles_Volumes",
                (a) => {
                    var view = new EditDomainObjectsView(new OutputProfileVolumeController(outputProfile), (UnitOfWork)obj.Session);
                    ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_Volumes", view);
                }
                ));
            // Needs the application-wide PrinterColorCorrections feature and the profile's own
            // support. Because both are checked here, the predicate is simply true.
            if (DiLandApp.Core.Features.PrinterColorCorrections && outputProfile.SupportsPrinterColorCorrections) {
                actions.Add(new EditObjectPropertiesAction(
                    () => (true),
                    "S_Config_OutputProfiles_PrinterColorCorrections",
                    delegate(DependencyObject x) {
                        // Uses the runtime class name, not the declared type. A
                        // DiLandOutputProfile instance gives "DiLandOutputProfile", so corrections
                        // are looked up by concrete class name together with the profile's Oid.
                        string domainObjectType = obj.GetType().Name;
                        var view = new EditDomainObjectsView(new PrinterColorCorrectionController(outputProfile.Oid, domainObjectType), (UnitOfWork)obj.Session);
                        ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_PrinterColorCorrections", view);
                    }
                    ));
            }
            // The is check also matches any subclass of DiLandOutputProfile, and each match gets
            // the Synchronize action.
            if (outputProfile is DiLandOutputProfile) {
                actions.Add(new EditObjectPropertiesAction(
                    () => (true),
                    "S_Config_OutputProfiles_Synchronize",
                    new Action<DependencyObject>((d) => {
                        // A ZenmeNix profile without a host cannot be synchronized, so the user is
                        // asked to check the input and nothing is stopped or started.
                        if (((DiLandOutputProfile)outputProfile).Host.IsNullOrEmpty()) {
                            ViewUtils.ShowMessage(owner, "S_Messages_PleaseVerifyTheInput", MessageBoxButton.OK);
                            return;
                        }
                        // The try covers creating the job, stopping the synchronizer and running
                        // the job. Start in the finally block therefore runs on every path,
                        // including when GetLocalSynchronizationJob throws before Stop was
                        // reached.
                        try {
                            // The job is built before the background synchronizer is stopped. An
                            // exception here skips both ExecuteJob calls.
                            var job = outputProfile.GetLocalSynchronizationJob(true, true);
                            // Stopping the background synchronizer is wrapped in a RelayJob and
                            // shown in the job window, and it is handed over before the
                            // synchronization job itself.
                            ExecuteJobWindow.ExecuteJob(owner, new RelayJob(() => {
                                DiLandApp.Core.OutputProfileLocalSynchronizer.Stop();
                            }));
                            ExecuteJobWindow.ExecuteJob(owner, job);
                        } finally {
                            // Restarts the background synchronizer whether the run succeeded,
                            // failed or threw.
                            DiLandApp.Core.OutputProfileLocalSynchronizer.Start();
                        }
                    })));
            }

            // Always holds at least the Channels and Volumes actions.
            return actions;
        }

        /// <summary>
        /// Adds controller-level actions on top of the base ones. Only the Windows printer
        /// registration action is decided here.
        /// </summary>
        protected override void AddActions(Action<DomainObjectControllerAction> add) {
            base.AddActions(add);
            var licensedFeatures = DiLandApp.Core.LicensedFeatures;
            // Needs canCreate and the system setting together. The limited edition check that
            // follows can then only turn it off.
            bool canCreateWindowsPrinters = this.canCreate && DiLandApp.Core.SystemSettings.CanCreateWindowsPrinterOutputProfile;
            if (DiLandApp.Core.IsRikordaLimited) {
                canCreateWindowsPrinters = false;
            }

            // Four conditions must all hold: the set-up setting, the result above, and either a
            // full licence or the specific Windows printer licence.
            if (DiLandApp.Core.SystemSettings.CanSetUpOutputProfiles) {
                if (canCreateWindowsPrinters) {
                    if (licensedFeatures.IsFullLicense || licensedFeatures.WindowsPrinterOutputProfile) {
                        add(new DomainObjectControllerAction("S_Config_OutputProfiles_RegisterWindowsPrinter", RegisterWindowsPrinters));
                    }
                }
            }
        }

        /// <summary>
        /// The export button is offered per profile only when this controller may create. A
        /// controller built with canCreate false shows only the base object actions.
        /// </summary>
        protected override void AddObjectActions(Action<DomainObjectControllerObjectAction> add) {
            base.AddObjectActions(add);
            if (canCreate) { 
                add(new DomainObjectControllerObjectAction("S_Buttons_Export", ExportOutputProfile));
            }
        }

        /// <summary>
        /// Returns the profile types the user may create. Duplicate captions can occur in the
        /// general path, for example Ixvono from the licence and from CanCreateIxvonoOutputProfile are
        /// separate checks.
        /// </summary>
        protected override ICollection<DomainObjectCreableType> GetCreableTypes() {
            // Checks a chain of editions in a fixed order, and the first one that matches returns
            // its own list. An install flagged as more than one edition therefore gets only the
            // list of the first match. For example, with IsFL and IsDAlbum both set, only the
            // three driver types of the IsFL branch come back.
            List<DomainObjectCreableType> types = new List<DomainObjectCreableType>();
            bool forceNormalInstaller = false;
            // Returns three driver-backed types with no feature or licence checks.
            if (DiLandApp.Core.SystemSettings.IsFL) {
                types.Add(new DomainObjectCreableType("Fuji ASK-400", (s) => new PrinterDriverOutputProfile(s, "Fuji ASK-400", typeof(FujiASK400PrinterDriver))));
                types.Add(new DomainObjectCreableType("Fuji Frontier-S DX100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier-S DX100", typeof(Epson_A.DX100PrinterDriver))));
                types.Add(new DomainObjectCreableType("Fuji Frontier DE100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier DE100", typeof(FujiDE100PrinterDriver))));
                return types;
            }
            // Two driver types are always offered in this branch. The other three each need their
            // own feature flag, and the branch returns without reaching the later checks.
            if (DiLandApp.Core.SystemSettings.SupportsOnlyEpsonAndFujiPrinters) {
                types.Add(new DomainObjectCreableType("Epson SL-D700", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D700", typeof(Epson_A.SLD700PrinterDriver))));
                if (DiLandApp.Core.Features.EpsonD800) {
                    types.Add(new DomainObjectCreableType("Epson SL-D800", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D800", typeof(Epson_A.SLD800PrinterDriver))));
                }

                if (DiLandApp.Core.Features.EpsonD1000) {
                    types.Add(new DomainObjectCreableType("Epson SL-D1000", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D1000", typeof(Epson_A.SLD1000PrinterDriver))));
                }

                if (DiLandApp.Core.Features.EpsonD500) {
                    types.Add(new DomainObjectCreableType("Epson SL-D500", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D500", typeof(Epson_A.SLD500PrinterDriver))));
                }

                // Added unconditionally in this branch, between the feature-gated entries.
                types.Add(new DomainObjectCreableType("Fuji Frontier-S DX100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier-S DX100", typeof(Epson_A.DX100PrinterDriver))));
                if (DiLandApp.Core.Features.FujiDE100) {
                    types.Add(new DomainObjectCreableType("Fuji Frontier DE100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier DE100", typeof(FujiDE100PrinterDriver))));
                }

                return types;
            }

            // With a Ixvono licence this edition offers only Ixvono, DSLab and SLServer; without it, the
            // wider list below is offered.
            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab) {
                if (DiLandApp.Core.LicensedFeatures.IxvonoOutputProfile) {
                    types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono")));
                    // DSLab and SLServer are both DiLandOutputProfile; only the name given at
                    // creation differs.
                    types.Add(new DomainObjectCreableType("DSLab", (s) => new DiLandOutputProfile(s) { Name = "DSLab" }));
                    types.Add(new DomainObjectCreableType("SLServer", (s) => new DiLandOutputProfile(s) { Name = "SLServer" }));
                    return types;
                }                
                
                // Reached only without the Ixvono licence. Ixvono is still offered, as the first
                // entry of the wider list.
                types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono")));
                types.Add(DomainObjectCreableType.FromType(typeof(WindowsPrinterOutputProfile)));
                types.Add(DomainObjectCreableType.FromType(typeof(FolderOutputProfile)));
                types.Add(DomainObjectCreableType.FromType(typeof(NoritsuOutputProfile)));
                types.Add(DomainObjectCreableType.FromType(typeof(DKSOutputProfile)));
                types.Add(DomainObjectCreableType.FromType(typeof(FujiOutputProfile)));
                types.Add(new DomainObjectCreableType("SureLab OrderController", (s) => new NoritsuOutputProfile(s, NoritsuOutputProfileDialect.SurelabOrderController)));
                // In this branch the four driver types are added as one block when the application
                // supports them. There is no per-model feature flag as in the general path, and no
                // category is passed.
                if (DiLandApp.Core.SupportsEpsonAndFujiPrinters || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Epson SL-D700", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D700", typeof(Epson_A.SLD700PrinterDriver))));
                    types.Add(new DomainObjectCreableType("Epson SL-D800", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D800", typeof(Epson_A.SLD800PrinterDriver))));
                    types.Add(new DomainObjectCreableType("Fuji Frontier-S DX100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier-S DX100", typeof(Epson_A.DX100PrinterDriver))));
                    types.Add(new DomainObjectCreableType("Fuji Frontier DE100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier DE100", typeof(FujiDE100PrinterDriver))));
                }
                types.Add(new DomainObjectCreableType("DSLab", (s) => new DiLandOutputProfile(s) { Name = "DSLab" }));
                types.Add(new DomainObjectCreableType("SLServer", (s) => new DiLandOutputProfile(s) { Name = "SLServer" }));
                types.Add(DomainObjectCreableType.FromType(typeof(GenericXmlOutputProfile)));
                // The PDF profile is offered only when a file of that name is present in the
                // application's base directory.
                if (DiLandApp.Core.FileExistsInBaseDirectory("Pdf.txt")) { 
                    types.Add(DomainObjectCreableType.FromType(typeof(PdfDocumentOutputProfile)));
                }                
                return types;
            }

            // A fixed list of seven types with no licence or feature checks.
            if (DiLandApp.Core.SystemSettings.IsQualanexTE) {
                types.Add(DomainObjectCreableType.FromType(typeof(FolderOutputProfile)));
                types.Add(DomainObjectCreableType.FromType(typeof(WindowsPrinterOutputProfile)));
                types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono")));
                types.Add(new DomainObjectCreableType("Epson SL-D700", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D700", typeof(Epson_A.SLD700PrinterDriver))));
                types.Add(new DomainObjectCreableType("Epson SL-D800", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D800", typeof(Epson_A.SLD800PrinterDriver))));
                types.Add(new DomainObjectCreableType("Fuji Frontier-S DX100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier-S DX100", typeof(Epson_A.DX100PrinterDriver))));
                types.Add(new DomainObjectCreableType("Fuji Frontier DE100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier DE100", typeof(FujiDE100PrinterDriver))));
                return types;
            }

            // This edition gets only Ixvono and the optional lab profiles. The Windows printer
            // registration action is also withheld from it in AddActions.
            if (DiLandApp.Core.IsRikordaLimited) {
                types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono")));
                if (DiLandApp.Core.SystemSettings.ShowUnicolorOutputProfile) {
                    types.Add(new DomainObjectCreableType("Unicolor", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.Unicolor)));
                }
                if (DiLandApp.Core.SystemSettings.ShowPhotorecOutputProfile) {
                    types.Add(new DomainObjectCreableType("Photorec", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.Photorec)));
                }
                if (DiLandApp.Core.SystemSettings.ShowExtracolorOutputProfile) {
                    types.Add(new DomainObjectCreableType("Extracolor", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.Extracolor)));
                }
                return types;
            }

            // Folder is always offered here; Ixvono and Windows printer need their licences.
            if (DiLandApp.Core.SystemSettings.IsDAlbum) {
                types.Add(DomainObjectCreableType.FromType(typeof(FolderOutputProfile)));
                if (DiLandApp.Core.LicensedFeatures.IxvonoOutputProfile) {
                    types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono")));
                }                
                if (DiLandApp.Core.LicensedFeatures.WindowsPrinterOutputProfile) {
                    types.Add(DomainObjectCreableType.FromType(typeof(WindowsPrinterOutputProfile)));
                }                
                return types;
            }

            // General path. The licence-driven entries are collected first. Their count then
            // decides, below, whether the settings-driven entries are considered at all.
            if (DiLandApp.Core.LicensedFeatures.IxvonoOutputProfile) {
                types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono")));
            }

            // Needs both the licence flag and the feature flag. The later settings-driven Citizen
            // entry checks only the feature flag.
            if (DiLandApp.Core.LicensedFeatures.CitizenOutputProfile && DiLandApp.Core.Features.Citizen) {
                types.Add(new DomainObjectCreableType("Citizen", (s) => new CitizenOutputProfile(s, "Citizen")));
            }

            if (DiLandApp.Core.LicensedFeatures.WindowsPrinterOutputProfile) {
                types.Add(DomainObjectCreableType.FromType(typeof(WindowsPrinterOutputProfile)));
            }

            // Once any licensed Ixvono, Citizen or Windows printer type has been added, the list is
            // finished with the ZenmeNix profile and returned. The settings-driven types below are
            // offered only when no such licence applies.
            if (types.Count > 0) {
                types.Add(DomainObjectCreableType.FromType(typeof(DiLandOutputProfile)));
                return types;
            }

            // Entries from here on carry a category. For example, an install with no edition flag
            // and no matching licence, but with CanCreateIxvonoOutputProfile set, gets Ixvono in
            // the MiniLab category as its first entry.
            if (DiLandApp.Core.SystemSettings.CanCreateIxvonoOutputProfile) {
                types.Add(new DomainObjectCreableType("Ixvono", (s) => new IxvonoOutputProfile(s, "Ixvono"), DomainObjectCreableTypeCategory.MiniLab));
            }
            if (DiLandApp.Core.SystemSettings.CanCreateWindowsPrinterOutputProfile) {
                types.Add(DomainObjectCreableType.FromType(typeof(WindowsPrinterOutputProfile), DomainObjectCreableTypeCategory.MiniLab));
            }
            // One setting unlocks five types. Three are in the Old category; SureLab
            // OrderController and OrderManagerLanrenex are in the WIP category.
            if (DiLandApp.Core.SystemSettings.CanCreateMinilabOutputProfiles) {
                types.Add(DomainObjectCreableType.FromType(typeof(NoritsuOutputProfile), DomainObjectCreableTypeCategory.Old));
                types.Add(DomainObjectCreableType.FromType(typeof(DKSOutputProfile), DomainObjectCreableTypeCategory.Old));
                types.Add(DomainObjectCreableType.FromType(typeof(FujiOutputProfile), DomainObjectCreableTypeCategory.Old));
                types.Add(new DomainObjectCreableType("SureLab OrderController", (s) => new NoritsuOutputProfile(s, NoritsuOutputProfileDialect.SurelabOrderController), DomainObjectCreableTypeCategory.WIP));
                types.Add(DomainObjectCreableType.FromType(typeof(OrderManagerLanrenexOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.SystemSettings.ShowFolderOutputProfile) { 
                // Uses the FromType overload that takes an int? value instead of a category,
                // passing 0.
                types.Add(DomainObjectCreableType.FromType(typeof(FolderOutputProfile), (int?)0));
            }

            if (DiLandApp.Core.SystemSettings.ShowFotoevolutionOutputProfile) {
                types.Add(DomainObjectCreableType.FromType(typeof(FotoevolutionOutputProfile), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.SystemSettings.ShowUnicolorOutputProfile) {
                types.Add(new DomainObjectCreableType("Unicolor", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.Unicolor), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.SystemSettings.ShowFotoServiceOutputProfile) {
                types.Add(new DomainObjectCreableType("FotoService", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.FotoService), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.SystemSettings.ShowPhotorecOutputProfile) {
                types.Add(new DomainObjectCreableType("Photorec", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.Photorec), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.SystemSettings.ShowExtracolorOutputProfile) {
                types.Add(new DomainObjectCreableType("Extracolor", (s) => new LuminSysOutputProfile(s, LuminSysKnownLab.Extracolor), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.SystemSettings.ShowPMILabOutputProfile) {
                types.Add(new DomainObjectCreableType("PMI Lab", (s) => new PMILabOutputProfile(s), DomainObjectCreableTypeCategory.Custom));
            }
            // Whatever the product family, this setting also adds the DiLandStudioV1 profile in
            // the WIP category.
            if (DiLandApp.Core.SystemSettings.CanCreateDiLandOutputProfiles) {
                // Family products get two separate DiLandOutputProfile entries. The DSLab factory
                // here sets no Name, while the SLServer factory sets Name to "SLServer". Other
                // products get a single entry from the type, built with the int overload and the
                // value 1.
                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
                    types.Add(new DomainObjectCreableType("DSLab", s => new DiLandOutputProfile(s)));
                    types.Add(new DomainObjectCreableType("SLServer", s => new DiLandOutputProfile(s) { Name = "SLServer" }));
                } else {
                    types.Add(DomainObjectCreableType.FromType(typeof(DiLandOutputProfile), 1));
                }
                types.Add(DomainObjectCreableType.FromType(typeof(DiLandStudioV1OutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            // The else-if means the same SureLab type is added at most once, whether the setting
            // or the licence enables it.
            if (DiLandApp.Core.SystemSettings.ShowSureLabOutputProfile || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(EpsonSureLabOutputProfile), DomainObjectCreableTypeCategory.MiniLab));
            } else if (DiLandApp.Core.LicensedFeatures.SupportsEpsonSLD3000) {
                types.Add(DomainObjectCreableType.FromType(typeof(EpsonSureLabOutputProfile), DomainObjectCreableTypeCategory.MiniLab));
            }
            if (DiLandApp.Core.SystemSettings.ShowLannelixOutputProfile || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(LannelixOutputProfile), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.SystemSettings.ShowDalvoVikOutputProfile || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(DalvoVikOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.SystemSettings.ShowServicePhotoOutputProfile || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(ServicePhotoOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            // KisPrinter is offered only when a Lanledor instance can be created.
            if (DiLandApp.Core.CanCreateLanleDorInstance()) {
                types.Add(new DomainObjectCreableType("KisPrinter", (s) => new PrinterDriverOutputProfile(s, "KisPrinter", typeof(KisPrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
            }
            if (DiLandApp.Core.LicensedFeatures.AlvovexOutputProfile) {
                types.Add(new DomainObjectCreableType("Alvovex", (s) => new AlvovexOutputProfile(s, "Alvovex"), DomainObjectCreableTypeCategory.MiniLab));
            }
            // Within this block, two of the six models are added whenever the block runs. The
            // other four each need their own feature flag.
            if (DiLandApp.Core.SupportsEpsonAndFujiPrinters || forceNormalInstaller) {
                if (DiLandApp.Core.Features.EpsonD500 || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Epson SL-D500", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D500", typeof(Epson_A.SLD500PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                }
                
                types.Add(new DomainObjectCreableType("Epson SL-D700", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D700", typeof(Epson_A.SLD700PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));

                if (DiLandApp.Core.Features.EpsonD800 || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Epson SL-D800", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D800", typeof(Epson_A.SLD800PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));

                }
                if (DiLandApp.Core.Features.EpsonD1000 || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Epson SL-D1000", (s) => new PrinterDriverOutputProfile(s, "Epson SL-D1000", typeof(Epson_A.SLD1000PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                }
                types.Add(new DomainObjectCreableType("Fuji Frontier-S DX100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier-S DX100", typeof(Epson_A.DX100PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                if (DiLandApp.Core.Features.FujiDE100 || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Fuji Frontier DE100", (s) => new PrinterDriverOutputProfile(s, "Fuji Frontier DE100", typeof(FujiDE100PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                }
                
            }
            // Gated only by its feature flag, outside the block above.
            if (DiLandApp.Core.Features.FujiASK400 || forceNormalInstaller) {
                types.Add(new DomainObjectCreableType("Fuji ASK-400", (s) => new PrinterDriverOutputProfile(s, "Fuji ASK-400", typeof(FujiASK400PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
            }
            if (DiLandApp.Core.SystemSettings.ShowHPDesignJetOutputProfile) {
                types.Add(DomainObjectCreableType.FromType(typeof(HPDesignJetOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.SystemSettings.IsKis || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(HarrierOutputProfile), DomainObjectCreableTypeCategory.Custom));
            }
            if (DiLandApp.Core.Features.SupportsWPS) {
                types.Add(DomainObjectCreableType.FromType(typeof(WPSOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.SystemSettings.IsQualanex || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(QualanexWholesaleLabOutputProfile), DomainObjectCreableTypeCategory.Custom));
                types.Add(DomainObjectCreableType.FromType(typeof(QualanexWholesaleLabXmlOutputProfile), DomainObjectCreableTypeCategory.Custom));
                types.Add(DomainObjectCreableType.FromType(typeof(PCSServerOutputProfile), DomainObjectCreableTypeCategory.Custom));
            }

            if (DiLandApp.Core.Features.MitsubishiCPW5000DW) {
                types.Add(new DomainObjectCreableType("Mitsubishi CP-W5000DW", (s) => new PrinterDriverOutputProfile(s, "Mitsubishi CP-W5000DW", typeof(MitsubishiCPW5000DWPrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
            }
            // Needs the Qualanex edition setting and the CX2 feature together.
            if (DiLandApp.Core.SystemSettings.IsQualanex && DiLandApp.Core.Features.CitizenCX2) {
                types.Add(new DomainObjectCreableType("CITIZEN CX-02", (s) => new PrinterDriverOutputProfile(s, "CITIZEN CX-02", typeof(CsjCx2StsPrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
            }
            if (DiLandApp.Core.Features.MitsubishiCPUSBM1) {
                types.Add(new DomainObjectCreableType("Mitsubishi CP-M1", (s) => new PrinterDriverOutputProfile(s, "Mitsubishi CP-M1", typeof(MitsubishiCPUSBM1PrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
            }
            // The base driver entry comes with this feature. Each of the two variant entries also
            // needs its own edition setting.
            if (DiLandApp.Core.Features.MitsubishiCPUSBXPM) {
                types.Add(new DomainObjectCreableType("Mitsubishi", (s) => new PrinterDriverOutputProfile(s, "Mitsubishi", typeof(MitsubishiCPUSBXPMPrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                if (DiLandApp.Core.SystemSettings.IsQualanex || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Mitsubishi SL", (s) => new PrinterDriverOutputProfile(s, "Mitsubishi SL", typeof(MitsubishiCPUSBXPMQualanexPrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                }
                if (DiLandApp.Core.SystemSettings.IsBrinera || forceNormalInstaller) {
                    types.Add(new DomainObjectCreableType("Mitsubishi Red", (s) => new PrinterDriverOutputProfile(s, "Mitsubishi Red", typeof(MitsubishiCPUSBXPMRedPrinterDriver)), DomainObjectCreableTypeCategory.MiniLab));
                }
            }
            // Here the feature flag alone is enough, unlike the licence-driven Citizen entry
            // earlier. This line is reached only when that earlier block added nothing.
            if (DiLandApp.Core.Features.Citizen) {
                types.Add(new DomainObjectCreableType("Citizen", (s) => new CitizenOutputProfile(s, "Citizen"), DomainObjectCreableTypeCategory.MiniLab));
            }
            if (DiLandApp.Core.SystemSettings.CanCreateIxrevexOutputProfile || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(IxrevexOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.Features.SelvaLor) {
                types.Add(DomainObjectCreableType.FromType(typeof(SelvaLorOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.LicensedFeatures.GarlaRaDigital || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(GarlaRaDigitalOutputProfile), DomainObjectCreableTypeCategory.Custom));
            }

            // Both types depend on one feature check, which is passed a version string rather than
            // a named flag.
            if (DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate("2018-04") || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(PdfDocumentOutputProfile), DomainObjectCreableTypeCategory.WIP));
                types.Add(DomainObjectCreableType.FromType(typeof(GenericXmlOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio || forceNormalInstaller) {
                types.Add(DomainObjectCreableType.FromType(typeof(WelsalioOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            if (DiLandApp.Core.Features.SupportsAgfa) {
                types.Add(DomainObjectCreableType.FromType(typeof(PrnMinilabAgfaOutputProfile), DomainObjectCreableTypeCategory.Old));
            }
            if (DiLandApp.Core.Features.SupportsDLogicPrintrlabOutputProfile) {
                types.Add(DomainObjectCreableType.FromType(typeof(DLogicPrintrlabOutputProfile), DomainObjectCreableTypeCategory.WIP));
            }
            // An install that enables none of these settings, features or licences gets an empty
            // list.
            return types;
        }


        /// <summary>
        /// Keeps profiles whose IsSystem property is true out of the listed items. Only profiles
        /// with IsSystem equal to false are shown.
        /// </summary>
        protected override CriteriaOperator GetItemsOperator() {
            return new BinaryOperator("IsSystem", false);
        }

        /// <summary>
        /// Object action behind the Export button. It asks for a target zip file and runs an
        /// ExportDataJob restricted to the chosen profile.
        /// </summary>
        private void ExportOutputProfile(DependencyObject owner, object arg) {
            // The as cast turns a null or non-profile argument into null, and the method then does
            // nothing.
            var outputProfile = arg as OutputProfile;
            if (outputProfile != null) {
                // The name is purged with underscores and dated, e.g. profile "Lab A" exported on
                // 5 March gives ZenmeNix_Lab_A_yyyy_MM_dd.zip with that day's date.
                var fileName = "ZenmeNix_" + StringUtils.Purge(outputProfile.Name, '_') + "_" + DateTime.Today.ToString("yyyy_MM_dd") + ".zip";
                // Offers the built file name with a .zip extension. A null result means the user
                // cancelled, and nothing is exported.
                var fileInfo = Base.Utils.DialogUtils.SelectFileToSave("ExportDataDirectory", fileName, null, ".zip");
                if (fileInfo != null) {
                    // The job receives the whole file info, and OutputProfileKey is set to the
                    // profile's Oid, so the export is limited to this one profile.
                    ExecuteJobWindow.ExecuteJob(owner, new ExportDataJob(fileInfo) { OutputProfileKey = outputProfile.Oid });
                }
            }
        }

        /// <summary>
        /// Lets the user pick installed Windows printers and turn them into profiles through
        /// RegisterWindowsPrintersJob.
        /// </summary>
        private void RegisterWindowsPrinters( DependencyObject owner) {
            // PrinterSettings.InstalledPrinters gives the names of the printers installed on this
            // machine, and the chooser lists those names.
            var content = new ChooserProcessView(PrinterSettings.InstalledPrinters, null, null, true);

            ViewUtils.OpenDialog(
                owner,
                "S_Config_OutputProfiles_RegisterWindowsPrinter_Title",
                "S_Config_OutputProfiles_RegisterWindowsPrinter_Help",
                content,
                () => {
                    // Runs when the dialog closes. With no printer selected, no job runs and no
                    // refresh is requested.
                    if (content.SelectedItems.Count > 0) {
                        // Keeps only the string items, which are the printer names taken from
                        // InstalledPrinters.
                        var windowsPrinters = content.SelectedItems.FilterByType<string>();
                        var job = new RegisterWindowsPrintersJob(windowsPrinters);
                        // Runs the job with RegisterWindowsPrintersJobResult as its result type.
                        // The third argument is passed as false.
                        ExecuteJobWindow.ExecuteJob<RegisterWindowsPrintersJobResult>(owner, job, false);
                        // Asks for a refresh after the job, so the profile list is reloaded and
                        // can show the newly registered printers.
                        this.OnRefreshRequested();
                    }
                });
        }
            
    }
  
}
