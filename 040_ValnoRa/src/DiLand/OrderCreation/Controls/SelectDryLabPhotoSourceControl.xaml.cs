/*
 * Offers the sources an order's photos can be imported from and hands the chosen one to a
 * callback. The constructor fills one list with fixed device sources, optional online-transfer and
 * scanner entries, configured favourite directories, the desktop and every fixed drive. It fills a
 * second list with directories remembered in the recent-directories file. Named commands import
 * from the selected entry of either list, or from a directory picked in a dialog; each passes the
 * PhotoSource to onPhotoSource and then closes the dialog. Picking a directory through the dialog
 * also records it as recent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SelectDryLabPhotoSourceControl
    {
        private readonly Action<PhotoSource> onPhotoSource;
        private readonly RecentItemsManager recentItemsManager;
        private readonly CommandRegistry registry;

        public SelectDryLabPhotoSourceControl()
        {
            InitializeComponent();
            // Backed by the recent-opened-directories file. LoadRecentDirectories reads it, and
            // SelectAndImportFromDirectory and ClearRecentDirectories write it.
            recentItemsManager = new RecentItemsManager(DiLandApp.Core.FileSystemEntries.RecentOpenedDirsFile.FullName);

            // Both lists are filled here, before the other constructor assigns onPhotoSource; the
            // callback is read only when a command runs.
            LoadPhotoSources();
            LoadRecentDirectories();

            registry = new CommandRegistry(this);
            // Commands are looked up by these string names, so renaming one here breaks any
            // binding that uses the old name.
            registry.Register("SelectAndImportFromDirectory", SelectAndImportFromDirectory);
            registry.Register("ImportFromSource", ImportFromSource);
            registry.Register("ImportFromRecentDirectory", ImportFromRecentDirectory);
            registry.Register("ClearRecentDirectories", ClearRecentDirectories);
        }

        public SelectDryLabPhotoSourceControl(Action<PhotoSource> onPhotoSource)
            : this()
        {
            this.onPhotoSource = onPhotoSource;
        }

        public PhotoSource SelectedPhotoSource { get; private set; }

        private void AddFavoriteDirectorySources()
        {
            var favoriteDirectories = new List<string>
                                          {
                                              DiLandApp.Core.Settings.FavoriteDirectorySource1,                                             
                                              DiLandApp.Core.Settings.FavoriteDirectorySource2,
                                              DiLandApp.Core.Settings.FavoriteDirectorySource3,
                                              DiLandApp.Core.Settings.FavoriteDirectorySource4
                                          };

            // Only the fourth favourite carries a delete-printed-files flag. When that setting is
            // empty, a fresh GUID string is passed as the fallback key, so the dictionary gets a
            // key that no real directory path equals.
            var deletePrintedFilesPerDirectory = new Dictionary<string, bool>
                                                     {
                                                         {DiLandApp.Core.Settings.FavoriteDirectorySource4.OrDefault(Guid.NewGuid().ToString()), DiLandApp.Core.Settings.FavoriteDirectorySource4DeletePrintedFiles}
                                                     };

            foreach (var favoriteDirectory in favoriteDirectories)
            {
                // Blank favourite slots are skipped.
                if (string.IsNullOrEmpty(favoriteDirectory))
                    continue;

                var directory = new DirectoryInfoEx(favoriteDirectory);
                // A network directory is listed without checking that it exists; a local one must
                // exist.
                if (!(directory.IsNetworkDirectory || directory.Exists))
                    continue;

                var name = directory.Name;
                var deletePrintedFiles = false;
                // The lookup uses DirectoryInfoEx.FullName, so the flag applies only when that
                // equals the stored setting text exactly. Otherwise
                // DeleteOriginalSourceFilesAtEndOfOrder stays false.
                if (deletePrintedFilesPerDirectory.ContainsKey(directory.FullName))
                    deletePrintedFiles = deletePrintedFilesPerDirectory[directory.FullName];
                AddListBoxItem(PhotoSourcesListBox, name, new DirectoryPhotoSource(favoriteDirectory) { DeleteOriginalSourceFilesAtEndOfOrder = deletePrintedFiles });
            }
        }

        private void AddListBoxItem(ListBox listBox, string name, PhotoSource photoSource)
        {
            var listBoxItem = new ListBoxItem
                                  {
                                      Content = LocManager.GetString(name),
                                      Tag = photoSource
                                  };
            listBox.Items.Add(listBoxItem);

            // The first item added to a list becomes selected. This makes the memory-card entry
            // the default source and the first recent directory the default recent one.
            if (listBox.Items.Count == 1)
            {
                listBoxItem.IsSelected = true;
            }
        }

        private void ClearRecentDirectories()
        {
            recentItemsManager.Clear();
            // Reloading after Clear empties the list and collapses the recent panel.
            LoadRecentDirectories();
        }

        private void ImportFromRecentDirectory()
        {
            var selectedItem = RecentDirectoriesListBox.SelectedItem as ListBoxItem;
            if (selectedItem != null)
            {
                // Every item in both lists is added through AddListBoxItem, so Tag holds a
                // PhotoSource.
                var photoSource = (PhotoSource)selectedItem.Tag;
                onPhotoSource(photoSource);
                this.CloseDialog(null);
            }
        }

        private void ImportFromSource()
        {
            var selectedItem = PhotoSourcesListBox.SelectedItem as ListBoxItem;
            if (selectedItem != null)
            {
                var photoSource = (PhotoSource)selectedItem.Tag;
                onPhotoSource(photoSource);
                this.CloseDialog(null);
            }
        }

        private void LoadPhotoSources()
        {
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_MemoryCard", new RemovableMediaPhotoSource(new MemoryCardRemovableMediaBehaviour()));
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_UsbDevice", new RemovableMediaPhotoSource(new UsbDeviceRemovableMediaBehaviour()));
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_Disc", new RemovableMediaPhotoSource(new DiscRemovableMediaBehaviour()));
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_LocalNetwork", new LocalNetworkPhotoSource());
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_WiaDevice", new WiaDevicePhotoSource());
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_AndroidDevice", new AndroidDevicePhotoSource());
            // The online-transfer entry appears only when it is enabled in settings.
            if (DiLandApp.Core.Settings.OnlineFileTransfer)
            {
                AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_OnlineFileTransfer", new OnlineFileTransferPhotoSource());
            }
            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_Bluetooth", new BluetoothPhotoSource());
            AddFavoriteDirectorySources();                       
            // The scanner entry is added only when a hot-folder path is configured.
            if (DiLandApp.Core.Settings.ScannerHotFolder.HasContent())
                AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_Scanner", new ScannerPhotoSource());

            AddListBoxItem(PhotoSourcesListBox, "S_PhotoSources_Desktop", new DirectoryPhotoSource(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)));

            // Each fixed drive is listed under its root name, e.g. C:\, as a directory source for
            // its root folder.
            foreach (var drive in DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed))
                AddListBoxItem(PhotoSourcesListBox, drive.Name, new DirectoryPhotoSource(drive.RootDirectory.FullName));
        }

        private void LoadRecentDirectories()
        {
            RecentDirectoriesListBox.Items.Clear();
            // Entries that are null, empty or whitespace only are dropped before any DirectoryInfo
            // is built.
            foreach (var dirPath in recentItemsManager.GetItems().Where(x => StringUtils.OrDefault(x, "").Trim().HasContent()))
            {
                // A path that DirectoryInfo rejects throws here and is skipped silently, so one
                // bad entry doesn't stop the rest from loading.
                try
                {
                    var dirInfo = new DirectoryInfo(dirPath);
                    AddListBoxItem(RecentDirectoriesListBox, dirInfo.Name, new DirectoryPhotoSource(dirInfo.FullName));
                }
                catch
                {
                }
            }

            // The panel is only ever collapsed here; no code in this class shows it again.
            if (RecentDirectoriesListBox.Items.Count == 0)
                RecentDirectoriesPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void SelectAndImportFromDirectory()
        {
            var dirInfo = DialogUtils.SelectDirectory("SelectDirectoryForDryLabOrder");
            if (dirInfo != null)
            {
                // Recorded before the callback runs, so the directory is remembered even if
                // onPhotoSource throws.
                recentItemsManager.AddRecentItem(dirInfo.FullName);
                var directoryPhotoSource = new DirectoryPhotoSource(dirInfo.FullName);
                onPhotoSource(directoryPhotoSource);
                this.CloseDialog(null);
            }
        }
    }
}
