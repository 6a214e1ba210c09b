/*
 * Removable-media behaviour for USB storage. It scans both removable and fixed drives, reports the
 * media code "USB", and picks a background image based on the configured card reader model. It
 * reports slow detection only on OS major version 5.
 */
using ValnoRa.Base.IO;
using System;
using System.Collections.Generic;
using System.IO;
using ValnoRa.DiLand.WindowsApp;

using ValnoRa.Base.Utils;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
	internal class UsbDeviceRemovableMediaBehaviour : RemovableMediaBehaviour
	{
		public override bool IsSlowToDetect
		{
			get { return Environment.OSVersion.Version.Major == 5; }
		}

		public override string Name
		{
			get { return "Usb"; }
		}

		public override bool SupportsAutoDetect
		{
			get { return true; }
		}

		public override BitmapSource GetImage()
		{
			var model = DiLandApp.Core.Settings.CardReaderModel;
			// Each known Atech reader model has its own background; any other model gets the
			// generic Usb.png.
			switch (model)
			{
				case WindowsApp.CardReaderModel.AtechDr7:
					return GetImageHelper.GetImage("Backgrounds", "AtechDR-7Usb.png");
				case WindowsApp.CardReaderModel.AtechExS3:
					return GetImageHelper.GetImage("Backgrounds", "AtechEX-S3Usb.png");
				case WindowsApp.CardReaderModel.AtechExS3C:
					return GetImageHelper.GetImage("Backgrounds", "AtechEX-S3CUsb.png");
				default:
					return GetImageHelper.GetImage("Backgrounds", "Usb.png");
			}
		}

		public override BitmapSource GetInsertionOverlayImage()
		{
			return GetImageHelper.GetImage("Backgrounds", "UsbIn.png");
		}

		public override string GetKisMediaCode()
		{
			return "USB";
		}

		public override BitmapSource GetRemotionOverlayImage()
		{
			return GetImageHelper.GetImage("Backgrounds", "UsbOut.png");
		}

		protected override IEnumerable<DriveType> GetDriveTypes()
		{
            // Fixed drives are scanned as well as removable ones, so a USB disk reported as fixed
            // is still found.
            yield return DriveType.Removable;
			yield return DriveType.Fixed;
		}
	}
}
