/*
 * Lists the image files with one extension from a fixed folder, and lets the user import files or
 * a whole folder into it, delete files and pick one. The constructor registers four named commands
 * and calls UpdateData. UpdateData rebuilds the list from disk every time and wraps each file in a
 * GenericImageViewModel that records whether the acceptImage predicate passed. At first only
 * accepted images are shown; after any import, rejected ones are listed too, faded. The selection
 * is kept in defaultValue, so each rebuild reselects the same file by full path or file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public class GenericImageViewModel
    {
        public GenericImageViewModel(string fullName, bool isAccepted)
        {
            this.FullName = fullName;
            this.IsAccepted = isAccepted;
        }
        public string FullName { get; private set; }
        public bool IsAccepted { get; private set; }
        /// <summary>
        /// File name with its extension; UpdateData matches it against defaultValue as well as
        /// FullName.
        /// </summary>
        public string Name { get { return System.IO.Path.GetFileName(this.FullName); } }
        /// <summary>
        /// Rejected images stay in the list but are faded: 1.0 when accepted, 0.4 otherwise.
        /// </summary>
        public double Opacity
        {
            get
            {
                if(this.IsAccepted)
                {
                    return 1.0;
                }
                else
                {
                    return 0.4;
                }
            }
        }

        /// <summary>
        /// Opens and decodes the file again on every read, fitted to a 200 by 200 size, with no
        /// caching. Any exception returns null, so an unreadable file shows no preview.
        /// </summary>
        public BitmapSource PreviewImage
        {
            get
            {
                try
                {
                    return ImagingUtils.OpenResizedBitmapSource(this.FullName, new Size(200, 200), ImageDecodeResizeMode.Inner);
                }
                catch
                {
                    return null;
                }
            }
        }
    }
    /// <summary>
    /// Interaction logic for SelectConfigImageProcessView.xaml
    /// </summary>
    public partial class SelectConfigImageProcessView : UserControl, IConfirmable
    {
        private readonly DirectoryInfoEx directory;
        private readonly string extension;
        /// <summary>
        /// True until the first import. After that, UpdateData also lists files that fail
        /// acceptImage.
        /// </summary>
        private bool showAcceptedOnly = true;
        private Func<string, bool> acceptImage;
        private readonly CommandRegistry registry;
        /// <summary>
        /// File name or full path to select after a rebuild. UpdateData first overwrites it with
        /// the current selection.
        /// </summary>
        private string defaultValue;
        private readonly string usedDirectoryId;
        /// <summary>
        /// Replaced with a new list on every UpdateData and set as the list box's ItemsSource.
        /// </summary>
        private List<GenericImageViewModel> items;
        public SelectConfigImageProcessView()
        {
            
            this.InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so that InitializeComponent has created lb
        /// before UpdateData uses it.
        /// </summary>
        public SelectConfigImageProcessView(string directoryPath, string usedDirectoryId, string extension, string defaultValue, Func<string, bool> acceptImage) : this()
        {
            this.directory = new DirectoryInfoEx(directoryPath, true);
            this.usedDirectoryId = usedDirectoryId;
            this.extension = extension;
            this.defaultValue = defaultValue;
            this.acceptImage = acceptImage;
            this.registry = new CommandRegistry(this);
            this.registry.Register("ImportFromFiles", this.ImportFromFiles);
            this.registry.Register("ImportFromFolder", this.ImportFromFolder);
            this.registry.Register("Delete", this.Delete);
            this.registry.Register("SelectNone", this.SelectNone);
            this.UpdateData();
        }
        /// <summary>
        /// Null when nothing is selected. With several items selected, WPF's SelectedItem gives the
        /// first one.
        /// </summary>
        public string SelectedFullName
        {
            get
            {
                if (this.lb.SelectedItem == null)
                {
                    return null;
                }
                return (this.lb.SelectedItem as GenericImageViewModel).FullName;
            }
        }

        /// <summary>
        /// Shows the localized message and refuses confirmation when the predicate rejects the
        /// selected path.
        /// </summary>
        public bool Confirm()
        {
            if(!this.acceptImage(this.SelectedFullName))
            {
                ViewUtils.ShowMessage(this, "S_Config_ImageIncorrectRatioMessage", MessageBoxButton.OK);
                return false;
            }
            return true;
        }
        public void SelectNone()
        {
            this.lb.SelectedItem = null;
        }
        /// <summary>
        /// Does nothing when no item is selected. Files are deleted only after the user confirms,
        /// and the list is then rebuilt from disk.
        /// </summary>
        private void Delete()
        {
            if(this.lb.SelectedItems.Count > 0)
            {
                ViewUtils.ShowConfirmation(this, "S_Config_DeleteSelectedItems", () =>
                    {
                        foreach(GenericImageViewModel item in this.lb.SelectedItems)
                        {
                            FileUtils.SafeDeleteFile(item.FullName);
                        }
                        this.UpdateData();
                    });
                
            }
        }
        /// <summary>
        /// No copy is made when the file returned by GetExistingOrUniqueChildFile already exists.
        /// Otherwise the source is copied to that path, with overwrite enabled.
        /// </summary>
        private void ImportFile(string filePath)
        {
            FileInfoEx sourceFile = new FileInfoEx(filePath);
            FileInfoEx generalFileName = directory.GetExistingOrUniqueChildFile(sourceFile);
            if(!generalFileName.Exists)
            {
                System.IO.File.Copy(filePath, generalFileName.FullName, true);
            }
        }
        private void ImportFromFiles()
        {
            // For the extension ".png" the filter is "*.png|*.png": the same wildcard serves as
            // both the label and the pattern.
            string filter = "*" + this.extension + "|*" + this.extension;
            var result = DialogUtils.SelectFilesToOpen(this.usedDirectoryId, filter);
            if(result != null && result.Count > 0)
            {
                foreach(string file in result)
                {
                    this.ImportFile(file);
                }
                // Imported files may fail acceptImage, so rejected files are shown as well, faded,
                // instead of seeming to vanish.
                this.showAcceptedOnly = false;
                this.UpdateData();
            }
        }
        private void ImportFromFolder()
        {
            // This local variable hides the field: files are read from the chosen folder and
            // copied into the field's directory.
            var directory = DialogUtils.SelectDirectory(this.usedDirectoryId);
            if(directory != null)
            {
                foreach(FileInfoEx file in directory.GetFiles("*" + this.extension))
                {
                    this.ImportFile(file.FullName);
                }
                this.showAcceptedOnly = false;
                this.UpdateData();
            }
        }
        private void UpdateData()
        {
            // Saves the selection before ItemsSource is replaced, so the same file is reselected
            // after the rebuild.
            if(this.SelectedFullName != null)
            {
                this.defaultValue = this.SelectedFullName;
            }
            // The predicate runs once per matching file on every rebuild.
            items = this.directory.GetFiles("*" + this.extension).Select(x => new GenericImageViewModel(x.FullName, this.acceptImage(x.FullName))).ToList();
            if(this.showAcceptedOnly)
            {
                items = items.Where(x => x.IsAccepted).ToList();
            }
            // The first match wins. For example, defaultValue "logo.png" matches any item whose
            // Name is logo.png, whatever its folder. With no match, nothing is selected.
            GenericImageViewModel itemToSelect = items.FirstOrDefault(x => x.Name == this.defaultValue || x.FullName == this.defaultValue);
            this.lb.ItemsSource = items;
            if(itemToSelect != null)
            {
                this.lb.SelectedItem = itemToSelect;
            }
        }

    }
}
