using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Threading;
using AForge.Controls;
using AForge.Video.DirectShow;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Misc;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using Elvozo;
using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	/// <summary>
	/// Camera capture view. Frames are saved as numbered JPEG files in the Bluetooth directory, and
	/// Confirm turns that directory into the order's media group.
	/// </summary>
	public class TakePictureView: OrderViewBase, IConfirmable, IWindowsFormsWrapperProvider
	{
		readonly DirectoryInfoEx takenPhotosDirectory;
		Border cameraContainer;
		VideoSourcePlayer player;
		WindowsFormsHost playerHost;
		Panel receivedImagesPanel;
		ReceivePhotosPreviewController receivePhotosPreviewController;
		int takenFileCounter;
		List<FilterInfo> videoDevices = new List<FilterInfo>();
		FilterInfo videoDevice;
		VideoCaptureDevice videoSource;

		static TakePictureView()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TakePictureView), new FrameworkPropertyMetadata(typeof(TakePictureView)));
		}
		public TakePictureView() : base(null)
		{
			takenPhotosDirectory = DiLandApp.Core.FileSystemEntries.BluetoothDirectory;
			// The directory is emptied so that Confirm and the preview see only photos taken
			// during this visit.
			takenPhotosDirectory.SafeDeleteContent();
		}
		public void ChangeWindowsFormsControlsVisibility(Visibility visibility)
		{
			playerHost.Visibility = visibility;
		}
		public bool Confirm()
		{
			// Any file counts here, not only the .jpg files written by Take.
			if (takenPhotosDirectory.GetFiles("*").Any()) {
				// The hosted WinForms player draws above WPF content, so it is hidden first to
				// keep the wait display visible.
				playerHost.Visibility = Visibility.Hidden;
				StopCamera();
				this.FindAncestor<IOrderView>().DisplayWait();
				DrariNooryMediaGroupAcceptor drariNooryMediaGroupAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(false);
				DrariNooryMediaGroup mg = new DrariNooryMediaGroup(ViewState.Order, takenPhotosDirectory.FullName, drariNooryMediaGroupAcceptor, null);
				// A setting of zero adds no command, so the image is left unadjusted for that
				// effect.
				if (DiLandApp.Core.Settings.CameraPhotoSourceBrightness != 0) {
					mg.DefaultCommands.Add(new ImageCommand(ImageEffect.Brightness, DiLandApp.Core.Settings.CameraPhotoSourceBrightness));
				}
				if (DiLandApp.Core.Settings.CameraPhotoSourceContrast != 0) {
					mg.DefaultCommands.Add(new ImageCommand(ImageEffect.Contrast, DiLandApp.Core.Settings.CameraPhotoSourceContrast));
				}
				if (DiLandApp.Core.Settings.CameraPhotoSourceSharpen != 0) {
					mg.DefaultCommands.Add(new ImageCommand(ImageEffect.Sharpen, DiLandApp.Core.Settings.CameraPhotoSourceSharpen));
				}
				ViewState.MediaGroup = mg;
				return true;
			}
			ViewUtils.ShowMessage(this, "S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived");
			return false;
		}
		public double GetWindowsScaling()
		{
			// Physical pixels divided by WPF units, e.g. 100 * 1920 / 1536 / 100 = 1.25.
			return 100 * System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth / 100d;
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			receivedImagesPanel = GetTemplateChild("PART_ReceivedImagesPanel") as Panel;
			receivePhotosPreviewController = new ReceivePhotosPreviewController(receivedImagesPanel, takenPhotosDirectory);
			cameraContainer = GetTemplateChild("PART_CameraContainer") as Border;
		}
		protected override void OnLoaded()
		{
			base.OnLoaded();

			playerHost = new WindowsFormsHost();
			player = new VideoSourcePlayer();
			player.AutoSizeControl = false;
			player.BackColor = System.Drawing.Color.Gray;
			player.ForeColor = System.Drawing.Color.Gray;
			player.BorderColor = System.Drawing.Color.White;
			playerHost.Child = player;
			// This is only the initial size; StartCamera later resets the width to match the frame
			// aspect ratio.
			playerHost.Width = cameraContainer.Width;
			playerHost.Height = cameraContainer.Height;
			cameraContainer.Child = playerHost;

			videoDevices = Helper.GetVideoDevices();
			if (videoDevices != null) {
				videoDevice = videoDevices.First();
				// StopCamera waits for the capture thread to end before the source is replaced.
				StopCamera();
				videoSource = new VideoCaptureDevice(videoDevice.MonikerString);
				StartCamera();
			}
		}
		protected override void OnUnloaded()
		{
			base.OnUnloaded();

			StopCamera();
		}
		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);

			r.Register("Take", Take);
			r.Register("ChangeVideoDevice", ChangeVideoDevice);
		}
		private void ChangeVideoDevice()
		{
			if (videoDevices == null) {
				return;
			}
			// Cycles through the devices and wraps to the first after the last, e.g. with 3
			// devices index 2 goes to 0.
			int index = videoDevices.IndexOf(videoDevice);
			index++;
			if (index >= videoDevices.Count) {
				index = 0;
			}
			videoDevice = videoDevices[index];
			StopCamera();
			videoSource = new VideoCaptureDevice(videoDevice.MonikerString);
			StartCamera();
		}
		private void StartCamera()
		{
			if (videoSource != null) {
				// Picks the widest capability, with height breaking ties.
				var ordered = from x in videoSource.VideoCapabilities
					      orderby x.FrameSize.Width descending, x.FrameSize.Height descending
					      select x;
				var resolution = ordered.FirstOrDefault();
				videoSource.VideoResolution = resolution;
				// Width follows the aspect ratio at the container's height, e.g. 1280x720 at 540
				// high gives 960 wide.
				double ratio = (double)resolution.FrameSize.Width / resolution.FrameSize.Height;
				playerHost.Width = ratio * cameraContainer.ActualHeight;
				playerHost.HorizontalAlignment = HorizontalAlignment.Center;
				playerHost.VerticalAlignment = VerticalAlignment.Center;
				player.VideoSource = videoSource;
				player.Start();
			}
		}
		private void StopCamera()
		{
			if (videoSource != null) {
				videoSource.SignalToStop();
				videoSource.WaitForStop();
				// Null marks the camera as stopped, so later calls such as OnUnloaded after
				// Confirm do nothing.
				videoSource = null;
			}
		}
		private void Take()
		{
			// Set even when no frame is available, so cancelling from here always asks for
			// confirmation.
			ViewState.RequiresCancelConfirmation = true;
			// Null until the player has received a frame; the frame is disposed once it is saved.
			using (var frame = player.GetCurrentVideoFrame()) {
				if (frame != null) {
					takenFileCounter++;
					// Files are named 001.jpg, 002.jpg and so on, counted per view instance.
					string fileName = takenPhotosDirectory.GetChildFile(takenFileCounter.ToString("000") + ".jpg").FullName;
					frame.Save(fileName);
				}
			}
			receivePhotosPreviewController.Update();
		}
	}
}
