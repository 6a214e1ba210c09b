/*
 * Album name step. Confirm trims the entered name and rejects it if empty. Otherwise it stores the
 * trimmed name in the navigator's shared view state and returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using DevExpress.Data;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    public class PhotoStorageTypeAlbumNameView : OrderViewBase, IConfirmable {

        private TextBox albumNameTextBox;

        static PhotoStorageTypeAlbumNameView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PhotoStorageTypeAlbumNameView), new FrameworkPropertyMetadata(typeof(PhotoStorageTypeAlbumNameView)));
        }

        public bool Confirm() {
            // Trimming makes input of only spaces count as empty, and "  Mare " is stored as
            // "Mare".
            string albumName = this.albumNameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(albumName)) {
                this.albumNameTextBox.Focus();
                ViewUtils.DisplayMessage(this, "Il nome dell'album non è stato inserito!");
            } else {
                OrderViewState viewState = ViewNavigator.ViewState;
                viewState.PhotoStorageAlbumName = albumName;  
                return true;
            }

            return false;
        }

        public override void OnFocused() {
            base.OnFocused();

            // Puts the cursor in the album name field when the step becomes active.
            this.albumNameTextBox.Focus();
        }

        public override void OnApplyTemplate() {

            base.OnApplyTemplate();

            // Confirm and OnFocused depend on this part being found.
            this.albumNameTextBox = (TextBox)this.GetTemplateChild("PART_AlbumNameTextBox");

        }
    }
}
