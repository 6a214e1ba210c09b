/*
 * Manages the frame catalog, a list of ProductFrame entries loaded through
 * DiLandApp.Core.GetFrames and saved to the repository's frames file, each with its own image
 * files. Import copies each chosen PNG in as the full image and derives three smaller images from
 * it, reusing or adding a catalog entry by Id. Delete removes entries and their four files. Both
 * save the catalog before UpdateData rebuilds the list box from GetFrames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView {
    public partial class EditFramesProcessView {

        readonly DirectoryInfoEx directory;
        public EditFramesProcessView() {

            this.InitializeComponent();
            directory = DiLandRepository.Current.FramesDirectory;
            this.UpdateData();
			this.Loaded += this.WhenLoaded;
		}

		void DeleteItem(object sender, RoutedEventArgs e) {
			IList selected = this.lb.SelectedItems;
			// Nothing is removed if the selection is empty or the prompt is declined.
			if (selected.Count > 0 && DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Config_DeleteSingleItemConfirmation"))) {

                var productFrames = DiLandApp.Core.GetFrames();
                var list = productFrames.Object;

                foreach (var item in selected) {
					var file = ((FrameworkElement)item).Tag as ProductFrame;
					// Files are deleted only when a catalog entry with the same Id is found; a
					// selected item without one is left untouched.
					var remove = list.FirstOrDefault(x => x.Id == file.Id);
					if (remove != null) {
						list.Remove(remove);
						file.TinyFile.SafeDelete();
						file.FullFile.SafeDelete();
						file.ThumbFile.SafeDelete();
						file.InsideCropFile.SafeDelete();
					}
				}
				// The catalog is saved once, after all removals, and then the list is rebuilt.
				productFrames.SaveTo(DiLandRepository.Current.FramesFile.FullName);

                this.UpdateData();
			}
		}

		void Import(object sender, RoutedEventArgs e) {
			ICollection<string> files = DialogUtils.SelectFilesToOpen("Frames", "Frames|*.png", null);
			if (files.Count == 0) {
				return;
			}

			ViewUtils.WaitUpdateProgress(this, 0, files.Count);
			ViewUtils.RunAsyncAction(this, delegate {
				int counter = 0;
				try {
                    var productFrames = DiLandApp.Core.GetFrames();
                    var list = productFrames.Object;
                    foreach (var fileName in files) {
						var import = new FileInfoEx(fileName);
						string name = import.Name;
						// Dot-prefixed names are skipped and do not advance progress.
						if (!name.StartsWith(".")) {
							string id = PathUtils.GetStrongPurgedFileName(name);
							// A name that maps to an existing Id reuses that entry, so its files
							// are overwritten and no duplicate is added.
							ProductFrame frame = list.FirstOrDefault(x => x.Id == id);
							if (frame == null) {
								frame = new ProductFrame {
									Id = id
								};
								list.Add(frame);
							}
							import.CopyTo(frame.FullFile.FullName, true);
							LeadtoolsImagingUtils.PrepareImage(frame.FullFile.FullName, frame.TinyFile.FullName, new ImageCorrection { MaxSize = 1000 });
							// The thumbnail is scaled from the tiny image, which is capped at 1000
							// pixels, so the tiny file must be written first.
							LeadtoolsImagingUtils.PrepareImage(frame.TinyFile.FullName, frame.ThumbFile.FullName, new ImageCorrection { MaxSize = 300 });
							// Prepare runs through RunSyncUI before IsOverlay and the image
							// rectangle are read below.
							DiLandApp.Core.RunSyncUI(delegate {
								frame.Prepare();
							});

							ValnoRa.Base.Imaging.Int32Rect? r = null;
							if (!frame.IsOverlay) {  // dilandoverlay frames are not resized, keep them with full size 
								r = new ValnoRa.Base.Imaging.Int32Rect(frame.ImageX, frame.ImageY, frame.ImageWidth, frame.ImageHeight);
							}
							// For regular frames, the full image is cropped to the ImageX, ImageY,
							// ImageWidth and ImageHeight rectangle before scaling to 500 pixels;
							// overlays get a null CropRect.
							LeadtoolsImagingUtils.PrepareImage(frame.FullFile.FullName, frame.InsideCropFile.FullName, new ImageCorrection { MaxSize = 500, CropRect = r });

							// Saving after every file keeps the entries already imported if a
							// later file throws and ends the loop.
							productFrames.SaveTo(DiLandRepository.Current.FramesFile.FullName);
							ViewUtils.WaitUpdateProgress(this, ++counter, files.Count);
						}
					}
				} catch (Exception ex) {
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

            var productFrames = DiLandApp.Core.GetFrames();
			List<ProductFrame> list = productFrames.Object;
			foreach (ProductFrame file in list) {
				// The Tag carries the frame itself, which DeleteItem reads back to find the
				// catalog entry.
				Grid grid = new Grid { Width = 250, Height = 250, Tag = file };

				Image img = new Image { Source = ImagingUtils.GetBitmapImage(file.ThumbFile.FullName) };
                
				
				// The thumbnail sits centered on a white background inside the 250-pixel cell.
				grid.Children.Add(
					new Border {
						Child = img,
						Background = System.Windows.Media.Brushes.White,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center,
					}
				);
				grid.DataContext = file;
				this.lb.Items.Add(grid);
			}
		}


		void WhenLoaded(object sender, RoutedEventArgs e) {
			// The view takes two thirds of the main window's size.
			this.Width = Application.Current.MainWindow.Width / 3 * 2;
			this.Height = Application.Current.MainWindow.Height / 3 * 2;
		}
	}
}
