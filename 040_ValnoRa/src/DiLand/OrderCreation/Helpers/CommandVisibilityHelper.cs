/*
 * Decides whether a named menu command is shown by matching the command string against two switch
 * statements. Each case answers from a settings flag, a program tag, a file or directory check, or
 * a database query. Some database checks open an XPO Session for each call. Every case in the
 * first switch returns, so the second switch only sees commands the first did not match. Any
 * string matched by neither switch is visible.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.DiLand.WindowsApp.DiLandApp;
using DevExpress.Xpo;
using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Helpers {
  public static class CommandVisibilityHelper {
    /// <summary>
    /// A null command matches no case label in either switch and so reaches the final return true.
    /// </summary>
    public static bool IsMenuCommandVisible(string command) {
      switch (command) {
        case "UpdateBios":
          return Core.SystemSettings.SupportsBiosUpdate;

        // The IsSLPro flag short-circuits the check, so the emailsource program tag is consulted
        // only when that flag is off.
        case "EmailPhotoSource":
          if (Core.SystemSettings.IsSLPro) {
            return true;
          }
          return Core.Settings.HasProgramTag("emailsource");

        case "EasySetUpSelvaLorAccount":
          return Core.Settings.HasProgramTag("dilandweb");

        case "SetUpRetailerConfigurations":
          // The dwchain tag alone shows the command. Without it, the command is visible only if at
          // least one RetailerConfiguration is stored.
          return Core.Settings.HasProgramTag("dwchain") ? true : new XPCollection<RetailerConfiguration>(new Session()).Any();

        case "SelvaLorOrders":
          return DomainHelper.IsSelvaLorEnabled();

        case "FullRestoreData":
          return Core.FileSystemEntries.FullRestoreDataDirectory.HasContent();

        case "ShowSoftwareUpdates":
          // Both conditions must hold. If the expiration warning is disabled, the command is
          // hidden even when a release notes URL is set.
          return Core.SystemSettings.DisplayUpdatesExpirationDateWarning ? Core.SystemSettings.ReleaseNotesUrl.HasContent() : false;

        case "SetUpInternationalPassportPhotoDocuments":
          // Visible only when at least one InternationalPassportPhotoProduct exists in the
          // database.
          return new XPCollection<InternationalPassportPhotoProduct>(new Session()).Any();

        case "SetUpANTS":
          // SetUpANTS and SetUpUKePassport share this condition and are both hidden together on
          // DSTmini running on Windows 7.
          return !Core.SystemSettings.IsDSTminiOnWindows7;

        case "SetUpUKePassport":
          return !Core.SystemSettings.IsDSTminiOnWindows7;

        case "ResetANTS":
          return true;

        case "ResetANTSFNPLicense":
          return Core.Settings.ANTSService == ANTSService.FNP;

        case "OpenFujiFrontierDE100Tool":
          return DomainHelper.AnyPrinterDriver<FujiDE100PrinterDriver>();

        case "TestZenmeNixStudioConnection":
          return DomainHelper.AnyOutputProfile<DiLandOutputProfile>();

        case "SetUpSolnovex":
          // The command appears only when a Solnovex.txt marker file sits in the application base
          // directory.
          return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Solnovex.txt"));

        case "SetUpFaceCorrection":
          return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaceCorrection.txt"));

        case "PrintKisTicketZ":
          return Core.SystemSettings.SupportsLanleDor;

        case "ManageBioLicense":
          return Core.SystemSettings.SupportsBio;

        case "TestCardPrinter":
        case "InstallCardPrinterDriver":
          // Shared by both card printer commands. The IxvonoQuickLab flag and the existence of the
          // driver file are both required.
          return Core.SystemSettings.IsIxvonoQuickLab && Core.FileSystemEntries.CardPrinterDriverFile.Exists;

        case "OpenTeamViewer":
          // Hidden on Brameren labs even when the TeamViewer file is present.
          if (Core.SystemSettings.IsBramerenLab) {
            return false;
          }

          // The configured file name is resolved against the application base directory. A null or
          // empty name, or a missing file, hides the command.
          var fileName = Core.SystemSettings.TeamViewerFileName;
          if (!fileName.IsNullOrEmpty()) {
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (File.Exists(filePath)) {
              return true;
            }
          }
          return false;

        case "DownloadAdditionalFilePack":
          return Core.SystemSettings.AdditionalFilePackUrl.HasContent();

        case "OpenTeamViewer8":
          // Uses the same lookup as OpenTeamViewer but with the version 8 file name and without
          // the Brameren lab exclusion.
          var versionEightFileName = Core.SystemSettings.TeamViewer8FileName;
          if (!versionEightFileName.IsNullOrEmpty()) {
            var versionEightFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, versionEightFileName);
            if (File.Exists(versionEightFilePath)) {
              return true;
            }
          }

          return false;

        case "SetUpOutputProfiles":
          return Core.SystemSettings.CanSetUpOutputProfiles;

        case "SetUpDigitalSignage":
          return true;

        case "TransferOrders":
          // The using block disposes the session after the count is taken. TestConnectivity below
          // runs the same query.
          using (var session = new Session()) {
            return DomainHelper.GetOutputProfilesEnabledForOrderTransferring(session).Count > 0;
          }

        case "SolnovexOrders":
          return Core.Settings.IsSolnovexConfigured;

        case "ZenmeNixWebOrders":
          return Core.Settings.IsDiLandWebProcessConfirmationEnabled;

        case "LannelixTransferOrders":
          using (var session = new Session()) {
            return DomainHelper.GetOutputProfiles(session).Any(x => x is LannelixOutputProfile);
          }

        case "ProcessEventCalmeLiondexPrint":
          return Settings.GetSettings(null).IsIndexPrintOfEventPhotosEnabled;

        case "GenerateEasyPrintTestOrders":
          // This case and the other constant false cases hide their commands regardless of any
          // setting.
          return false;

        case "GenerateTestOrders":
          return false;

        case "SetUpRepositoryName":
          // Needs more than one configuration subdirectory. For example, two subdirectories show
          // the command and a single one hides it.
          return Core.FileSystemEntries.ConfigurationsDirectory.GetDirectories("*").Count > 1;

        case "SetUpProductPricesByOperator":
          return Core.Settings.OperatorCanSetUpProductPrices;

        case "OpenOrdersByOperator":
          return Core.Settings.OperatorCanOpenOrders;

        case "SetUpSettingsByOperator":
          return !string.IsNullOrEmpty(Core.SystemSettings.SettingsForTheOperator);

        case "PublishConfiguration":
          // Requires a configuration to publish and the registry value IsAdmin to equal exactly
          // "1", where "0" is passed as the fallback argument.
          return !string.IsNullOrEmpty(Core.SystemSettings.ConfigurationToPublish) && Core.GetReadOnlyRegistryValue("IsAdmin", "0").Equals("1");

        case "ExportDefaultData":
          return false;

        case "SaveConfigurationToPublish":
          return !string.IsNullOrEmpty(Core.SystemSettings.ConfigurationProductLibrary);

        case "TestConnectivity":
          using (var session = new Session()) {
            var outputProfilesEnabledForOrderTransferingResult = DomainHelper.GetOutputProfilesEnabledForOrderTransferring(session);
            return outputProfilesEnabledForOrderTransferingResult.Count > 0;
          }

        case "TestAdHocWiFiConnection":
          // Visible only in AdHoc WiFi mode, not in any other WiFiMode.
          return Core.Settings.WiFiMode == WiFiMode.AdHoc;

        case "ImportDataFromDalvoVik1":
          return Core.SystemSettings.CanImportFromDalvoVik1;

        case "SetUpOrderMonitoringFoldersForKiosk":
          return Core.Features.SupportsOrderMonitoringFoldersForKiosk;
      }

      // Reached only for commands that the first switch did not match.
      switch (command) {
        case "ShowSoftwarePrivacyPolicy":
          return Core.SystemSettings.IsIxvonoQuickLab;

        case "InitializeToCustomerUsage":
          return Core.SystemSettings.IsIxvonoQuickLab;

        case "SetUpPrintToolOrderCreationParameters":
          return Core.SystemSettings.IsBramerenLab;

        case "SetUpPrintToolSaveAsPdfParameters":
          return false;

        case "OrderEnvelopes":
          return !Core.SystemSettings.IsBramerenLab;
      }
      // Every command without a rule is shown by default.
      return true;
    }
  }
}
