/*
 * Shows the PNG cliparts in the repository's clipart directory as thumbnails in a list box, and
 * lets the user import or delete them. Each clipart is a full image plus a "-TINY.png" copy. The
 * list is built only from the tiny copies. Import writes both files in a background action and
 * then rebuilds the list; delete removes both files of each selected entry and then rebuilds it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using System.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView {
    public partial class EditClipartsProcessView {

        readonly DirectoryInfoEx directory;
        public EditClipartsProcessView() {
			
			this.InitializeComponent();
            directory = DiLandRepository.Current.ClipartsDirectory;
            this.UpdateData();
			this.Loaded += this.WhenLoaded;
		}

		void DeleteItem(object sender, RoutedEventArgs e) {
			IList selected = this.lb.SelectedItems;
			// Nothing happens if the selection is empty or the user declines the prompt.
			if (selected.Count > 0 && DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Config_DeleteSingleItemConfirmation"))) {
				foreach (var item in selected) {
					// The Tag is the ProductClipart built in UpdateData, which carries only the
					// Id.
					var file = ((FrameworkElement)item).Tag as ProductClipart;
					file.TinyFile.SafeDelete();
					file.FullFile.SafeDelete();
				}
				this.UpdateData();
			}
		}

		void Import(object sender, RoutedEventArgs e) {
			var files = DialogUtils.SelectFilesToOpen("Cliparts", "Cliparts|*.png", null);
			if (files.Count == 0) {
				return;
			}

			ViewUtils.WaitUpdateProgress(this, 0, files.Count);
			ViewUtils.RunAsyncAction(this, delegate {
				int counter = 0;
				try {
					foreach (var fileName in files) {
						var import = new FileInfoEx(fileName);
						string name = import.Name;
						// Names starting with a dot are skipped and do not advance the progress
						// counter.
						if (!name.StartsWith(".")) {
							var id = PathUtils.GetStrongPurgedFileName(name);
							var clipart = new ProductClipart() { Id = id};
							import.CopyTo(clipart.FullFile.FullName, true);
							// The tiny copy is capped at 100 pixels, matching the 100x100 cells
							// built in UpdateData.
							LeadtoolsImagingUtils.PrepareImage(clipart.FullFile.FullName, clipart.TinyFile.FullName, new ImageCorrection { MaxSize = 100 });
							
							ViewUtils.WaitUpdateProgress(this, ++counter, files.Count);
						}
					}
				} catch (Exception ex) {
					// An exception ends the loop, so later files are not imported. The message is
					// posted to the dispatcher so the box opens on the UI thread.
					Application.Current.Dispatcher.InvokeAsync(delegate {
						MessageBox.Show(ex.ToString());
					});
				}
			}, () => {
				this.UpdateData();
			});

		}


		void UpdateData() {
			this.lb.Items.Clear();
            
            var directoryFiles = directory.GetFiles("*-TINY.png");
            foreach (var file in directoryFiles) {
				// The Id is rebuilt from the tiny file's name; for example, "star-TINY.png"
				// becomes "star.png" and then "star".
				var grid = new Grid { Width = 100, Height = 100, Tag=new ProductClipart() { Id = Path.GetFileNameWithoutExtension(file.Name.Replace("-TINY.png", ".png")) } };


				var img = new Image { Source = ImagingUtils.GetBitmapImage(file.FullName) };
				grid.Children.Add(img);
				grid.DataContext = file;
				this.lb.Items.Add(grid);
			}
		}

		void WhenLoaded(object sender, RoutedEventArgs e) {
			// This sizes the view to two thirds of the main window; for example, a width of 1200
			// gives 800.
			this.Width = Application.Current.MainWindow.Width / 3 * 2;
			this.Height = Application.Current.MainWindow.Height / 3 * 2;
		}
	}
}
