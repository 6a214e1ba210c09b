/*
 * Code-behind for the settings page. Each button handler opens a dialog that edits one area:
 * cliparts, products, themes, frames, envelopes, printer status, general settings or printer
 * settings. Customer mode hides FullPanel, shows UserPanel and trims the list of editable
 * settings. Log export shows a wait overlay and asks SelectDirManager for a folder; its Selected
 * or Discarded handler hides the overlay again. Unloading the view stops the manager's polling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ValnoRa.Base;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    public partial class SettingsProcessView : UserControl
    {
        /// <summary>
        /// One manager per view, created with the page; its timer ticks from construction but does
        /// nothing until Open arms it.
        /// </summary>
        private readonly SelectDirManager selectDirManager = new SelectDirManager();

        public SettingsProcessView()
        {
            InitializeComponent();

            // Exactly one of the two panels is visible, chosen once at construction; a later
            // change to IsInCustomerMode is not reflected.
            FullPanel.Visibility = (DiLandApp.Core.IsInCustomerMode) ? Visibility.Collapsed : Visibility.Visible;
            UserPanel.Visibility = (!DiLandApp.Core.IsInCustomerMode) ? Visibility.Collapsed : Visibility.Visible;

            // Without this, the manager's timer would keep firing after the page is gone.
            Unloaded += SettingsProcessView_Unloaded;

            selectDirManager.Selected += selectDirManager_Selected;
            selectDirManager.Discarded += selectDirManager_Discarded;
        }

        private void ChangeCliparts(object sender, RoutedEventArgs e)
        {
            var view = new EditClipartsProcessView();

            ViewUtils.OpenDialog(this, "S_Config_Settings_SetUpCliparts", view, () => { });
        }

        private void ChangeInitialParameters(object sender, RoutedEventArgs e)
        {
            var settings = DiLandApp.Core.Settings;
            // Comma-separated names of Settings properties for the generic editor: customers edit
            // only these two, other users also the two fields appended below.
            var properties = "Language,ProductNameUnitOfMeasure";
            if (!DiLandApp.Core.IsInCustomerMode)
            {
                properties += ",NumberOfDaysBeforeOrdersElimination,AutoRedEyeCorrectionMode";
            }

            var view = new EditObjectPropertiesProcessView(settings, properties);
            // The view edits the live Settings object directly; the first callback persists it
            // with Save, while the second calls LoadSettings instead of saving.
            ViewUtils.OpenDialog(this, "S_Config_InitialParameters", view, () =>
            {
                settings.Save();
            }, () =>
            {
                DiLandApp.Core.LoadSettings();
            });
        }

        private void ChangePrinterParameters(object sender, RoutedEventArgs e)
        {
            var settings = DiLandApp.Core.Settings;

            var view = new EditObjectPropertiesProcessView(settings, "IxvonoResolution,RX1ColorProfile,DS40ColorProfile,DS620ColorProfile,DS80ColorProfile,DS80DUPColorProfile,PrintCutHelpers");
            ViewUtils.OpenDialog(this, "S_Config_SetUpPrintToolOutputProfileParameters", view, () =>
            {
                settings.Save();
            }, () =>
            {
                DiLandApp.Core.LoadSettings();
            });
        }

        private void ChangeProducts(object sender, RoutedEventArgs e)
        {
            var view = new EditProductsProcessView();

            ViewUtils.OpenDialog(this, "S_prodotti", view, () => { });
        }

        private void ChangeThemes(object sender, RoutedEventArgs e) 
        {
            // The themes object is fetched once and shared with the view, so the save callback
            // writes whatever the view changed in it.
            var themes = DiLandApp.Core.GetThemes();
            var view = new EditThemesProcessView(themes);

            ViewUtils.OpenDialog(this, "S_Config_Settings_SetUpQuickBookThemes", view, () =>
            {
                DiLandApp.Core.SaveThemes(themes);
            });
        }

        private void ChangeFrames(object sender, RoutedEventArgs e)
        {
            var view = new EditFramesProcessView();

            ViewUtils.OpenDialog(this, "S_Config_Settings_SetUpProductFrames", view, () => { });
        }

        private void OrderEnvelopes(object sender, RoutedEventArgs e)
        {
            var view = new OrderEnvelopesView(false);

            ViewUtils.OpenDialog(this, "S_Views_OrderEnvelopes_Title", view, () => { });
        }
		
        private void ExportLogs(object sender, RoutedEventArgs e)
        {
            // The overlay stays until selectDirManager raises Selected or Discarded; "ExportLogs"
            // is the id under which the last chosen folder is remembered.
            ViewUtils.DisplayWait(this);
            selectDirManager.Open("ExportLogs");
        }

        private void PrintersStatus(object sender, RoutedEventArgs e)
        {
            var view = new PrintersStatusView();
            ViewUtils.OpenDialog(this, "S_Config_Settings_PrintersStatus", view, () => { });
        }

        #region selectDirManager

        private void selectDirManager_Discarded(object sender, EventArgs e)
        {
            // Discarded can be raised on the timer thread, so hiding the overlay is marshalled to
            // this control's dispatcher.
            Dispatcher.InvokeAsync(() => ViewUtils.HideWait(this));
        }

        private void selectDirManager_Selected(object sender, SelectedDirEventArgs e)
        {
            // This is raised from the timer callback, so the compression runs off the UI thread
            // and only the message and overlay work goes through the dispatcher; success or
            // failure picks which message id is shown.
            bool success = DiLandApp.Core.Server.CompressFolder(DiLandRepository.Current.LogsDirectory.FullName, e.SelectedDirectory);

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (success)
                {
                    MessageBox.Show(ValnoRa.Base.Lang.LocManager.GetString("S_Views_FinalMessage_Message"));
                }
                else
                {
                    MessageBox.Show(ValnoRa.Base.Lang.LocManager.GetString("S_Views_FatalErrorOrderCancellation_Message"));
                }
                ViewUtils.HideWait(this);
            });
        }

        #endregion

        #region private methods

        private void SettingsProcessView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the timer, so this manager cannot poll again even if the page is loaded
            // again.
            selectDirManager.End();
        }
        
        #endregion
    }
}
