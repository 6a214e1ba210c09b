/*
 * Collects photo paths for an order from a file dialog, a folder picker and drag and drop, and
 * hands them to the navigator's view state. Every source goes through Add, which filters by
 * extension, expands folders and refreshes the count message. The required range comes from the
 * selected product in WhenLoaded, and ConfirmView and the message both read its minimum.
 * ConfirmView turns the gathered paths into PhotoItem objects and ends the folder picker session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.SilverlightApp;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public class ImportPhotosView : UserControl
	{
		/// <summary>
		/// Paths gathered so far, in arrival order; Add appends without looking for paths already
		/// present, so a photo added twice is counted twice.
		/// </summary>
		private List<string> addedFiles = new List<string>();

		private Range<int> range;

		private Product product;

		private readonly SelectDirManager selectDirManager = new SelectDirManager();

		private readonly string[] searchPatternsToImport = new[] { "*.jpg", "*.JPG" };

		internal TextBlock messageTextBlock;

		private bool _contentLoaded;

		public ImportPhotosView()
		{
			this.AllowDrop = true;
			this.InitializeComponent();
			this.Loaded += this.WhenLoaded;
			this.selectDirManager.Selected += this.selectDirManager_Selected;
		}

		private void selectDirManager_Selected(
			object sender, SelectedDirEventArgs e)
		{
			// Shared by both patterns: HashSet.Add returns false for a path already passed, so
			// Where lets each path through once even when both patterns return it.
			var seen = new HashSet<string>();
			foreach (string searchPattern in this.searchPatternsToImport)
			{
				IEnumerable<string> codes =
					Directory.EnumerateFiles(
					e.SelectedDirectory, searchPattern);
				this.Add(codes.Where(seen.Add));
			}
		}

		public void AddFiles()
		{
			var files = DialogUtils.SelectFilesToOpen(
				"files", "JPG|*.jpg", null);
			if (files != null)
			{
				this.Add(files);
			}
		}

		public void AddFolder()
		{
			this.selectDirManager.Open("ImportPhotos", null, null);
		}

		public bool ConfirmView()
		{
			string message = null;
			// Only the lower bound is checked. With Minimum 1 the key is stored as is; otherwise
			// the text is formatted now, e.g. with Minimum 12 and 5 photos, and the MessageBox
			// call passes either form through GetString.
			if (this.addedFiles.Count < this.range.Minimum)
			{
				if (this.range.Minimum == 1)
				{
					message =
						"S_Views_DragOrSelectPhotos_AddOneOrMorePhotosAlert";
				}
				else
				{
					message =
						LocManager.GetString(
						"S_Views_DragOrSelectPhotos_AddMinPhotosAlert",
						this.range.Minimum);
				}
			}

			if (!string.IsNullOrEmpty(message))
			{
				MessageBox.Show(
					LocManager.GetString(message));
				return false;
			}

			// Every path becomes a PhotoItem tied to the current order's directory and is appended
			// to the view state's photos.
			var navigator = ViewUtils.GetNavigator(this);
			var photos = new List<PhotoItem>();
			foreach (var fileName in this.addedFiles)
			{
				photos.Add(
					new PhotoItem(fileName, navigator.ViewState.Order.Directory));
			}

			navigator.ViewState.Photos.AddRange(photos);
			this.selectDirManager.End();
			return true;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			// WPF hands the drop over as one array of paths: the files are read first, then the
			// folders, whose photos Add takes.
			var fileData = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (fileData != null)
			{
				this.Add(fileData.Where(File.Exists));
			}

			var dirData =
				e.Data.GetData(DataFormats.FileDrop) as string[];
			if (dirData != null)
			{
				this.Add(dirData.Where(Directory.Exists));
			}
		}

		/// <summary>
		/// A file is kept when its lowercased extension contains .jp (.jpg, .jpeg, .JPG) or equals
		/// .png, so .txt is dropped silently. Anything else is treated as a folder: its top-level
		/// files matching *.jp* go through Add again, which refreshes the message once per folder
		/// and once at the end.
		/// </summary>
		private void Add(IEnumerable<string> fileSystemItems)
		{
			foreach (var item in fileSystemItems)
			{
				if (PathUtils.IsFilePath(item))
				{
					var ext = Path.GetExtension(item).ToLower();
					if (ext.Contains(".jp") || ext == ".png")
					{
						this.addedFiles.Add(item);
					}
				}
				else
				{
					var dirFiles = Directory.EnumerateFiles(item, "*.jp*");
					this.Add(dirFiles);
				}
			}

			this.UpdateAddedPhotos();
		}

		private void UpdateAddedPhotos()
		{
			// Queued on the dispatcher, so the count shown is the one at the time the update runs.
			this.Dispatcher.InvokeAsync(() =>
				{
					string optionMessage = string.Empty;
					if (this.range.Minimum != 1)
					{
						optionMessage = LocManager.GetString(
							"S_Views_DragOrSelectPhotos_AddMinPhotosText",
							this.range.Minimum);

						if (this.product != null)
						{
							// QB 4x4.
							if (this.product.Id == "60")
							{
								optionMessage += "\n" +
									LocManager.GetString(
									"S_Views_SelectPhotos_InitialMessage_" +
									"SelectRangeOfPhotos_QuickBookProduct_4x4",
									"12/24/36/48");
							}
							else if (this.product.Id == "61" ||
								this.product.Id == "62" ||
							  this.product.Id == "49" ||
							  this.product.Id == "50")
							{
								optionMessage += "\n" +
									LocManager.GetString(
									"S_Views_SelectPhotos_InitialMessage_" +
									"SelectRangeOfPhotos_QuickBookProduct_Even");
							}
						}
					}

					string message =
						LocManager.GetString(
						"S_Views_DragOrSelectPhotos_NumberOfAddedPhotos",
						this.addedFiles.Count);
					// optionMessage is already localized text and goes through GetString again
					// before being appended on a new line.
					if (StringUtils.HasContent(optionMessage))
					{
						message += "\n" +
							LocManager.GetString(optionMessage);
					}

					this.messageTextBlock.Text = message;
				});
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			var navigator = ViewUtils.GetNavigator(this);
			this.product = navigator.ViewState.SelectedProduct;
			// Without a selected product any count from 1 upward is accepted.
			if (this.product != null)
			{
				this.range = this.product.GetRangeOfRequiredPhotos();
			}
			else
			{
				this.range =
				   new Range<int>(1, int.MaxValue);
			}

			this.UpdateAddedPhotos();
		}

		[SuppressMessage(
		"Microsoft.Usage",
		"CA1806:DoNotIgnoreMethodResults",
		MessageId = "System.Windows.Application.LoadComponent(System.Object,System.Uri)"),
		SuppressMessage(
		"Microsoft.Usage",
		"CA2209:AssembliesShouldDeclareMinimumSecurity")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/Navigation/Views/ImportPhotosView.xaml", System.UriKind.Relative));
			this.messageTextBlock = (System.Windows.Controls.TextBlock)this.FindName("messageTextBlock");
		}
	}
}
